/*
 * Holds one mating pairing between two creature ids, with species, lineage key, tick, simulation
 * time and position; the constructor turns a null lineage key into an empty string.
 */
namespace Evolution.Ecosystem
{
    using Evolution.Physics2D;
    public struct LiveMatingBond
    {
        public int CreatureAId;
        public int CreatureBId;
        public int SpeciesId;
        public string LineageKey;
        public long Tick;
        public double SimTime;
        public Vector2D Location;

        public LiveMatingBond(int aId, int bId, int speciesId, string lineageKey, long tick, double simTime, Vector2D location)
        {
            CreatureAId = aId;
            CreatureBId = bId;
            SpeciesId = speciesId;
            LineageKey = lineageKey ?? "";
            Tick = tick;
            SimTime = simTime;
            Location = location;
        }
    }
}

/*
 * Mutable struct holding five per-creature competency scores plus a composite fitness, all
 * doubles.
 */
namespace Evolution.Ecosystem;

public struct CreatureCompetencyPillars
{
    public double HydrodynamicsScore;
    public double DisplacementScore;
    public double BioenergeticsScore;
    public double CoordinationScore;
    public double NoveltyScore;
    public double CompositeFitness;
}

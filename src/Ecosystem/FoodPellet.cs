/*
 * Holds the state of one food item: its position, energy, food type, decay timer with its limit,
 * and the species it came from. Reset reassigns every field exactly as the constructor does, so an
 * existing pellet can be reinitialised in place instead of allocating a new one.
 */
using System;
using Evolution.Physics2D;

namespace Evolution.Ecosystem
{
    public sealed class FoodPellet
    {
        public Vector2D Position;
        public double Energy;
        public bool IsConsumed = false;
        public FoodType Type;
        public double DecayTimer = 0.0;
        public double MaxDecayTime;
        /// <summary>
        /// Defaults to -1 when no source species is given.
        /// </summary>
        public int SourceSpeciesId;

        public FoodPellet(Vector2D position, double energy, FoodType type = FoodType.Phytoplankton, double maxDecay = 40.0, int sourceSpecies = -1)
        {
            Position = position;
            Energy = energy;
            IsConsumed = false;
            Type = type;
            DecayTimer = 0.0;
            MaxDecayTime = maxDecay;
            SourceSpeciesId = sourceSpecies;
        }

        public void Reset(Vector2D position, double energy, FoodType type = FoodType.Phytoplankton, double maxDecay = 40.0, int sourceSpecies = -1)
        {
            Position = position;
            Energy = energy;
            IsConsumed = false;
            Type = type;
            DecayTimer = 0.0;
            MaxDecayTime = maxDecay;
            SourceSpeciesId = sourceSpecies;
        }
    }
}

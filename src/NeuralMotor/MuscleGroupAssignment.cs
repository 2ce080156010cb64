/*
 * Mutable struct pairing a muscle group index with a phase offset and lateral multiplier.
 */
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

public struct MuscleGroupAssignment
{
    public int GroupIndex;
    public double PhaseOffset;
    public double LateralMultiplier;
}

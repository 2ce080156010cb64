/*
 * Mutable struct carrying a species id with hunger, energy ratio and cannibalism urge.
 */
namespace Evolution.NeuralMotor;

public struct PheromoneProfile
{
    public int SpeciesId;
    public double HungerLevel;
    public double EnergyRatio;
    public double CannibalismUrge;
}

/*
 * Mutable struct with one creature's ids, movement, biomass, damage and fitness figures.
 */
namespace Evolution.Ecosystem;

public struct CreatureTelemetry
{
    public int CreatureId;
    public int SpeciesId;
    public double Displacement;
    public double TotalDistance;
    public double Biomass;
    public double HydroEfficiency;
    public double DamageTaken;
    public double InertiaRatio;
    public double FinalFitness;
    /// <summary>
    /// Held by value, so copying telemetry also copies these scores.
    /// </summary>
    public CreatureCompetencyPillars Pillars;
}

/*
 * Holds a creature's energy budget, its age and its lifetime tallies. ConsumeMetabolism charges
 * basal, work and display costs and advances age each tick. ApplyIdlePenalty drains extra energy
 * once the creature has been slow for too long. GainEnergy credits food or prey. IsAlive and
 * IsReceptiveToMating read the resulting state. BiomassGainedThisTick is zeroed in
 * ConsumeMetabolism, so it counts gains since the last such call.
 */
using System;
using System.Runtime.CompilerServices;
using Evolution.Config;

namespace Evolution.Organism;

public sealed class Metabolism
{
    public double Energy;
    public double MaxEnergy;
    public double Age;
    public double TotalDistanceTraveled;
    public double IdleTimer;
    public double TotalBiomassGained;
    public double BiomassGainedThisTick;
    public double TotalMechanicalWork;
    public double TotalIdleTime;

    public int TotalPelletsEaten;
    public int TotalPreyBitten;
    public double TotalPredatoryEnergyGained;
    public double TotalBasalEnergyBurned;
    public double TotalWorkEnergyBurned;

    public Metabolism(double initialEnergy = 200.0, double maxEnergy = 450.0)
    {
        Energy = initialEnergy;
        MaxEnergy = maxEnergy;
        Age = 0.0;
        TotalDistanceTraveled = 0.0;
        IdleTimer = 0.0;
        TotalBiomassGained = 0.0;
        BiomassGainedThisTick = 0.0;
        TotalMechanicalWork = 0.0;
        TotalIdleTime = 0.0;
        TotalPelletsEaten = 0;
        TotalPreyBitten = 0;
        TotalPredatoryEnergyGained = 0.0;
        TotalBasalEnergyBurned = 0.0;
        TotalWorkEnergyBurned = 0.0;
    }

    public void ConsumeMetabolism(double totalMass, double mechanicalWorkSum, double dt, SimulationConfig config, double thermalMultiplier = 1.0, double displayIntensity = 0.0)
    {
        BiomassGainedThisTick = 0.0;

        // Basal cost grows linearly with mass, temperature multiplier and dt. Work cost grows with
        // work^1.5 and treats negative work as zero, so work 4 costs 8 times as much as work 1.
        double basalDrain = config.BasalMetabolicRate * totalMass * thermalMultiplier * dt;
        double workDrain = config.MuscleEnergyCost * Math.Pow(Math.Max(0.0, mechanicalWorkSum), 1.5) * dt;

        // Courtship displays carry additional metabolic expenditure.
        double displayDrain = displayIntensity * displayIntensity * config.CourtshipDisplayEnergyCostMultiplier * dt;

        // The display cost lowers Energy but is not added to either burned total.
        TotalMechanicalWork += mechanicalWorkSum * dt;
        TotalBasalEnergyBurned += basalDrain;
        TotalWorkEnergyBurned += workDrain;
        Energy -= basalDrain + workDrain + displayDrain;

        // A non-finite result becomes 0, and energy is then kept between 0 and MaxEnergy.
        if (double.IsNaN(Energy) || double.IsInfinity(Energy)) Energy = 0.0;
        Energy = Math.Clamp(Energy, 0.0, MaxEnergy);
        Age += dt;
    }

    public void ApplyIdlePenalty(double speed, double dt, SimulationConfig config)
    {
        if (speed < config.IdleSpeedThreshold)
        {
            IdleTimer += dt;
            TotalIdleTime += dt;
            if (IdleTimer > config.IdleGracePeriod)
            {
                // The penalty multiplier starts at 1 when the grace period ends and grows by 0.5
                // per unit of idle time, capped at 3; 2 past grace gives 2.0, and the cap is
                // reached at 4 past.
                double multiplier = Math.Min(3.0, 1.0 + (IdleTimer - config.IdleGracePeriod) * 0.5);
                Energy -= config.IdlePenaltyRate * multiplier * dt;
                if (double.IsNaN(Energy) || double.IsInfinity(Energy)) Energy = 0.0;
                Energy = Math.Max(0.0, Energy);
            }
        }
        else
        {
            // Moving at or above the threshold restarts the grace period; TotalIdleTime keeps
            // accumulating across stops.
            IdleTimer = 0.0;
        }
    }

    public void GainEnergy(double amount, bool isFromPrey = false)
    {
        // Non-positive or non-finite amounts change nothing, not even the counters.
        if (double.IsNaN(amount) || double.IsInfinity(amount) || amount <= 0.0) return;
        TotalBiomassGained += amount;
        BiomassGainedThisTick += amount;
        
        if (isFromPrey)
        {
            TotalPredatoryEnergyGained += amount;
            TotalPreyBitten++;
        }
        else
        {
            TotalPelletsEaten++;
        }

        // Energy is capped at MaxEnergy, but the biomass totals record the full amount, including
        // any overflow.
        Energy = Math.Min(MaxEnergy, Energy + amount);
        if (double.IsNaN(Energy) || double.IsInfinity(Energy)) Energy = MaxEnergy;
    }

    public bool IsAlive => Energy > 0.0;

    /// <summary>
    /// Age-gated energy threshold check for reproduction.
    /// </summary>
    public bool IsReceptiveToMating(SimulationConfig config)
    {
        // Receptivity requires the energy threshold and the minimum age. From the full age on, it
        // always holds. In between, the creature must be at least halfway there; with minimum 10
        // and full 30, it is receptive from age 20. The 0.1 floor on the span guards against a
        // zero or reversed span.
        if (Energy < config.ReproductionThreshold || Age < config.MatingMinAge) return false;
        if (Age >= config.MatingFullAge) return true;
        double span = Math.Max(0.1, config.MatingFullAge - config.MatingMinAge);
        double receptivity = (Age - config.MatingMinAge) / span;
        return receptivity >= 0.5;
    }

    /// <summary>
    /// Only these fields are cleared; MaxEnergy, the feeding and burn counters, and
    /// BiomassGainedThisTick keep their values.
    /// </summary>
    public void Reset(double initialEnergy)
    {
        Energy = initialEnergy;
        Age = 0;
        TotalDistanceTraveled = 0;
        IdleTimer = 0;
        TotalBiomassGained = 0;
        TotalMechanicalWork = 0;
        TotalIdleTime = 0;
    }
}

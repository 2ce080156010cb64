/*
 * Builds and compares behavior points for agents: net travel speed, forward thrust per unit of
 * mechanical work, biomass gain rate, and optionally thrust efficiencies for two body modules.
 * Extract turns an agent's epoch into a descriptor and scales down its scores when the agent
 * covered a long path but ended up close to where it spawned. Distance measures a weighted
 * Euclidean gap between two descriptors and counts the module terms only when both descriptors
 * carry them.
 */
using System;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// 5D goal-aligned behavior descriptor. Includes vibration-corrected
/// net travel, thrust efficiency, resource foraging, and module-specific thrust efficiencies.
/// </summary>
public struct GoalAlignedBehaviorDescriptor
{
    public double NetForwardVelocity;
    public double ThrustEfficiency;
    public double ResourceForagingRate;
    public double Module0ThrustEfficiency;
    public double Module1ThrustEfficiency;
    /// <summary>
    /// Distance uses the module efficiencies only when this flag is true on both descriptors.
    /// </summary>
    public bool HasModuleEfficiencies;

    public GoalAlignedBehaviorDescriptor(double netForwardVel, double thrustEff, double foragingRate, double mod0Eff = 0, double mod1Eff = 0, bool hasModEff = false)
    {
        // Negative inputs are clamped to zero, so every stored component is nonnegative.
        NetForwardVelocity = Math.Max(0.0, netForwardVel);
        ThrustEfficiency = Math.Max(0.0, thrustEff);
        ResourceForagingRate = Math.Max(0.0, foragingRate);
        Module0ThrustEfficiency = Math.Max(0.0, mod0Eff);
        Module1ThrustEfficiency = Math.Max(0.0, mod1Eff);
        HasModuleEfficiencies = hasModEff;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double Distance(in GoalAlignedBehaviorDescriptor a, in GoalAlignedBehaviorDescriptor b)
    {
        // The weights put the components on comparable scales. For example, a speed gap of 12.5
        // contributes 1.0, which matches a thrust-efficiency gap of 0.4.
        double dVel = (a.NetForwardVelocity - b.NetForwardVelocity) * 0.08;
        double dEff = (a.ThrustEfficiency - b.ThrustEfficiency) * 2.5;
        double dFor = (a.ResourceForagingRate - b.ResourceForagingRate) * 1.8;
        
        double sumSq = dVel * dVel + dEff * dEff + dFor * dFor;
        
        // If either descriptor lacks module data, the distance stays three-dimensional, so a mixed
        // pair is compared on the shared terms only.
        if (a.HasModuleEfficiencies && b.HasModuleEfficiencies)
        {
            double dMod0 = (a.Module0ThrustEfficiency - b.Module0ThrustEfficiency) * 1.5;
            double dMod1 = (a.Module1ThrustEfficiency - b.Module1ThrustEfficiency) * 1.5;
            sumSq += dMod0 * dMod0 + dMod1 * dMod1;
        }
        
        return Math.Sqrt(sumSq);
    }

    /// <summary>
    /// Extracts a goal-aligned behavior descriptor from a CreatureAgent.
    /// Penalizes stationary vibration swimming (net displacement below a body-radius-scaled limit
    /// while path length / displacement exceeds the ratio limit).
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static GoalAlignedBehaviorDescriptor Extract(CreatureAgent agent, double epochDuration)
    {
        // A floor of 0.1 keeps the per-time rates finite when the duration is zero or negative.
        double totalTime = Math.Max(0.1, epochDuration);
        Vector2D cur = agent.GetCentroid();
        double netDisp = Vector2D.Distance(agent.SpawnPosition, cur);
        double pathLen = agent.Metabolism.TotalDistanceTraveled;

        double radius = agent.ComputeBodyRadius();
        
        // Amoeboid CPG archetypes feature whole-body deformations, so they get a smaller stationary radius
        // limit (35.0) and a higher path/displacement ratio limit (6.5) compared to rigid muscle limbs.
        ArchetypeCPGController? archCtrl = agent.ArchetypeController;
        bool isAmoeboid = archCtrl != null && archCtrl.Archetype == LocomotionArchetype.AmoeboidPeristalticWave;
        double stationaryRadiusLimit = isAmoeboid ? Math.Max(35.0, radius * 1.2) : Math.Max(45.0, radius * 1.5);
        double stationaryRatioLimit = isAmoeboid ? 6.5 : 5.0;

        // Adding 1 to both terms keeps the ratio finite when displacement is zero. For example, a
        // non-amoeboid agent with a path of 200 and a displacement of 20 gives 201/21 ≈ 9.6, which
        // is above 5, and 20 is below 45, so it is flagged.
        bool isStationaryVibrator = (pathLen + 1.0) / (netDisp + 1.0) > stationaryRatioLimit && netDisp < stationaryRadiusLimit;

        double netForwardVel = netDisp / totalTime;
        if (isStationaryVibrator)
        {
            netForwardVel *= 0.05;
        }

        // Adding 1 to the denominator avoids division by zero when no work has been done.
        double thrustEff = agent.TotalForwardThrust / (agent.Metabolism.TotalMechanicalWork + 1.0);
        if (isStationaryVibrator)
        {
            thrustEff *= 0.1;
        }

        double foraging = agent.Metabolism.TotalBiomassGained / totalTime;

        double m0Eff = 0.0;
        double m1Eff = 0.0;
        bool hasMod = false;
        // Module efficiencies are computed only for heterogeneous bodies with at least two
        // modules. Otherwise they stay zero and the flag stays false.
        if (agent.LimbDetector != null && agent.LimbDetector.IsHeterogeneousMorphology && agent.LimbDetector.Modules.Length >= 2)
        {
            m0Eff = agent.Module0ForwardThrust / (agent.Module0MechanicalWork + 1.0);
            m1Eff = agent.Module1ForwardThrust / (agent.Module1MechanicalWork + 1.0);
            if (isStationaryVibrator)
            {
                m0Eff *= 0.1;
                m1Eff *= 0.1;
            }
            hasMod = true;
        }

        return new GoalAlignedBehaviorDescriptor(netForwardVel, thrustEff, foraging, m0Eff, m1Eff, hasMod);
    }
}

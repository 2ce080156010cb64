/*
 * Writes muscle neural signals for locomotion. ApplyDecoupledLocomotion advances each muscle's own
 * CPG oscillator and adds a steering term whose sign depends on which side of the forward axis the
 * muscle points. It then low-pass blends the result into the muscle's current signal.
 * ApplyModularLocomotion does the same per limb module from precomputed CPG targets, scaled by
 * module gating and with steering only for wing modules. Both write signals clamped to [-1, 1].
 */
using System;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// Phototaxis decoupling: steering-yaw (visual turn bias) is applied to locomotor differentials,
/// keeping the decoupled baseline CPG cadence intact.
/// </summary>
public static class HierarchicalMotorControl
{
    /// <summary>
    /// Forward thrust per unit of mechanical work above which the gait is treated as locked.
    /// </summary>
    public const double GaitLockThrustEfficiencyThreshold = 0.65;
    public const double LockedGaitMicroVariance = 0.03;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    public static void ApplyDecoupledLocomotion(CreatureAgent agent, double steeringYaw, double tonicDrive, double dt, bool isUntangling)
    {
        if (!agent.IsAlive || agent.Muscles.Count == 0) return;

        // Adding 1 to work avoids division by zero early on. For example, thrust 13 over work 19
        // gives exactly 0.65, which does not lock here because the comparison is strict.
        double lineageThrustEfficiency = agent.TotalForwardThrust / (agent.Metabolism.TotalMechanicalWork + 1.0);
        bool lockGait = lineageThrustEfficiency > GaitLockThrustEfficiencyThreshold;
        // A locked gait keeps the oscillator's clock multiplier within 0.7–1.4; otherwise tonic
        // drive passes through unchanged, including zero or negative values.
        double baseCadenceDrive = lockGait ? Math.Clamp(tonicDrive, 0.7, 1.4) : tonicDrive;

        int muscleCount = agent.Muscles.Count;
        double clampedYaw = Math.Clamp(steeringYaw, -1.5, 1.5);
        Vector2D forward = agent.GetForwardDirection();

        for (int i = 0; i < muscleCount; i++)
        {
            var muscle = agent.Muscles[i];
            if (!muscle.IsActive) continue;

            double baselineCpg = 0.0;
            // Muscles beyond the oscillator array get a zero baseline and respond only to
            // steering.
            if (i < agent.CPGOscillators.Length)
            {
                baselineCpg = agent.CPGOscillators[i].Update(dt * baseCadenceDrive);
            }

            var toMuscle = muscle.JointB.Position - muscle.JointA.Position;
            // Sign of the 2D cross product: +1 when the muscle vector lies counterclockwise of
            // forward, -1 when clockwise, and 0 when parallel.
            double side = Math.Sign(forward.X * toMuscle.Y - forward.Y * toMuscle.X);
            // At full yaw of ±1.5 the term reaches ±0.525.
            double steeringTerm = side * clampedYaw * 0.35;

            double targetSignal = Math.Clamp(baselineCpg + steeringTerm, -1.0, 1.0);
            // Keeps 60% of the old signal and adds 40% of the target. Moving from 0 toward a
            // target of 1 gives 0.4, then 0.64.
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * 0.6 + targetSignal * 0.4, -1.0, 1.0);
        }
    }

    /// <summary>
    /// Modular locomotor hierarchy: maps each module's CPG/micro-bias signal to its muscle subset.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    public static void ApplyModularLocomotion(CreatureAgent agent, ReadOnlySpan<double> moduleCpgTargets, double steeringYaw, double tonicDrive, double dt)
    {
        // Without a limb detector or modules, no muscle signal is written.
        if (!agent.IsAlive || agent.Muscles.Count == 0 || agent.LimbDetector == null) return;

        var modules = agent.LimbDetector.Modules;
        if (modules == null || modules.Length == 0) return;

        Vector2D forward = agent.GetForwardDirection();
        double clampedYaw = Math.Clamp(steeringYaw, -1.5, 1.5);

        for (int moduleIndex = 0; moduleIndex < modules.Length; moduleIndex++)
        {
            var module = modules[moduleIndex];
            // A missing or short gating array means full gating of 1.0.
            double gating = agent.SmoothedModuleGating != null && moduleIndex < agent.SmoothedModuleGating.Length
                ? agent.SmoothedModuleGating[moduleIndex]
                : 1.0;

            // Module 0 uses its own thrust statistics; every other module index uses module 1's.
            bool lockGait = HierarchicalMotorControl.ShouldLockGait(
                moduleIndex == 0 ? agent.Module0ForwardThrust / (agent.Module0MechanicalWork + 1.0)
                                 : agent.Module1ForwardThrust / (agent.Module1MechanicalWork + 1.0));
            double cadenceScale = module.ModuleType == LocomotorModuleType.UndulatoryChain ? 0.8 : 0.55;
            // Undulatory chains blend 0.8 of the new signal either way. Other modules blend 0.55
            // when locked and 0.65 when not, so a locked gait changes more slowly.
            double blendWeight = lockGait ? cadenceScale : Math.Max(cadenceScale, 0.65);

            for (int m = 0; m < module.MuscleIndices.Length; m++)
            {
                int globalMuscleIndex = module.MuscleIndices[m];
                // Indices past the muscle list are skipped instead of throwing.
                if (globalMuscleIndex >= agent.Muscles.Count) continue;

                var muscle = agent.Muscles[globalMuscleIndex];
                if (!muscle.IsActive) continue;

                // Targets are indexed by global muscle index; missing entries give zero.
                double baseCpg = globalMuscleIndex < moduleCpgTargets.Length ? moduleCpgTargets[globalMuscleIndex] : 0.0;

                // Steering yaw only modulates oscillatory wing flappers; undulation chains get no steering term.
                double steeringTerm = 0.0;
                if (module.ModuleType == LocomotorModuleType.OscillatoryWing)
                {
                    var toMuscle = muscle.JointB.Position - muscle.JointA.Position;
                    double side = Math.Sign(forward.X * toMuscle.Y - forward.Y * toMuscle.X);
                    steeringTerm = side * clampedYaw * 0.2;
                }

                double gatedSignal = baseCpg * gating + steeringTerm;
                // blendWeight is the share of the new signal; the rest keeps the previous one.
                double targetSignal = muscle.NeuralSignal * (1.0 - blendWeight) + gatedSignal * blendWeight;
                muscle.NeuralSignal = Math.Clamp(targetSignal, -1.0, 1.0);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool ShouldLockGait(double lineageThrustEfficiency)
        => lineageThrustEfficiency >= GaitLockThrustEfficiencyThreshold;
}

/*
 * Summarizes body damage and adjusts the oscillators to match. UpdateAnatomicalState counts intact
 * and severed bones and the active muscles whose two joints are attached, and it finds the
 * mass-weighted centroid of the non-isolated joints. ModulateCPGUnderAmputation reads the
 * resulting severed fraction, so it reflects whatever the last update computed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Physics2D;
using Evolution.NeuralMotor;

namespace Evolution.Organism;

public sealed class CrippledLocomotionController
{
    public double AsymmetryFactor { get; private set; }
    public int IntactBonesCount { get; private set; }
    public int SeveredBonesCount { get; private set; }
    public int ActiveMusclesCount { get; private set; }
    public double EffectiveMass { get; private set; }
    public Vector2D EffectiveCentroid { get; private set; } = Vector2D.Zero;

    public void UpdateAnatomicalState(List<VerletJoint> joints, List<VerletBone> bones, List<ContractileMuscle> muscles)
    {
        IntactBonesCount = 0;
        SeveredBonesCount = 0;
        ActiveMusclesCount = 0;

        // Compute effective mass and center of mass based only on non-isolated (attached) parts
        Vector2D weightedCentroid = Vector2D.Zero;
        double totalMass = 0.0;

        foreach (var joint in joints)
        {
            if (!joint.IsIsolated)
            {
                weightedCentroid += joint.Position * joint.Mass;
                totalMass += joint.Mass;
            }
        }

        // A mass floor of 0.1 prevents division by zero; if every joint is isolated, the centroid
        // comes out as zero.
        EffectiveMass = Math.Max(0.1, totalMass);
        EffectiveCentroid = weightedCentroid / EffectiveMass;

        foreach (var bone in bones)
        {
            if (bone.IsSevered) SeveredBonesCount++;
            else IntactBonesCount++;
        }

        foreach (var muscle in muscles)
        {
            if (muscle.IsActive && !muscle.JointA.IsIsolated && !muscle.JointB.IsIsolated)
                ActiveMusclesCount++;
        }

        int totalBones = IntactBonesCount + SeveredBonesCount;
        // AsymmetryFactor is the severed share of all bones; 2 severed out of 8 gives 0.25, and
        // having no bones gives 0.
        AsymmetryFactor = totalBones > 0 ? (double)SeveredBonesCount / totalBones : 0.0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ModulateCPGUnderAmputation(CPGOscillator[] oscillators, List<ContractileMuscle> muscles, double baseTonicDrive)
    {
        // With no severed bones, the oscillators are left untouched, including any drive set
        // earlier.
        if (AsymmetryFactor <= 0.0) return;

        // Drive rises with damage: gain = 1 + 0.8 × factor, so 0.25 gives 1.2 and full severance
        // gives 1.8. Oscillators and muscles pair by index, and the loop stops at the shorter of
        // the two. An inactive muscle resets its oscillator instead of driving it.
        double compensationGain = 1.0 + AsymmetryFactor * 0.8;

        for (int i = 0; i < oscillators.Length && i < muscles.Count; i++)
        {
            if (!muscles[i].IsActive)
            {
                oscillators[i].Reset();
                continue;
            }

            oscillators[i].TonicDrive = baseTonicDrive * compensationGain;
        }
    }
}

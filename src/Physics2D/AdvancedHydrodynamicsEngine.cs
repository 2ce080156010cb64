/*
 * Advances one simulation step for an articulated swimming body. StepPhysics clears joint forces,
 * then adds fluid forces, cilia forces and muscle forces, integrates the joints, relaxes bone and
 * muscle constraints, and finally pushes joints out of obstacles. Fluid forces come from two
 * sources. A jet along the forward direction fires when the enclosed cavity shrinks between steps.
 * Each bone also gets quadratic drag split into axial and lateral parts, plus a forward reaction
 * that grows with lateral motion relative to the body's mass-weighted mean velocity. The caller
 * passes the previous cavity area in and gets the new one back by ref, so it must feed that value
 * into the next step.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.Physics2D;

/// <summary>
/// Jet thrust from cavity compression, anisotropic drag with thrust reaction, cilia forces and obstacle collision for articulated bodies.
/// </summary>
public sealed partial class AdvancedHydrodynamicsEngine
{
    public readonly CiliaryHydrodynamics CiliaEngine = new();

    /// <summary>
    /// Adds jet and drag forces onto the joints without clearing them first, so it must run after
    /// forces are cleared and adds to whatever is already there.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public void ApplyAdvancedHydrodynamics(
        List<VerletJoint> joints,
        List<VerletBone> bones,
        ArchetypeKinematicParams archetypeParams,
        BiomechanicalStrokePhase strokePhase,
        double previousCavityArea,
        ref double currentCavityArea,
        Vector2D forwardDirection,
        Vector2D ambientCurrent,
        SimulationConfig config,
        double dt)
    {
        // On this early return currentCavityArea is left untouched, because the return comes
        // before the area is computed.
        if (bones == null || bones.Count == 0 || joints == null || joints.Count == 0)
        {
            return;
        }

        // The spans view the lists' backing arrays, so neither list may be resized while this
        // method runs.
        var j = CollectionsMarshal.AsSpan(joints);
        var b = CollectionsMarshal.AsSpan(bones);

        currentCavityArea = ComputeEnclosedCavityArea(j);
        // A positive deltaArea means the cavity shrank. For example, previous 100, current 94 and
        // dt 0.02 give an outflow of 300 per unit time. A dt of 1e-6 or less gives zero outflow
        // and therefore no jet.
        double deltaArea = previousCavityArea - currentCavityArea;
        double outflowRate = dt > 1e-6 ? deltaArea / dt : 0.0;

        if (outflowRate > 0.0 && archetypeParams.JetThrustMultiplier > 0.0)
        {
            double totalJetForce = config.FluidDensity * archetypeParams.JetThrustMultiplier * outflowRate * archetypeParams.CavityCompressionScale;
            // The gain is applied only when it exceeds 1, so the power stroke can raise the jet
            // but never lower it.
            if (strokePhase == BiomechanicalStrokePhase.PowerStroke && archetypeParams.BurstImpulseGain > 1.0)
            {
                totalJetForce *= archetypeParams.BurstImpulseGain;
            }

            // The jet is capped at three times MaxMuscleForce, so a MaxMuscleForce of 1000 caps it
            // at 3000.
            totalJetForce = System.Math.Clamp(totalJetForce, 0.0, config.MaxMuscleForce * 3.0);

            // The jet is split evenly over attached joints, so the total pushed along
            // forwardDirection equals totalJetForce whatever the joint count. Isolated joints
            // receive none of it.
            int attachedJointCount = 0;
            for (int i = 0; i < j.Length; i++)
            {
                if (!j[i].IsIsolated)
                {
                    attachedJointCount++;
                }
            }

            if (attachedJointCount > 0)
            {
                Vector2D jetForce = forwardDirection * (totalJetForce / attachedJointCount);
                for (int i = 0; i < j.Length; i++)
                {
                    if (!j[i].IsIsolated)
                    {
                        j[i].AddForce(jetForce);
                    }
                }
            }
        }

        // Only the recovery stroke scales both drag coefficients. Every other phase uses them
        // unscaled.
        double recoveryScale = strokePhase == BiomechanicalStrokePhase.RecoveryStroke ? archetypeParams.RecoveryDragMultiplier : 1.0;
        double maxBodyDeflection = KinematicAmplitudeThrust.MeasureMaxBodyDeflection(joints, bones);
        // The efficiency derived from the body's largest deflection scales the lateral drag
        // coefficient and the forward thrust reaction below.
        double thrustEfficiency = KinematicAmplitudeThrust.ComputeThrustEfficiency(maxBodyDeflection, config.MinAngularThrustThreshold, config.IdealAngularThrustThreshold);

        double density = config.FluidDensity;
        double cdPar = config.CdParallel * recoveryScale;
        double cdPerp = config.CdPerpendicular * recoveryScale;

        // Mass-weighted mean velocity of attached joints. It stays zero if no attached joint has
        // mass.
        Vector2D bodyMeanVelocity = Vector2D.Zero;
        double attachedMass = 0.0;
        for (int i = 0; i < j.Length; i++)
        {
            if (!j[i].IsIsolated)
            {
                bodyMeanVelocity += j[i].Velocity * j[i].Mass;
                attachedMass += j[i].Mass;
            }
        }

        if (attachedMass > 0.0)
        {
            bodyMeanVelocity /= attachedMass;
        }

        for (int i = 0; i < b.Length; i++)
        {
            ref var bone = ref b[i];
            if (bone.IsSevered)
            {
                continue;
            }

            // The mean velocity of the two end joints. Drag uses it relative to the current, and
            // thrust reaction uses it relative to the body's mean velocity.
            Vector2D boneVelocity = (bone.JointA.Velocity + bone.JointB.Velocity) * 0.5;
            Vector2D effectiveVelocityAbsolute = boneVelocity - ambientCurrent;
            Vector2D effectiveVelocityRelativeCOM = boneVelocity - bodyMeanVelocity;

            Vector2D delta = bone.JointB.Position - bone.JointA.Position;
            double distSq = delta.LengthSquared;
            // Bones whose ends coincide are skipped, which avoids dividing by zero when the axis
            // is built.
            if (distSq < 1e-12)
            {
                continue;
            }

            double dist = System.Math.Sqrt(distSq);
            Vector2D axialDir = delta * (1.0 / dist);
            // The lateral direction is the bone axis rotated 90 degrees counterclockwise.
            Vector2D dorsalDir = new Vector2D(-axialDir.Y, axialDir.X);

            // This is the dot product of velocity with delta divided by length, which equals the
            // projection onto axialDir. The next two lines project onto the lateral direction
            // instead.
            double vAxial = ((delta.X * effectiveVelocityAbsolute.X) + (delta.Y * effectiveVelocityAbsolute.Y)) * (1.0 / dist);
            double vDorsal = (-axialDir.Y * effectiveVelocityAbsolute.X) + (axialDir.X * effectiveVelocityAbsolute.Y);
            double vCOMDorsal = (-axialDir.Y * effectiveVelocityRelativeCOM.X) + (axialDir.X * effectiveVelocityRelativeCOM.Y);

            // Drag follows -0.5 × density × Cd × area × |v| × v, so it opposes motion and grows
            // with the square of speed. For example, density 1, cdPar 0.1, width 2, rest length 10
            // and vAxial 3 give -9 along the axis. Lateral drag below uses rest length alone as
            // its area.
            Vector2D dragAxial = axialDir * (-0.5 * density * cdPar * bone.Width * bone.RestLength * System.Math.Abs(vAxial) * vAxial);
            // The lateral drag multiplier rises linearly with thrustEfficiency, starting from 0.85
            // in the power stroke and 0.40 in other phases.
            double dorsalCoefNormal = strokePhase == BiomechanicalStrokePhase.PowerStroke ? 0.85 + (1.35 * thrustEfficiency) : 0.40 + (0.80 * thrustEfficiency);
            Vector2D dragDorsalAbsolute = dorsalDir * (-0.5 * density * cdPerp * bone.RestLength * System.Math.Abs(vDorsal) * vDorsal * dorsalCoefNormal);

            double vCOMDorsalSq = vCOMDorsal * vCOMDorsal;
            // This term uses the squared lateral speed relative to the body's mean velocity, so
            // sideways sweeps in either direction push forward. Uniform translation of the whole
            // body contributes nothing.
            Vector2D forwardThrustReaction = forwardDirection * (0.6 * density * cdPerp * bone.RestLength * vCOMDorsalSq * thrustEfficiency);

            // Half of the net fluid force goes to each end joint.
            Vector2D totalFluidForce = (dragAxial + dragDorsalAbsolute + forwardThrustReaction) * 0.5;
            bone.JointA.AddForce(totalFluidForce);
            bone.JointB.AddForce(totalFluidForce);
        }
    }

    /// <summary>
    /// The order matters. Forces are cleared first because every stage adds to them, integration
    /// comes after all forces are in, and constraints follow integration. Collision runs last so
    /// that joints end the step outside obstacles.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public void StepPhysics(
        List<VerletJoint> joints,
        List<VerletBone> bones,
        List<ContractileMuscle> muscles,
        List<ArticulatedCilium> cilia,
        List<OceanObstacle> obstacles,
        ArchetypeKinematicParams archetypeParams,
        BiomechanicalStrokePhase strokePhase,
        double previousCavityArea,
        ref double currentCavityArea,
        Vector2D forwardDirection,
        double dt,
        SimulationConfig config,
        Vector2D ambientCurrent)
    {
        var j = CollectionsMarshal.AsSpan(joints);
        var b = CollectionsMarshal.AsSpan(bones);
        var m = CollectionsMarshal.AsSpan(muscles);

        for (int i = 0; i < j.Length; i++)
        {
            j[i].ClearForces();
        }

        ApplyAdvancedHydrodynamics(joints, bones, archetypeParams, strokePhase, previousCavityArea, ref currentCavityArea, forwardDirection, ambientCurrent, config, dt);

        // Only operational cilia whose joint index is in range and whose joint is attached push. A
        // negative StrokeCycleRatio reverses the direction along the harmonic angle.
        if (cilia != null && cilia.Count > 0)
        {
            var c = CollectionsMarshal.AsSpan(cilia);
            for (int i = 0; i < c.Length; i++)
            {
                ref var cm = ref c[i];
                if (cm.IsOperational && cm.JointIndex < j.Length && !j[cm.JointIndex].IsIsolated)
                {
                    // SinCos returns the sine first and the cosine second.
                    FastMathLUT.SinCos(cm.CurrentHarmonicAngle, out double sy, out double cx);
                    Vector2D dragForce = new Vector2D(cx, sy) * (cm.StrokeCycleRatio * 20.0 * cm.SegmentCount);
                    j[cm.JointIndex].AddForce(dragForce);
                }
            }
        }

        for (int i = 0; i < m.Length; i++)
        {
            m[i].ApplyForce(config.MaxMuscleForce);
        }

        for (int i = 0; i < j.Length; i++)
        {
            j[i].IntegrateVerlet(dt, config.LinearDamping, config.MaxVelocity);
        }

        int iterations = config.ConstraintIterations;
        // Each pass enforces every bone and then relaxes every muscle. Repeating the pass lets
        // corrections spread along joints that several constraints share.
        for (int k = 0; k < iterations; k++)
        {
            for (int i = 0; i < b.Length; i++)
            {
                b[i].EnforceConstraint();
            }

            for (int i = 0; i < m.Length; i++)
            {
                DistanceConstraint.RelaxMuscle(m[i], DistanceConstraint.DefaultRelaxationAlpha);
            }
        }

        if (obstacles != null && obstacles.Count > 0 && j.Length > 0)
        {
            // The body's reach is the farthest attached joint's distance from joint 0, at least
            // 20, plus a 30 margin. A farthest joint at 45 gives a reach of 75.
            Vector2D referencePoint = j[0].Position;
            double maxChainDist = 20.0;
            for (int i = 1; i < j.Length; i++)
            {
                if (!j[i].IsIsolated)
                {
                    double dist = Vector2D.Distance(referencePoint, j[i].Position);
                    if (dist > maxChainDist) maxChainDist = dist;
                }
            }
            maxChainDist += 30.0;

            for (int obstacleIdx = 0; obstacleIdx < obstacles.Count; obstacleIdx++)
            {
                OceanObstacle obstacle = obstacles[obstacleIdx];
                double range = obstacle.Radius + maxChainDist;
                // An obstacle farther from joint 0 than its radius plus the reach cannot overlap
                // any joint within that reach, so it is skipped.
                if (Vector2D.DistanceSquared(referencePoint, obstacle.Position) > range * range) continue;

                for (int jIdx = 0; jIdx < j.Length; jIdx++)
                {
                    ref VerletJoint pj = ref j[jIdx];
                    if (pj.IsIsolated) continue;

                    Vector2D delta = pj.Position - obstacle.Position;
                    double distSq = delta.LengthSquared;
                    double combinedRadius = pj.Radius + obstacle.Radius;
                    // A joint exactly at the obstacle centre is skipped because the push-out
                    // normal is undefined there.
                    if (distSq < combinedRadius * combinedRadius && distSq > 1e-8)
                    {
                        double dist = System.Math.Sqrt(distSq);
                        Vector2D normal = delta / dist;
                        // The joint is placed 0.1 beyond the touching distance along the normal.
                        pj.Position = obstacle.Position + normal * (combinedRadius + 0.1);

                        double vdn = Vector2D.Dot(pj.Velocity, normal);
                        // Velocity changes only when the joint is moving inward. The inward normal
                        // component is removed 1.5 times over, then the whole velocity is scaled
                        // by 0.8. For example, vdn -10 becomes +5 and then 4 along the normal.
                        if (vdn < 0.0)
                        {
                            pj.Velocity = (pj.Velocity - normal * (vdn * 1.5)) * 0.8;
                        }
                    }
                }
            }
        }
    }
}

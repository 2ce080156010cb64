/*
 * Simulates small cilia as chains of nodes rooted at body joints. CreateCiliaryArray builds a
 * dorsal and a ventral chain at each attached joint, with phases that step around the cycle. On
 * each call StepCilia pins every chain base to its joint, steers the segments toward an
 * oscillating target angle, integrates per-segment quadratic drag, and applies the accumulated
 * reaction to the base joint. The node state of each MicroCilium persists between calls, so a
 * chain's shape carries over from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evolution.Config;

namespace Evolution.Physics2D;

/// <summary>
/// Single filament node within a cilium chain.
/// </summary>
public struct CiliumNode
{
    public Vector2D Position;
    public Vector2D PrevPosition;
    public Vector2D Velocity;
    public double Mass;

    public CiliumNode(Vector2D pos, double mass = 0.2)
    {
        Position = pos;
        PrevPosition = pos;
        Velocity = Vector2D.Zero;
        Mass = mass;
    }
}

/// <summary>
/// Micro-scale viscous propulsion articulated chain (metachronal miniature cilium).
/// </summary>
public sealed class MicroCilium
{
    public readonly int BaseJointIndex;
    public readonly CiliumNode[] Nodes;
    public readonly double SegmentLength;
    public readonly double FlexuralStiffness;
    public readonly double PhaseOffset;
    public readonly double RestAngleOffset;

    public double CurrentPhase;
    public double StrokeCycleRatio;

    /// <summary>
    /// The chain starts straight along normalDir, with nodes segLen apart and never fewer than 3
    /// nodes. RestAngleOffset is the angle of normalDir, and stroke targets are measured from it.
    /// Every node is created with mass 0.15.
    /// </summary>
    public MicroCilium(int baseJointIdx, Vector2D basePos, Vector2D normalDir, double phaseOffset, int nodeCount = 4, double segLen = 7.0, double stiffness = 220.0)
    {
        BaseJointIndex = baseJointIdx;
        SegmentLength = segLen;
        FlexuralStiffness = stiffness;
        PhaseOffset = phaseOffset;
        RestAngleOffset = System.Math.Atan2(normalDir.Y, normalDir.X);

        Nodes = new CiliumNode[System.Math.Max(3, nodeCount)];
        Vector2D currentPos = basePos;
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i] = new CiliumNode(currentPos, 0.15);
            currentPos += normalDir * segLen;
        }
    }

    /// <summary>
    /// Only the base node moves here. The other nodes follow through the length correction in
    /// IntegrateRFT.
    /// </summary>
    public void SyncBase(Vector2D basePos)
    {
        Nodes[0].Position = basePos;
    }

    public void ApplyMetachronalStroke(double simTime, double frequency, double amplitude)
    {
        // The phase comes from absolute simulation time, so the stroke position depends only on
        // time and not on earlier calls.
        CurrentPhase = 2.0 * System.Math.PI * frequency * simTime + PhaseOffset;
        double sinWave = System.Math.Sin(CurrentPhase);

        // Asymmetric power-to-recovery (fast propulsive snap, slow resting return to 70% amplitude)
        StrokeCycleRatio = sinWave > 0.0
            ? System.Math.Pow(sinWave, 0.8)
            : -System.Math.Pow(-sinWave, 1.4) * 0.7;

        double targetAngle = RestAngleOffset + (StrokeCycleRatio * amplitude);
        Vector2D targetDir = new(System.Math.Cos(targetAngle), System.Math.Sin(targetAngle));

        // Each segment's velocity is nudged toward the target direction. The stiffness is divided
        // by i, so segments farther out respond more weakly. The fixed 0.016 factor is independent
        // of config.DeltaTime.
        for (int i = 1; i < Nodes.Length; i++)
        {
            Vector2D currentDir = (Nodes[i].Position - Nodes[i - 1].Position).Normalized;
            Vector2D corrective = (targetDir - currentDir) * (FlexuralStiffness * (1.0 / i));
            Nodes[i].Velocity += corrective * 0.016;
        }
    }

    /// <summary>
    /// Moves every non-base node under drag and returns minus half the summed segment drag as the
    /// reaction force for the base joint.
    /// </summary>
    public Vector2D IntegrateRFT(SimulationConfig config, Vector2D ambientCurrent)
    {
        double density = config.FluidDensity;

        // High lateral viscous anisotropy relative to body scale
        double cdPar = config.CdParallel * 2.5;
        double cdPerp = config.CdPerpendicular * 2.8;

        Vector2D reactionForce = Vector2D.Zero;

        // Segments are processed from the base outward, so each node is constrained against a
        // parent that has already been updated this call.
        for (int i = 1; i < Nodes.Length; i++)
        {
            Vector2D parentPos = Nodes[i - 1].Position;
            Vector2D segmentVector = Nodes[i].Position - parentPos;
            double segLen = segmentVector.Length;

            if (segLen < 1e-5)
            {
                continue;
            }

            Vector2D axialDir = segmentVector / segLen;
            Vector2D dorsalDir = axialDir.Perpendicular;

            Vector2D relativeVel = Nodes[i].Velocity - ambientCurrent;
            double vAxial = Vector2D.Dot(relativeVel, axialDir);
            double vDorsal = Vector2D.Dot(relativeVel, dorsalDir);

            // The drag area uses the nominal SegmentLength rather than the measured segLen.
            Vector2D dragAxial = -0.5 * density * cdPar * SegmentLength * System.Math.Abs(vAxial) * vAxial * axialDir;
            Vector2D dragDorsal = -0.5 * density * cdPerp * SegmentLength * System.Math.Abs(vDorsal) * vDorsal * dorsalDir;

            Vector2D segmentNetForce = dragAxial + dragDorsal;

            reactionForce -= segmentNetForce * 0.5;
            Nodes[i].Velocity += segmentNetForce * (config.DeltaTime / Nodes[i].Mass);
            // Multiplying by 0.88 on every call damps the node's velocity.
            Nodes[i].Velocity *= 0.88;
            Nodes[i].Position += Nodes[i].Velocity * config.DeltaTime;

            // The node is re-projected to exactly SegmentLength from its parent, which keeps the
            // chain from stretching.
            Vector2D constrained = (Nodes[i].Position - Nodes[i - 1].Position).Normalized;
            Nodes[i].Position = Nodes[i - 1].Position + (constrained * SegmentLength);
        }

        return reactionForce;
    }
}

/// <summary>
/// Manages biological ciliary arrays attached along the dorsal/ventral aquiform belts.
/// </summary>
public sealed class CiliaryHydrodynamics
{
    /// <summary>
    /// Returns an empty list for fewer than 2 joints. With 5 joints there are 10 phases per belt
    /// and a step of 0.628. Joint i gets dorsal phase 2i × step and ventral phase (2i + 1) × step.
    /// BaseJointIndex is the list index, so skipping isolated joints still keeps indices aligned.
    /// </summary>
    public static List<MicroCilium> CreateCiliaryArray(List<VerletJoint> joints, List<VerletBone> bones)
    {
        var cilia = new List<MicroCilium>();
        if (joints.Count < 2)
        {
            return cilia;
        }

        int particlesPerBelt = System.Math.Min(16, joints.Count * 2);
        double phaseStep = 2.0 * System.Math.PI / particlesPerBelt;

        for (int i = 0; i < joints.Count; i++)
        {
            VerletJoint j = joints[i];
            if (j.IsIsolated)
            {
                continue;
            }

            // The forward direction points toward the next joint, and the last joint uses +X.
            Vector2D forward = (i < joints.Count - 1)
                ? (joints[i + 1].Position - j.Position).Normalized
                : Vector2D.UnitX;

            Vector2D dorsal = forward.Perpendicular;
            Vector2D ventral = -dorsal;

            cilia.Add(new MicroCilium(i, j.Position, dorsal, i * 2 * phaseStep, 4, 7.0, 220.0));
            cilia.Add(new MicroCilium(i, j.Position, ventral, ((i * 2) + 1) * phaseStep, 4, 7.0, 220.0));
        }

        return cilia;
    }

    public void StepCilia(List<MicroCilium> cilia, List<VerletJoint> joints, double simTime, SimulationConfig config, Vector2D ambientCurrent)
    {
        if (cilia == null || cilia.Count == 0)
        {
            return;
        }

        // The stroke runs at 2.2 times the clock frequency with a fixed amplitude of 0.95.
        double strokeFreq = config.BiologicalClockFrequency * 2.2;
        double amp = 0.95;

        foreach (MicroCilium cilium in cilia)
        {
            // A cilium whose index is out of range or whose joint is isolated is not updated at
            // all, so its nodes stay where they were.
            if (cilium.BaseJointIndex < joints.Count)
            {
                VerletJoint j = joints[cilium.BaseJointIndex];
                if (!j.IsIsolated)
                {
                    cilium.SyncBase(j.Position);
                    cilium.ApplyMetachronalStroke(simTime, strokeFreq, amp);
                    Vector2D reactionF = cilium.IntegrateRFT(config, ambientCurrent);
                    j.AddForce(reactionF);
                }
            }
        }
    }
}

/*
 * Simulates a beating cilium as a chain of nodes. Its axis points outward from the creature
 * centroid through the joint and is turned toward heading plus BaseAngle by a bounded amount.
 * StepPhysics swings the chain sinusoidally about that axis, bends it slightly with crossing flow,
 * lays out every node, and reports the relative flow as normalized forward, lateral and magnitude
 * signals. InitPositions lays the same axis out as a straight chain.
 */
using System;
using Evolution.Config;
using Evolution.Physics2D;

namespace Evolution.Organism;

public sealed class ArticulatedCilium
{
    public int JointIndex;
    public Vector2D LocalSocketOffset;
    public double BaseAngle;
    public double StalkLength;
    public int SegmentCount;
    public double SegmentLength;

    public double Amplitude;
    public double Frequency;
    public double PhaseOffset;
    public double FlexuralStiffness;
    public bool IsOperational;

    public readonly FilamentNode[] Nodes;

    public double CurrentHarmonicAngle;
    public double StrokeCycleRatio;
    public double FlowForward;
    public double FlowLateral;
    public double DisturbanceMagnitude;

    public ArticulatedCilium(
        int jointIndex,
        Vector2D localSocketOffset = default,
        double baseAngle = 0.0,
        double stalkLength = 18.0,
        int segmentCount = 3,
        double amplitude = 0.35,
        double frequency = 3.5,
        double phaseOffset = 0.0,
        double stiffness = 160.0)
    {
        JointIndex = jointIndex;
        LocalSocketOffset = localSocketOffset;
        BaseAngle = baseAngle;
        StalkLength = Math.Max(4.0, stalkLength);
        // Segments are clamped to 2–4, amplitude to 0.05–0.85 rad and frequency to 0.5–10 cycles
        // per unit of simulation time.
        SegmentCount = Math.Clamp(segmentCount, 2, 4);
        SegmentLength = StalkLength / SegmentCount;
        Amplitude = Math.Clamp(amplitude, 0.05, 0.85);
        Frequency = Math.Clamp(frequency, 0.5, 10.0);
        PhaseOffset = phaseOffset;
        FlexuralStiffness = stiffness;
        IsOperational = true;
        Nodes = new FilamentNode[SegmentCount + 1];
    }

    public void InitPositions(Vector2D jointPos, double creatureHeading, Vector2D? creatureCentroid = null)
    {
        var baseWorld = AppendageTransform.ResolveSocketWorld(jointPos, creatureHeading, LocalSocketOffset);
        
        double outwardAngle;
        // The outward direction runs from the centroid to the joint. With no centroid, or with the
        // joint within 0.01 of it, the direction falls back to heading plus BaseAngle, and the
        // deviation below becomes zero.
        if (creatureCentroid.HasValue && (jointPos - creatureCentroid.Value).LengthSquared > 0.0001)
        {
            var outwardDir = jointPos - creatureCentroid.Value;
            outwardAngle = Math.Atan2(outwardDir.Y, outwardDir.X);
        }
        else
        {
            outwardAngle = creatureHeading + BaseAngle;
        }

        // The configured direction may pull the axis at most 0.60 rad away from straight outward
        // here.
        double deviation = Math.Clamp(AppendageTransform.NormalizeAngle((creatureHeading + BaseAngle) - outwardAngle), -0.60, 0.60);
        double activeAngle = outwardAngle + deviation;
        var dir = new Vector2D(Math.Cos(activeAngle), Math.Sin(activeAngle));
        var pos = baseWorld;
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i] = new FilamentNode(pos);
            pos += dir * SegmentLength;
        }
    }

    public void StepPhysics(
        Vector2D jointPos,
        Vector2D jointVel,
        double creatureHeading,
        Vector2D creatureRight,
        double simTime,
        double dt,
        SimulationConfig config,
        Vector2D localFluidVelocity,
        Vector2D? creatureCentroid = null)
    {
        if (!IsOperational)
        {
            FlowForward = 0.0;
            FlowLateral = 0.0;
            DisturbanceMagnitude = 0.0;
            return;
        }

        var baseWorld = AppendageTransform.ResolveSocketWorld(jointPos, creatureHeading, LocalSocketOffset);

        double outwardAngle;
        if (creatureCentroid.HasValue && (jointPos - creatureCentroid.Value).LengthSquared > 0.0001)
        {
            var outwardDir = jointPos - creatureCentroid.Value;
            outwardAngle = Math.Atan2(outwardDir.Y, outwardDir.X);
        }
        else
        {
            outwardAngle = creatureHeading + BaseAngle;
        }

        // During stepping, the pull away from outward is limited to ±0.55 rad.
        double deviation = Math.Clamp(AppendageTransform.NormalizeAngle((creatureHeading + BaseAngle) - outwardAngle), -0.55, 0.55);
        double axis = outwardAngle + deviation;
        
        // Only the visible wave excursion is limited; the flow signals below are unaffected.
        double waveTime = Math.Tau * Frequency * simTime + PhaseOffset;
        // The lookup-table sine gives a stroke phase between −1 and 1, which is also published as
        // StrokeCycleRatio.
        double cycleRatio = Physics2D.FastMathLUT.Sin(waveTime);
        StrokeCycleRatio = cycleRatio;
        // Only a band of the stored Amplitude is used for the swing; 0.85 is treated as 0.32 and
        // 0.05 as 0.12.
        double softAmplitude = Math.Clamp(Amplitude, 0.12, 0.32);
        double targetAngle = cycleRatio * softAmplitude;
        CurrentHarmonicAngle = axis + targetAngle;
        double ciliaDeflection = AppendageTransform.NormalizeAngle(CurrentHarmonicAngle - outwardAngle);
        // The swinging angle is kept within ±1.20 rad of straight outward.
        if (ciliaDeflection > 1.20) CurrentHarmonicAngle = outwardAngle + 1.20;
        else if (ciliaDeflection < -1.20) CurrentHarmonicAngle = outwardAngle - 1.20;

        var fluidRel = localFluidVelocity - jointVel;
        var bodyNormal = new Vector2D(-Math.Sin(CurrentHarmonicAngle), Math.Cos(CurrentHarmonicAngle));
        double lateralComponent = Vector2D.Dot(fluidRel, bodyNormal);
        // Crossing flow bends the chain by 0.008 rad per unit of speed, capped at ±0.15 rad; a
        // lateral speed of 10 gives 0.08.
        double hydrodynamicDrag = Math.Clamp(lateralComponent * 0.008, -0.15, 0.15);

        Nodes[0].Position = baseWorld;
        Nodes[0].PrevPosition = baseWorld;
        var p = baseWorld;

        for (int k = 1; k < Nodes.Length; k++)
        {
            double tNorm = (double)k / (Nodes.Length - 1);
            // The bend grows with (k/n)², so the tip takes it fully. Each node is then held within
            // ±1.30 rad of outward.
            double nodeAngle = CurrentHarmonicAngle + (hydrodynamicDrag * (tNorm * tNorm));
            double nodeDeflection = AppendageTransform.NormalizeAngle(nodeAngle - outwardAngle);
            if (nodeDeflection > 1.30) nodeAngle = outwardAngle + 1.30;
            else if (nodeDeflection < -1.30) nodeAngle = outwardAngle - 1.30;
            
            var dir = new Vector2D(Math.Cos(nodeAngle), Math.Sin(nodeAngle));
            p += dir * SegmentLength;
            Nodes[k].Position = p;
            // As in the antenna, PrevPosition mirrors Position, so the chain stores no velocity.
            Nodes[k].PrevPosition = p;
        }

        var forwardVec = new Vector2D(Math.Cos(creatureHeading), Math.Sin(creatureHeading));
        // The flow signals are projections of the relative flow onto heading and creatureRight,
        // divided by 25 and clamped. Disturbance is speed divided by 35, so a relative speed of
        // 17.5 reads 0.5.
        FlowForward = Math.Clamp(Vector2D.Dot(fluidRel, forwardVec) / 25.0, -1.0, 1.0);
        FlowLateral = Math.Clamp(Vector2D.Dot(fluidRel, creatureRight) / 25.0, -1.0, 1.0);
        DisturbanceMagnitude = Math.Clamp(fluidRel.Length / 35.0, 0.0, 1.0);
    }
}

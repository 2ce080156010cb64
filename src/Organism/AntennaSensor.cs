/*
 * Models a segmented antenna as a chain of nodes bent by a single damped angular spring.
 * StepPhysics deflects the spring with flow crossing the antenna, relative to the joint, then lays
 * every node along a curve that bends more toward the tip. CheckContact reads the tip against
 * food, creatures, rocks and upwellings and writes two signals. InitPositions lays a straight
 * chain; StepPhysics rewrites every node on each call.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Physics2D;

namespace Evolution.Organism;

/// <summary>
/// A chain point; the constructor sets both positions equal, so the node starts with zero implied
/// velocity.
/// </summary>
public struct FilamentNode
{
    public Vector2D Position;
    public Vector2D PrevPosition;

    public FilamentNode(Vector2D pos)
    {
        Position = pos;
        PrevPosition = pos;
    }
}

public sealed class AntennaSensor
{
    public int JointIndex;
    public Vector2D LocalSocketOffset;
    public double BaseAngle;
    public double StalkLength;
    public int SegmentCount;
    public double SegmentLength;
    public double SpringStiffness;
    public bool IsOperational;

    /// <summary>
    /// Holds SegmentCount + 1 nodes (a base plus one per segment), so between 3 and 6.
    /// </summary>
    public readonly FilamentNode[] Nodes;

    public double AngularDeflection;
    public double AngularDeflectionVel;
    public double ContactSignal;
    public double ChemicalSignal;
    public double Deflection;

    public AntennaSensor(
        int jointIndex,
        Vector2D localSocketOffset = default,
        double baseAngle = 0.0,
        double stalkLength = 28.0,
        int segmentCount = 3,
        double springStiffness = 140.0)
    {
        JointIndex = jointIndex;
        LocalSocketOffset = localSocketOffset;
        BaseAngle = baseAngle;
        // The stalk is at least 6 long and has 2 to 5 segments; the default 28 with 3 segments
        // gives segments of about 9.33.
        StalkLength = Math.Max(6.0, stalkLength);
        SegmentCount = Math.Clamp(segmentCount, 2, 5);
        SegmentLength = StalkLength / SegmentCount;
        SpringStiffness = springStiffness;
        IsOperational = true;
        AngularDeflection = 0.0;
        AngularDeflectionVel = 0.0;
        Nodes = new FilamentNode[SegmentCount + 1];
    }

    public void InitPositions(Vector2D jointPos, double creatureHeading)
    {
        // Nodes start in a straight line from the socket, pointing along heading plus BaseAngle.
        var baseWorld = AppendageTransform.ResolveSocketWorld(jointPos, creatureHeading, LocalSocketOffset);
        double applied = creatureHeading + BaseAngle;
        var dir = new Vector2D(Math.Cos(applied), Math.Sin(applied));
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
        double dt,
        double fluidDamping,
        Vector2D localFluidVelocity)
    {
        if (!IsOperational)
        {
            ContactSignal = 0.0;
            ChemicalSignal = 0.0;
            Deflection = 0.0;
            return;
        }

        var baseWorld = AppendageTransform.ResolveSocketWorld(jointPos, creatureHeading, LocalSocketOffset);
        // Fluid velocity relative to the joint is projected onto the normal of the antenna axis;
        // only this crossing part pushes the spring.
        var fluidRel = localFluidVelocity - jointVel;
        double applied = creatureHeading + BaseAngle;
        var bodyNormal = new Vector2D(-Math.Sin(applied), Math.Cos(applied));
        double lateralComponent = Vector2D.Dot(fluidRel, bodyNormal);
        double targetMech = (lateralComponent * 0.040);

        // The spring torque is proportional to stiffness × 0.12, and the velocity step is scaled
        // by dt × 60.
        double restoringTorque = -AngularDeflection * (SpringStiffness * 0.120);
        AngularDeflectionVel += (targetMech + restoringTorque) * (dt * 60.0);
        // The retention factor falls as fluid damping rises and stays between 0.60 and 0.92;
        // damping 0.01 gives 0.92, and 0.05 or more gives 0.60.
        double dragDamping = Math.Clamp(1.0 - (fluidDamping * 8.0), 0.60, 0.92);
        AngularDeflectionVel *= dragDamping;
        AngularDeflection += AngularDeflectionVel * dt;
        // The angle is held to ±0.75 rad, and Deflection reports it as a fraction of that limit
        // (0.375 rad gives 0.5).
        AngularDeflection = Math.Clamp(AngularDeflection, -0.75, 0.75);

        Deflection = Math.Clamp(AngularDeflection / 0.75, -1.0, 1.0);

        // The base is pinned to the socket, and PrevPosition is set equal to Position, so no node
        // carries velocity between steps.
        Nodes[0].Position = baseWorld;
        Nodes[0].PrevPosition = baseWorld;
        var p = baseWorld;

        for (int k = 1; k < Nodes.Length; k++)
        {
            // The bend weight (k/n)^1.15 gives the tip the full deflection and inner nodes less;
            // with 3 segments the first node gets about 0.28 of it.
            double tNorm = (double)k / (Nodes.Length - 1);
            double bendWeight = Math.Pow(tNorm, 1.15);
            double nodeAngle = applied + (AngularDeflection * bendWeight);
            var dir = new Vector2D(Math.Cos(nodeAngle), Math.Sin(nodeAngle));
            p += dir * SegmentLength;
            Nodes[k].Position = p;
            Nodes[k].PrevPosition = p;
        }
    }

    /// <summary>
    /// Touch at the tip: +1 for an edible pellet within one segment length, or for prey when this
    /// creature is a carnivore; -1 for a carnivore touching a non-carnivore, or for a rock within one
    /// segment length of its rim (repulsion wins). A creature is touched when the tip lies within its
    /// body radius; grid candidates are sought within this creature's own body radius. The chemical
    /// signal is the nutrient flux of the upwelling the tip lies in, fading to zero at its edge.
    /// </summary>
    public void CheckContact(List<FoodPellet> foodList, List<CreatureAgent> creatures, List<OceanObstacle> obstacles, List<TrophicZone> upwellings, CreatureAgent self, SpatialHashGrid? foodGrid, SpatialHashGrid? creatureGrid)
    {
        // Both signals are cleared before anything else, so a disabled antenna reports zero.
        ContactSignal = 0.0;
        ChemicalSignal = 0.0;
        if (!IsOperational) return;

        var tip = Nodes[Nodes.Length - 1].Position;
        bool selfCarnivore = self.Mouth.Type == MouthType.Carnivore;
        // This 128-entry stack buffer receives grid hits and is reused for the food query and the
        // creature query.
        Span<int> found = stackalloc int[128];

        // Without a grid, the loop scans the whole list and uses k itself as the index.
        int n = foodGrid != null ? foodGrid.QueryRadius(tip, SegmentLength, found) : foodList.Count;
        for (int k = 0; k < n; k++)
        {
            int i = foodGrid != null ? found[k] : k;
            // Grid indices that fall past the end of the list are skipped.
            if (i >= foodList.Count) continue;
            var f = foodList[i];
            if (!f.IsConsumed && (f.Type == FoodType.Meat) == selfCarnivore && Vector2D.Distance(tip, f.Position) <= SegmentLength) ContactSignal = 1.0;
        }

        n = creatureGrid != null ? creatureGrid.QueryRadius(tip, self.ComputeBodyRadius(), found) : creatures.Count;
        for (int k = 0; k < n; k++)
        {
            int i = creatureGrid != null ? found[k] : k;
            if (i >= creatures.Count) continue;
            var c = creatures[i];
            if (c != self && c.IsAlive && (c.Mouth.Type == MouthType.Carnivore) != selfCarnivore && Vector2D.Distance(tip, c.GetCentroid()) <= c.ComputeBodyRadius())
                ContactSignal = selfCarnivore ? 1.0 : -1.0;
        }

        foreach (var o in obstacles)
        {
            if (Vector2D.Distance(tip, o.Position) <= o.Radius + SegmentLength) ContactSignal = -1.0;
        }

        foreach (var zone in upwellings)
        {
            double dist = Vector2D.Distance(tip, zone.Center);
            // Each zone contributes flux × (1 − dist/radius), capped at 1, and the strongest zone
            // wins; flux 2 at half the radius gives 1.0.
            if (dist < zone.Radius) ChemicalSignal = Math.Max(ChemicalSignal, Math.Min(1.0, zone.NutrientFlux * (1.0 - dist / zone.Radius)));
        }
    }
}

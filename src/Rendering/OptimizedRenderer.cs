/*
 * Draws one living creature per call with Raylib immediate-mode calls, choosing detail from the
 * level of detail that PerfConfig derives from the camera zoom. DrawCreatureOptimized first works
 * out the centroid, heading and selection, then draws the spawn ring, the state-coded auras and
 * the selection ring. It then hands the part lists to the helper drawers in a fixed order: cilia,
 * bones, muscles, joints, mouth, antennae, eyes. Each later layer paints over the earlier ones.
 * Physics positions in double-precision Vector2D pass through ToRayVec before drawing. Parts
 * attached to isolated joints are either skipped or drawn as fading remnants while their
 * DecayTimer lasts.
 */
using Raylib_cs;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.NeuralMotor;
using static Raylib_cs.Raylib;

namespace Evolution.Rendering;

public sealed class OptimizedRenderer
{
    private static readonly Color Red = new(230, 41, 55, 255);
    private static readonly Color Cyan = new(0, 220, 255, 255);
    private static readonly Color White = new(255, 255, 255, 255);
    private static readonly Color Gold = new(255, 203, 0, 255);
    private static readonly Color Green = new(40, 200, 80, 255);
    /// <summary>
    /// The alpha of 110 keeps joint dots translucent; decayed joints reuse this color and scale its
    /// alpha down further.
    /// </summary>
    private static readonly Color JointCoreColor = new(220, 230, 245, 110);
    /// <summary>
    /// Used both for the joint outline at Close LOD and for the eyeball outline.
    /// </summary>
    private static readonly Color JointBorderColor = new(30, 35, 45, 60);

    /// <summary>
    /// Its EvaluateLOD maps the camera zoom to the LODLevel that every part drawer receives for the
    /// creature.
    /// </summary>
    public readonly PerformanceConfig PerfConfig = new();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Color ColorLerp(Color c1, Color c2, float amount)
    {
        // Clamping keeps every channel between its two endpoints, so the byte casts cannot wrap;
        // the cast truncates, e.g. lerping R from 230 to 255 at 0.5 gives 242.5, stored as 242.
        amount = Math.Clamp(amount, 0.0f, 1.0f);
        return new Color(
            (byte)(c1.R + (c2.R - c1.R) * amount),
            (byte)(c1.G + (c2.G - c1.G) * amount),
            (byte)(c1.B + (c2.B - c1.B) * amount),
            (byte)(c1.A + (c2.A - c1.A) * amount)
        );
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector2 ToRayVec(Vector2D v)
    {
        // Any non-finite component sends the point to the origin, so one bad physics position
        // draws there instead of passing NaN or infinity into Raylib.
        if (double.IsNaN(v.X) || double.IsNaN(v.Y) || double.IsInfinity(v.X) || double.IsInfinity(v.Y))
            return Vector2.Zero;
        return new Vector2((float)v.X, (float)v.Y);
    }

    public void DrawCreatureOptimized(
        CreatureAgent creature,
        Color baseColor,
        float cameraZoom,
        int selectedCreatureId,
        double animationTime,
        GraphicsSettings graphics)
    {
        // Dead creatures draw nothing at all, not even the selection ring.
        if (!creature.IsAlive) return;

        // Evaluated once per creature and passed to each part drawer, so the whole body switches
        // detail together.
        var lod = PerfConfig.EvaluateLOD(cameraZoom);
        var centroid = ToRayVec(creature.GetCentroid());
        var forward = ToRayVec(creature.GetForwardDirection());
        // Heading in radians from the forward vector; the eyes use it to rotate their sockets and
        // look direction with the body.
        float heading = (float)Math.Atan2(forward.Y, forward.X);
        bool isSelected = creature.Id == selectedCreatureId;

        // Spawn invulnerability ring (ephemeral teal/white shimmer)
        if (creature.SpawnInvulnerabilityTimer > 0 && lod != LODLevel.Far)
        {
            // Full strength while 4 or more seconds remain, then a linear fade, e.g. a timer of 2
            // gives 0.5.
            float fade = (float)Math.Clamp(creature.SpawnInvulnerabilityTimer / 4.0, 0.0, 1.0);
            DrawCircleLines((int)centroid.X, (int)centroid.Y, 16f,
                ColorAlpha(new Color(100, 240, 255, 200), fade));
        }

        // Subtle AI-state aura / glow (only at close/medium LOD to preserve battery and stay visually consistent)
        if (graphics.RenderAurasAndGlow && lod != LODLevel.Far)
        {
            // Creatures without a layered brain or neuromodulation read every level as 0, so their
            // auras shrink to the base radii and alphas below.
            var mods = creature.LayeredBrain?.Neuromodulation;
            double fearLevel = mods?.Fear ?? 0.0;
            double aggression = mods?.Aggression ?? 0.0;
            double hunger = mods?.Hunger ?? 0.0;
            double boredom = mods?.Boredom ?? 0.0;

            // State-coded auras show what each organism is currently doing at a glance.
            var displayState = creature.CurrentState;
            switch (displayState)
            {
                case AgentBehaviorState.Courtship:
                    // A genome without a CPG is treated as a medium display intensity of 0.5.
                    double displayIntensity = creature.Genome.CPG?.DisplayIntensity ?? 0.5;
                    // Maps the sine into 0..1; the same pattern sets each pulse below, with only
                    // the frequency changed.
                    float pulseC = (float)(Math.Sin(animationTime * 8.0) * 0.5 + 0.5);
                    // With intensity 0.5 the radius swings between 24 + 11 × 0.8 = 32.8 and 24 +
                    // 11 × 1.2 = 37.2 as the pulse runs from 0 to 1.
                    float courtRadius = 24f + (float)(displayIntensity * 22.0 * (0.8 + 0.4 * pulseC));
                    // With intensity 0.5 the alpha moves between 0.35 + 0.275 × 0.6 = 0.515 and
                    // 0.625.
                    float courtAlpha = (float)(0.35 + 0.55 * displayIntensity * (0.6 + 0.4 * pulseC));
                    // Low intensity shows pink, and the color shifts toward gold as intensity
                    // approaches 1.
                    Color courtColor = ColorLerp(new Color(255, 100, 180, 255), new Color(255, 215, 0, 255), (float)displayIntensity);
                    // Brief bond reward glow
                    if (creature.RecentBondGlowTimer > 0.0)
                    {
                        // A recent bond replaces the pink-to-gold color with bright gold and
                        // widens the rings by 35%. Its alpha follows the remaining timer over 3.5
                        // seconds, clamped to 0.45..1.
                        courtColor = new Color(255, 225, 40, 255);
                        courtRadius *= 1.35f;
                        courtAlpha = (float)Math.Clamp(creature.RecentBondGlowTimer / 3.5, 0.45, 1.0);
                    }
                    // Two concentric rings, the inner at 70% radius and 60% alpha, give the
                    // courtship display its layered look.
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, courtRadius,
                        ColorAlpha(courtColor, courtAlpha));
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, courtRadius * 0.7f,
                        ColorAlpha(courtColor, courtAlpha * 0.6f));
                    // A third, faint outer ring marks a strong display or a fresh bond.
                    if (displayIntensity > 0.6 || creature.RecentBondGlowTimer > 0.0)
                    {
                        DrawCircleLines((int)centroid.X, (int)centroid.Y, courtRadius * 1.25f,
                            ColorAlpha(courtColor, courtAlpha * 0.35f));
                    }
                    break;

                case AgentBehaviorState.Evading:
                    // Teal / white double-ring shimmer with a fast pulse, scaled by the fear level.
                    float shimmer = (float)(Math.Sin(animationTime * 26.0) * 0.5 + 0.5);
                    // At full fear the inner ring swings from 22 + 12.6 = 34.6 to 40. With no fear
                    // it stays at 22.
                    float innerRadius = 22f + (float)(fearLevel * 18.0 * (0.7 + 0.3 * shimmer));
                    // The clamp keeps the ring visible (at least 0.2) even at zero fear, and never
                    // fully opaque.
                    float innerAlpha = (float)Math.Clamp(0.4 + 0.55 * fearLevel * (0.5 + 0.5 * shimmer), 0.2, 0.95);
                    // The color swings between teal and white at the same fast rate as the radius.
                    Color fleeColor = ColorLerp(new Color(120, 240, 255, 255), new Color(255, 255, 255, 255), shimmer);
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, innerRadius, ColorAlpha(fleeColor, innerAlpha));
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, innerRadius * 0.6f, ColorAlpha(fleeColor, innerAlpha * 0.75f));
                    break;

                case AgentBehaviorState.Hunting:
                    // Scarlet pulsing aggression aura, scaled by the aggression level.
                    float stalk = (float)(Math.Sin(animationTime * 10.0) * 0.5 + 0.5);
                    // At full aggression the ring runs between 18 + 11.2 = 29.2 and 32.
                    float aggroRadius = 18f + (float)(aggression * 14.0 * (0.8 + 0.2 * stalk));
                    float aggroAlpha = (float)Math.Clamp(0.35 + 0.55 * aggression, 0.25, 0.9);
                    Color aggroColor = new Color(255, 45, 45, 255);
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, aggroRadius, ColorAlpha(aggroColor, aggroAlpha));
                    // Vision line from the head along the forward direction
                    var tipVis = ToRayVec(creature.GetHeadPosition());
                    DrawLineEx(tipVis, tipVis + forward * (float)(24.0 + aggression * 20.0), 1.6f,
                        ColorAlpha(aggroColor, aggroAlpha * 0.8f));
                    break;

                case AgentBehaviorState.Scavenging:
                    // Warmer orange glow, scaled by hunger
                    float scavPulse = (float)(Math.Sin(animationTime * 5.0) * 0.5 + 0.5);
                    // At full hunger the ring spans 16 + 8 = 24 to 26. With no hunger it is a
                    // fixed 16.
                    float scavRadius = 16f + (float)(hunger * 10.0 * (0.8 + 0.2 * scavPulse));
                    float scavAlpha = (float)Math.Clamp(0.3 + 0.45 * hunger, 0.2, 0.75);
                    Color scavColor = new Color(255, 140, 30, 255);
                    DrawCircleLines((int)centroid.X, (int)centroid.Y, scavRadius, ColorAlpha(scavColor, scavAlpha));
                    break;

                case AgentBehaviorState.Foraging:
                    // Subtle green-teal contented glow, shown at Close LOD or for the selected organism.
                    if (lod == LODLevel.Close || isSelected)
                    {
                        // A slow 2.5 rad/s pulse between radius 14 and 18, with alpha only
                        // 0.15..0.25, keeps this the faintest aura.
                        float contentPhase = (float)(Math.Sin(animationTime * 2.5) * 0.5 + 0.5);
                        float contentRadius = 14f + 4f * contentPhase;
                        Color contentColor = new Color(80, 230, 160, 255);
                        DrawCircleLines((int)centroid.X, (int)centroid.Y, contentRadius,
                            ColorAlpha(contentColor, 0.15f + 0.1f * contentPhase));
                    }
                    break;
            }

            // Bond reward halo when not courting
            if (displayState != AgentBehaviorState.Courtship && creature.RecentBondGlowTimer > 0.0)
            {
                // Outside courtship a bond shows as a fixed 28-radius gold halo; its alpha follows
                // the timer over 3.5 seconds, clamped to 0.25..0.9.
                float maintenanceAlpha = (float)Math.Clamp(creature.RecentBondGlowTimer / 3.5, 0.25, 0.9);
                DrawCircleLines((int)centroid.X, (int)centroid.Y, 28f,
                    ColorAlpha(new Color(255, 225, 40, 255), maintenanceAlpha));
            }

            // Boredom nudge: soft violet shimmer when the boredom neuromodulator is high.
            // Gated at Medium/Close and off in Far mode.
            if (boredom > 0.65 && lod != LODLevel.Far)
            {
                // The alpha grows with how far boredom exceeds 0.65. At boredom 1.0 it is 0.35 ×
                // 1.5 = 0.525, scaled by 0.3..0.7 of the pulse, giving about 0.16..0.37.
                float boredPulse = (float)(Math.Sin(animationTime * 14.0) * 0.5 + 0.5);
                Color nudgeColor = new Color(180, 110, 255, 200);
                DrawCircleLines((int)centroid.X, (int)centroid.Y, 20f + 6f * boredPulse,
                    ColorAlpha(nudgeColor, (float)(boredom - 0.65) * 1.5f * (0.3f + 0.4f * boredPulse)));
            }
        }

        // Drawn after the auras and outside any LOD or graphics toggle, so the selected creature
        // is marked at every zoom.
        if (isSelected)
        {
            // Radius 32 sits outside most aura rings, which helps it stay readable over them.
            DrawCircleLines((int)centroid.X, (int)centroid.Y, 32f, Gold);
        }

        // Draw fluid drag cilia (shed if isolated, LOD-gated, and feature-toggled)
        if (creature.Cilia != null && creature.Cilia.Count > 0 && graphics.RenderCilia)
        {
            // Drawn first so that bones, muscles and joints paint over the hair strokes.
            DrawCiliaOptimized(creature.Cilia, creature.Joints, lod);
        }

        // Draw bones (shed islanded ones, LOD-gated)
        DrawBonesOptimized(creature.Bones, baseColor, lod);

        // Draw muscles (LOD-gated with reduced helical segments in Medium/Far)
        DrawMusclesOptimized(creature.Muscles, lod);

        // Draw joints (shed islanded ones, LOD-gated)
        DrawJointsOptimized(creature.Joints, animationTime, lod);

        // Draw specialized head mouth
        if (creature.Mouth != null)
        {
            // The creature is passed along because the mouth needs its forward direction and
            // hunting state.
            DrawMouthOptimized(creature.Mouth, creature, lod, animationTime);
        }

        // Draw deployable boom antennae (LOD-gated)
        if (creature.Antennae != null && creature.Antennae.Count > 0)
        {
            DrawAntennaeOptimized(creature.Antennae, creature.Joints, lod);
        }

        // Draw stalked eyes
        if (creature.Eyes != null && creature.Eyes.Count > 0)
        {
            // Heading lets the eye sockets turn with the body; the sensor-overlay toggle decides
            // whether vision cones are drawn.
            DrawEyesOptimized(creature.Eyes, creature.Joints, heading, baseColor, isSelected, lod, graphics.ShowSensorOverlays);
        }
    }

    private void DrawCiliaOptimized(List<ArticulatedCilium> cilia, List<VerletJoint> joints, LODLevel lod)
    {
        // The span views the list's backing storage directly. The list must not be added to or
        // removed from while the loop runs.
        var ciliaSpan = CollectionsMarshal.AsSpan(cilia);
        for (int ci = 0; ci < ciliaSpan.Length; ci++)
        {
            ref var hair = ref ciliaSpan[ci];
            if (!hair.IsOperational) continue;
            // Only the upper bound of JointIndex is checked, so a cilium that points past the
            // joint list is skipped rather than throwing.
            if (hair.JointIndex >= joints.Count) continue;

            var headJoint = joints[hair.JointIndex];
            // Parent detached → shed cilium
            if (headJoint.IsIsolated) continue;

            // A positive stroke ratio blends from cyan to white as the stroke strengthens; zero or
            // negative uses a fixed dim blue.
            float activation = (float)hair.StrokeCycleRatio;
            Color ciliaColor = activation > 0f
                ? ColorLerp(new Color(0, 220, 255, 220), White, activation)
                : new Color(70, 180, 220, 150);

            // This branch reads Nodes[0] and the last node, so each cilium needs at least one
            // node.
            if (lod == LODLevel.Far)
            {
                // Lower detail at Far: connect base to tip (1 line segment)
                var baseVec = ToRayVec(hair.Nodes[0].Position);
                var tipVec = ToRayVec(hair.Nodes[hair.Nodes.Length - 1].Position);
                DrawLineEx(baseVec, tipVec, 0.9f, ciliaColor);
            }
            else
            {
                // Standard polyline geometry for Medium and Close
                var prevVec = ToRayVec(hair.Nodes[0].Position);
                // A cilium with N nodes draws N − 1 one-pixel segments.
                for (int n = 1; n < hair.Nodes.Length; n++)
                {
                    var vec = ToRayVec(hair.Nodes[n].Position);
                    DrawLineEx(prevVec, vec, 1.0f, ciliaColor);
                    prevVec = vec;
                }

                // Tiny tip endpoint reinforcement
                if (lod == LODLevel.Close)
                {
                    // Only Close adds a small bead at the free end.
                    var tip = ToRayVec(hair.Nodes[hair.Nodes.Length - 1].Position);
                    DrawCircleV(tip, 0.7f, new Color(140, 255, 245, 200));
                }
            }
        }
    }

    private void DrawBonesOptimized(List<VerletBone> bones, Color baseColor, LODLevel lod)
    {
        var bonesSpan = CollectionsMarshal.AsSpan(bones);
        for (int i = 0; i < bonesSpan.Length; i++)
        {
            ref var bone = ref bonesSpan[i];
            // A bone counts as dead if it is severed or if either end joint is isolated; dead
            // bones only show as a decay remnant.
            if (bone.IsSevered || bone.JointA.IsIsolated || bone.JointB.IsIsolated)
            {
                // Fading decay remnants
                if (bone.DecayTimer <= 0.0) continue;

                // Remnants fade over 5 seconds; a timer of 2.5 gives alpha 0.5, which is then
                // halved again to 0.35 by the 0.7 factor below.
                float alpha = (float)Math.Clamp(bone.DecayTimer / 5.0, 0.0, 1.0);
                var a = ToRayVec(bone.JointA.Position);
                var b = ToRayVec(bone.JointB.Position);

                if (float.IsNaN(a.X) || float.IsNaN(a.Y) || float.IsNaN(b.X) || float.IsNaN(b.Y)) continue;
                float dist = Vector2.Distance(a, b);
                // Bones stretched beyond 2.5× their rest length, or collapsed under 0.1, are not
                // drawn. For a rest length of 10, anything longer than 25 is hidden.
                if (dist > bone.RestLength * 2.5f || dist < 0.1f) continue;

                // Soft fleshy alpha fade
                DrawLineEx(a, b, (float)(bone.Width * 8.0), ColorAlpha(new Color(180, 45, 55, 255), alpha * 0.7f));
            }
            else
            {
                // Healthy bones apply the same finiteness and stretch checks as remnants before
                // drawing.
                var a = ToRayVec(bone.JointA.Position);
                var b = ToRayVec(bone.JointB.Position);

                if (float.IsNaN(a.X) || float.IsNaN(a.Y) || float.IsNaN(b.X) || float.IsNaN(b.Y)) continue;
                float dist = Vector2.Distance(a, b);
                if (dist > bone.RestLength * 2.5f || dist < 0.1f) continue;

                Color boneColor = baseColor;
                if (bone.HealthRatio < 1.0)
                {
                    // Health 0.25 gives a color 75% of the way toward Red from the creature's base
                    // color.
                    boneColor = ColorLerp(Red, baseColor, (float)bone.HealthRatio);
                }
                if (bone.DamageFlashTimer > 0.0)
                {
                    // The damage flash is checked last, so it overrides the health tint while its
                    // timer runs.
                    boneColor = White;
                }

                DrawLineEx(a, b, (float)(bone.Width * 10.0), boneColor);
            }
        }
    }

    private void DrawMusclesOptimized(List<ContractileMuscle> muscles, LODLevel lod)
    {
        var muscleSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(muscles);
        for (int mi = 0; mi < muscleSpan.Length; mi++)
        {
            ref var muscle = ref muscleSpan[mi];
            // Muscles that are inactive, or that hang from an isolated joint, are not drawn at
            // all; there is no remnant stage.
            if (!muscle.IsActive || muscle.JointA.IsIsolated || muscle.JointB.IsIsolated) continue;

            var a = ToRayVec(muscle.JointA.Position);
            var b = ToRayVec(muscle.JointB.Position);

            if (float.IsNaN(a.X) || float.IsNaN(a.Y) || float.IsNaN(b.X) || float.IsNaN(b.Y)) continue;

            var diff = b - a;
            float distSq = diff.LengthSquared();
            // Skips end points closer than 0.01 apart, which keeps the division that normalizes
            // the axis away from zero.
            if (distSq < 0.0001f) continue;

            float length = MathF.Sqrt(distSq);
            var axis = diff / length;
            // The axis rotated by 90 degrees; the zigzag is pushed along this direction on
            // alternating sides.
            var perp = new Vector2(-axis.Y, axis.X);
            // The sign picks the palette: contraction runs from pink toward Red, and a negative
            // ratio runs from pale blue toward Cyan by its magnitude.
            float contractionRatio = (float)muscle.GetContractionRatio();

            Color webColor = contractionRatio > 0.0f
                ? ColorLerp(new Color(255, 120, 120, 240), Red, contractionRatio)
                : ColorLerp(new Color(160, 220, 255, 240), Cyan, -contractionRatio);

            // A muscle 90 long gets 10 segments at Close, 6 at Medium and 5 at Far. The Max floors
            // keep short muscles zigzagged.
            int segmentsCount = lod switch
            {
                LODLevel.Close => Math.Max(3, (int)(length / 9.0f)),
                LODLevel.Medium => Math.Max(2, (int)(length / 14.0f)),
                _ => Math.Max(2, (int)(length / 18.0f)),
            };

            // Doubling gives each segment an out-and-back pair of points.
            int totalNodes = segmentsCount * 2;

            Vector2 prev = a;
            float invNodeCount = 1.0f / totalNodes;
            for (int n = 1; n <= totalNodes; n++)
            {
                // t runs from 1/totalNodes up to exactly 1 at the far joint.
                float t = n * invNodeCount;
                var backbone = a + axis * (t * length);
                // Odd nodes sit on the positive side of the axis and even nodes on the negative
                // side.
                float sign = (n % 2 == 1) ? 1.0f : -1.0f;
                // sin(tπ) is zero at both ends and 1 at the midpoint, so the zigzag tapers into
                // the joints.
                float envelope = FastMathLUT.Sin(t * MathF.PI);
                // Adding the muscle index shifts the phase, so neighbouring muscles get different
                // amplitude wobbles.
                float helixPhase = n * 2.1f + mi;
                // The base amplitude is 1.7 ± 0.5, scaled by the envelope; a contraction ratio of
                // 1 widens it by 35%.
                float amp = (1.7f + FastMathLUT.Sin(helixPhase) * 0.50f) * envelope * (1.0f + contractionRatio * 0.35f);
                // The final point is pinned to b itself, so the line ends exactly on the joint
                // despite any rounding in t.
                var zig = (n == totalNodes) ? b : backbone + perp * (sign * amp);

                DrawLineEx(prev, zig, 1.6f, webColor);
                prev = zig;
            }
        }
    }

    private void DrawJointsOptimized(List<VerletJoint> joints, double animationTime, LODLevel lod)
    {
        // At Far LOD joints are not drawn at all, including decay remnants.
        if (lod == LODLevel.Far) return;

        float jointRadius = lod == LODLevel.Medium ? 0.85f : 1.2f;
        var jointsSpan = CollectionsMarshal.AsSpan(joints);
        for (int v = 0; v < jointsSpan.Length; v++)
        {
            ref var joint = ref jointsSpan[v];
            var p = ToRayVec(joint.Position);
            if (float.IsNaN(p.X) || float.IsNaN(p.Y)) continue;

            // Isolated joints draw at most a smaller, fainter dot: 0.8 radius and 0.45 of the core
            // alpha, fading over 5 seconds. They never get the outline or wound ring.
            if (joint.IsIsolated)
            {
                // Fading decay remnants
                if (joint.DecayTimer > 0.0)
                {
                    float alpha = (float)Math.Clamp(joint.DecayTimer / 5.0, 0.0, 1.0);
                    DrawCircleV(p, jointRadius * 0.8f, ColorAlpha(JointCoreColor, alpha * 0.45f));
                }
                continue;
            }

            DrawCircleV(p, jointRadius, JointCoreColor);
            if (lod == LODLevel.Close)
            {
                // The thin outline is drawn only at Close, where there is room to see it.
                DrawCircleLines((int)p.X, (int)p.Y, jointRadius + 0.35f, JointBorderColor);
            }

            if (joint.IsWounded)
            {
                // The ring pulses between radii 1.6 and 2.8 at 12 rad/s, a little larger than the
                // joint dot.
                float woundIndicatorRadius = FastMathLUT.Sin((float)(animationTime * 12.0)) * 0.6f + 2.2f;
                DrawCircleLines((int)p.X, (int)p.Y, woundIndicatorRadius, ColorAlpha(Red, 0.7f));
            }
        }
    }

    private void DrawMouthOptimized(MouthComponent mouth, CreatureAgent creature, LODLevel lod, double animationTime)
    {
        // A mouth with no attached joint, or one on an isolated joint, draws nothing.
        if (mouth == null || mouth.AttachedJoint == null || mouth.AttachedJoint.IsIsolated) return;

        var jointPos = ToRayVec(mouth.AttachedJoint.Position);
        var rawForward = creature.GetForwardDirection();
        var facing = new Vector2((float)rawForward.X, (float)rawForward.Y);
        // A forward vector shorter than 0.1 falls back to +X, so the mouth still gets a valid
        // basis instead of normalizing a near-zero vector.
        if (facing.LengthSquared() < 0.01f)
            facing = new Vector2(1.0f, 0.0f);
        else
            facing = Vector2.Normalize(facing);

        // The perpendicular to facing; it sets the mouth's width direction.
        var lateral = new Vector2(-facing.Y, facing.X);
        float jointRadius = (float)mouth.AttachedJoint.Radius;
        float time = (float)animationTime;

        // The mouth sits just inside the front edge of its joint, at 0.85 of the radius; only the
        // carnivore drawing uses this point.
        var origin = jointPos + facing * (jointRadius * 0.85f);

        // Only Herbivore gets the comb; every other mouth type falls to the carnivore teeth.
        if (mouth.Type == MouthType.Herbivore)
        {
            // Plant-eater filter comb:
            var core = jointPos + facing * (jointRadius * 1.15f);
            // For a joint radius of 4 this gives a half width of 3.8 and a front depth of 1.8,
            // while d sits 0.45 behind core.
            float halfW = jointRadius * 0.95f;
            float depth = jointRadius * 0.45f;

            var a = core - lateral * halfW;
            var b = core + lateral * halfW;
            var c = core + facing * depth;
            var d = core - facing * (depth * 0.25f);

            // The front triangle reaches forward to c and the back one to d, together forming a
            // diamond across the mouth.
            DrawTriangle(a, c, b, new Color(25, 175, 105, 190));
            DrawTriangle(a, b, d, new Color(15, 120, 70, 160));
            DrawTriangleLines(a, c, b, new Color(50, 230, 140, 220));
            DrawTriangleLines(a, b, d, new Color(40, 190, 110, 180));

            var bristleStart = core - lateral * (halfW * 0.55f);
            var bristleEnd = core + lateral * (halfW * 0.55f);
            // A dark bristle bar spans the middle 55% of each half width.
            DrawLineEx(bristleStart, bristleEnd, 1.4f, new Color(6, 42, 22, 230));
        }
        else // Carnivore
        {
            // Sharp triangular teeth / saw:
            bool hunting = creature.CurrentState == AgentBehaviorState.Hunting;
            // The chew rate doubles while hunting. Offsetting the phase by the joint Id keeps
            // different creatures' mouths out of step.
            float cycleRate = hunting ? 6.5f : 3.2f;
            float cycle = MathF.Sin(time * cycleRate + mouth.AttachedJoint.Id);
            // Tooth length breathes between 88% and 100% of its full size.
            float gape = 0.94f + 0.06f * cycle;

            float toothLength = jointRadius * 1.6f * gape;
            // While hunting, the base factor narrows to 0.85..0.95 as the cycle rises; otherwise
            // it stays at 1.0..1.1.
            float toothBase = jointRadius * 1.15f * (hunting ? (0.95f - 0.10f * (cycle + 1f) * 0.5f) : (1.05f - 0.05f * cycle));

            // A dark lip line across the origin, half a joint radius wide.
            DrawLineEx(
                origin - lateral * (jointRadius * 0.25f),
                origin + lateral * (jointRadius * 0.25f),
                1.4f,
                new Color(90, 10, 20, 220));

            // The upper tooth lies on the −lateral side and is built from two triangles that share
            // the outer base and the inner tip.
            var topOut = origin - lateral * (toothBase * 0.45f);
            var topTip = topOut - lateral * (toothBase * 0.25f) + facing * (toothLength * 0.45f);
            var topInner = origin + facing * toothLength - lateral * (toothBase * 0.08f);
            var topCenter = origin + facing * (toothLength * 0.35f) - lateral * (toothBase * 0.10f);

            DrawTriangle(topOut, topTip, topInner, new Color(170, 25, 40, 235));
            DrawTriangle(topOut, topInner, topCenter, new Color(220, 45, 60, 245));
            DrawTriangleLines(topOut, topTip, topInner, new Color(95, 10, 20, 255));
            DrawTriangleLines(topOut, topInner, topCenter, new Color(115, 12, 24, 255));

            // The lower tooth mirrors the upper one on the +lateral side. Its vertex orders are
            // swapped because mirroring flips the winding, and Raylib's filled triangles expect
            // counter-clockwise order.
            var botOut = origin + lateral * (toothBase * 0.45f);
            var botTip = botOut + lateral * (toothBase * 0.25f) + facing * (toothLength * 0.45f);
            var botInner = origin + facing * toothLength + lateral * (toothBase * 0.08f);
            var botCenter = origin + facing * (toothLength * 0.35f) + lateral * (toothBase * 0.10f);

            DrawTriangle(botOut, botInner, botTip, new Color(170, 25, 40, 235));
            DrawTriangle(botOut, botCenter, botInner, new Color(220, 45, 60, 245));
            DrawTriangleLines(botOut, botInner, botTip, new Color(95, 10, 20, 255));
            DrawTriangleLines(botOut, botCenter, botInner, new Color(115, 12, 24, 255));
        }
    }

    private void DrawAntennaeOptimized(List<AntennaSensor> antennae, List<VerletJoint> joints, LODLevel lod)
    {
        var ants = CollectionsMarshal.AsSpan(antennae);
        for (int ai = 0; ai < ants.Length; ai++)
        {
            ref var ant = ref ants[ai];
            // The same skip rules as the cilia apply: non-operational antennae, an out-of-range
            // JointIndex and an isolated parent joint.
            if (!ant.IsOperational) continue;
            if (ant.JointIndex >= joints.Count) continue;

            var parentJoint = joints[ant.JointIndex];
            if (parentJoint.IsIsolated) continue;

            // Draw multi-node polyline
            var prev = ToRayVec(ant.Nodes[0].Position);
            for (int n = 1; n < ant.Nodes.Length; n++)
            {
                var curr = ToRayVec(ant.Nodes[n].Position);
                // Gold if attracted, crimson if repelled, teal otherwise
                Color segColor = ant.ContactSignal > 0.1 ? Gold
                               : ant.ContactSignal < -0.1 ? Red
                               : new Color(0, 230, 190, 200);

                DrawLineEx(prev, curr, 1.1f, segColor);
                if (lod == LODLevel.Close)
                {
                    // Only Close LOD adds node beads along the antenna.
                    DrawCircleV(curr, 0.65f, new Color(0, 255, 220, 190));
                }

                prev = curr;
            }

            // Tip bead indicator
            var tip = ToRayVec(ant.Nodes[ant.Nodes.Length - 1].Position);
            // The tip turns Gold for any nonzero signal, including negative or weak values that
            // left the segments teal.
            DrawCircleV(tip, 1.0f, ant.ContactSignal != 0.0 ? Gold : Cyan);
        }
    }

    private void DrawEyesOptimized(List<EyeSensor> eyes, List<VerletJoint> joints, float heading, Color baseColor, bool isSelected, LODLevel lod, bool showVisionCones)
    {
        var eyesSpan = CollectionsMarshal.AsSpan(eyes);
        for (int e = 0; e < eyesSpan.Length; e++)
        {
            ref var eye = ref eyesSpan[e];
            if (!eye.IsOperational) continue;
            if (eye.JointIndex >= joints.Count) continue;

            var parentJoint = joints[eye.JointIndex];
            // Parent destroyed → shed eye
            if (parentJoint.IsIsolated) continue;

            var parentPos = ToRayVec(parentJoint.Position);
            var socketLocalOffset = ToRayVec(eye.LocalSocketOffset);

            // AppendageTransform places the socket and stalk tip in world space from the parent
            // position, the body heading, the local socket offset, the stalk angle and the stalk
            // length.
            var socket = AppendageTransform.ResolveSocketWorld(parentPos, heading, socketLocalOffset);
            var tip = AppendageTransform.ResolveTipWorld(parentPos, heading, socketLocalOffset,
                                                           (float)eye.StalkAngle, (float)eye.StalkLength);
            // All three angles are in radians: body heading, plus stalk angle, plus pupil offset.
            float lookAngle = heading + (float)eye.StalkAngle + (float)eye.PupilOffsetAngle;

            // Vision cone: the eye's field of view out to its range, along its look direction.
            if (showVisionCones)
            {
                // Raylib's sector takes degrees, so the look angle is converted. The cone spans
                // the FOV centred on the look direction, starts at the eyeball and is drawn in 16
                // segments at 12% alpha.
                float lookDegrees = lookAngle * (180f / MathF.PI);
                float halfFov = (float)eye.FOVDegrees * 0.5f;
                DrawCircleSector(tip, (float)eye.Range, lookDegrees - halfFov, lookDegrees + halfFov, 16, ColorAlpha(baseColor, 0.12f));
            }

            // Stalk (only when long enough to see)
            if (eye.StalkLength > 2.0)
            {
                // The stalk is drawn only when longer than 2, so short stalks show just the
                // eyeball.
                DrawLineEx(socket, tip, 1.5f, ColorLerp(baseColor, White, 0.25f));
            }

            // Eyeball white sphere
            float eyeballRadius = (float)eye.EyeballRadius;
            // The eyeball sits at the stalk tip, with the same dark outline as the joints.
            DrawCircleV(tip, eyeballRadius, White);
            DrawCircleLines((int)tip.X, (int)tip.Y, eyeballRadius, JointBorderColor);

            // Pupil offset toward the look angle
            FastMathLUT.SinCos(lookAngle, out float pupilSin, out float pupilCos);
            var pupilDir = new Vector2(pupilCos, pupilSin);
            // The pupil is offset 0.45 radii toward the look angle and has radius 0.45, so its
            // edge reaches 0.9 of the eyeball radius and stays inside it.
            var pupilCenter = tip + pupilDir * (eyeballRadius * 0.45f);
            // The pupil turns Red while the eye has a target.
            DrawCircleV(pupilCenter, eyeballRadius * 0.45f, eye.HasTarget ? Red : new Color(30, 30, 40, 255));
        }
    }
}

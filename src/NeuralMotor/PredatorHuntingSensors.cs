using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// Active scanning predator hunting perception which aggregates multi-sensory lock acquisition,
/// olfactory pheromone trace, proximity, and lateral line kinetic pressure fields.
/// Wires directly into SpeciesRecognitionModule to evaluate genetic kinship and strike permissions.
/// </summary>
public static class PredatorHuntingSensors
{
    /// <summary>
    /// Scans the local organism space for prey targets within a structural foraging range.
    /// Aggregates multi-sensory responses and wires directly into species recognition logic.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    public static void AcquireTarget(
        CreatureAgent predator,
        List<CreatureAgent> creatures,
        Physics2D.SpatialHashGrid? creatureGrid,
        SimulationConfig config,
        out PredatorHuntingTarget target)
    {
        target = default;
        // Only living carnivores hunt; target stays default with HasTarget false otherwise.
        if (!predator.IsAlive || predator.Mouth.Type != MouthType.Carnivore || creatures == null || creatures.Count == 0)
            return;

        var predatorPos = predator.GetHeadPosition();
        var predatorForward = predator.GetForwardDirection();
        var predatorRight = predatorForward.Perpendicular;
        double maxAcquisitionRange = 520.0;
        double bestConfidence = -1.0;

        // At most 256 candidates are considered per scan; without a grid only the first 256
        // creatures in the list are checked.
        Span<int> queryBuffer = stackalloc int[256];
        int querySize = 0;

        if (creatureGrid != null)
        {
            // The returned count must not exceed the buffer length.
            querySize = creatureGrid.QueryRadius(predatorPos, maxAcquisitionRange, queryBuffer);
        }
        else
        {
            querySize = Math.Min(creatures.Count, queryBuffer.Length);
            for (int i = 0; i < querySize; i++) queryBuffer[i] = i;
        }

        for (int i = 0; i < querySize; i++)
        {
            int prIdx = queryBuffer[i];
            // Grid indices may be stale relative to the list, so out-of-range indices are skipped.
            if (prIdx >= creatures.Count) continue;
            var prey = creatures[prIdx];

            if (!prey.IsAlive || ReferenceEquals(prey, predator) || prey.SpawnInvulnerabilityTimer > 0.0)
                continue;

            var relPos = prey.GetHeadPosition() - predatorPos;
            double distSq = relPos.LengthSquared;

            // Sensory range: peripheral awareness horizon
            if (distSq > maxAcquisitionRange * maxAcquisitionRange || distSq < 1.0)
                continue;

            double dist = Math.Sqrt(distSq);
            var dirToPrey = relPos / dist;

            // Compute species recognition permission maps
            SpeciesRecognitionModule.EvaluateKinshipAndPredation(predator, prey, config, out double kinship, out bool canFeed, out double starvation);

            if (!canFeed) continue; // active colony/shoal hard-exclusion

            var dot = Vector2D.Dot(dirToPrey, predatorForward);
            // Maps straight ahead to 1.0 and side-on to about 0.26; anything behind past -0.215 is
            // floored at 0.1 so rear prey stays selectable.
            double angleFactor = Math.Clamp((dot + 0.35) / 1.35, 0.1, 1.0);
            double distFactor = 1.0 - dist / maxAcquisitionRange;

            // 1. Olfactory Chemotaxis / Pheromone Trace detection
            double olfactoryFactor = 0.0;
            if (dist < 180.0)
            {
                var preyPher = SpeciesRecognitionModule.GetPheromoneProfile(prey, config);
                double preySignature = SpeciesRecognitionModule.GetPheromoneSignature(prey);
                olfactoryFactor = 0.4 + 0.4 * Math.Abs(preySignature) + 0.2 * preyPher.HungerLevel;
            }

            // 2. Lateral Line pressure field / turbulence detection (swimming creatures)
            var preyVel = prey.GetCentroidVelocity();
            double preyVelLen = preyVel.Length;
            double kineticPressure = 0.0;
            if (preyVelLen > 10.0 && dist < 320.0)
            {
                // Requires config.MaxVelocity to be positive; pressure fades linearly to zero at
                // 320.
                kineticPressure = Math.Clamp(preyVelLen / config.MaxVelocity, 0.0, 1.0) * (1.0 - dist / 320.0);
            }

            // 3. Injury / vulnerability sensor (severed limbs, low locomotion speed)
            double vulnerabilityBonus = prey.HasAmputations ? 0.35 : (preyVelLen < 5.0 ? 0.20 : 0.0);

            // Fuse into unified confidence score
            double confidence = angleFactor * 0.50 + distFactor * 0.25 + olfactoryFactor * 0.15 + kineticPressure * 0.10 + vulnerabilityBonus;

            // Suppress fallback cannibalism strike confidence unless starving
            if (kinship > 0.5)
            {
                // Kin targets keep 35% of their confidence when not starving and full confidence
                // at starvation 1.
                confidence *= (0.35 + starvation * 0.65);
            }

            // Starting best at -1 guarantees the first eligible prey is taken, since confidence is
            // never negative.
            if (confidence > bestConfidence)
            {
                bestConfidence = confidence;
                // Angle is positive toward predatorRight and zero straight ahead.
                double angle = Math.Atan2(Vector2D.Dot(relPos, predatorRight), Vector2D.Dot(relPos, predatorForward));

                target.HasTarget = true;
                target.RelativePosition = relPos;
                target.RelativeVelocity = preyVel - predator.GetCentroidVelocity();
                target.Distance = dist;
                target.AngleToTarget = angle;
                target.KinshipScore = kinship;
                target.IsCannibalism = kinship > 0.5;
                target.StrikeConfidence = Math.Clamp(confidence, 0.0, 1.0);
                target.AcquisitionVector = dirToPrey;
                target.TargetRadius = prey.ComputeBodyRadius();
            }
        }
    }
}

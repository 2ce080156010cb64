/*
 * Implements cone-shaped vision from the tip of a stalk. Each Update picks one target strictly
 * within Range and within half the field of view, looking at creatures first and then food, and
 * publishes normalized closeness, a signed angle across the cone, and a type code. The codes are
 * −1 for a carnivore seen by a non-carnivore, −0.5 for a herbivore seen by a carnivore, 0.5 for a
 * mating-receptive member of the same species, 0 for any other creature, and 1 for food. Spatial
 * grids are used when supplied; otherwise the lists are scanned in full.
 */
using System;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Physics2D;

namespace Evolution.Organism;

public sealed class EyeSensor
{
    public int JointIndex;
    public Vector2D LocalSocketOffset;
    public double StalkAngle;
    public double StalkLength;
    public double PupilOffsetAngle;
    public double EyeballRadius;
    public double FOVDegrees;
    public double Range;
    public bool IsOperational;
    public Vector2D ResolvedOrigin;
    public double ResolvedLookAngle;
    public double DetectedDistanceNorm;
    public double DetectedPolarAngle;
    public double DetectedType;
    public bool HasTarget;
    public Vector2D LastTargetPos;

    public EyeSensor(
        int jointIndex,
        Vector2D localSocketOffset = default,
        double stalkAngle = 0.0,
        double stalkLength = 14.0,
        double fovDegrees = 90.0,
        double range = 180.0,
        double pupilOffsetAngle = 0.0,
        double eyeballRadius = 4.5)
    {
        JointIndex = jointIndex;
        LocalSocketOffset = localSocketOffset;
        StalkAngle = stalkAngle;
        StalkLength = Math.Max(0.0, stalkLength);
        // The field of view is clamped to 15–180 degrees and the range to 30–450.
        FOVDegrees = Math.Clamp(fovDegrees, 15.0, 180.0);
        Range = Math.Clamp(range, 30.0, 450.0);
        PupilOffsetAngle = pupilOffsetAngle;
        EyeballRadius = Math.Max(2.0, eyeballRadius);
        IsOperational = true;
        Reset();
    }

    /// <summary>
    /// Reset zeroes the outputs but leaves ResolvedOrigin and ResolvedLookAngle at their last
    /// values.
    /// </summary>
    public void Reset()
    {
        DetectedDistanceNorm = 0.0;
        DetectedPolarAngle = 0.0;
        DetectedType = 0.0;
        HasTarget = false;
        LastTargetPos = Vector2D.Zero;
    }

    public Vector2D ResolveEyeOrigin(Vector2D jointPos, double creatureHeading)
    {
        return AppendageTransform.ResolveTipWorld(jointPos, creatureHeading, LocalSocketOffset, StalkAngle, StalkLength);
    }

    public double ResolveLookAngle(double creatureHeading)
    {
        return creatureHeading + StalkAngle + PupilOffsetAngle;
    }

    public void Update(Vector2D jointPos, double creatureHeading, System.Collections.Generic.List<Evolution.Ecosystem.FoodPellet> foodList, System.Collections.Generic.List<CreatureAgent> creatures, CreatureAgent self, Evolution.Config.SimulationConfig config, Physics2D.SpatialHashGrid? foodGrid = null, Physics2D.SpatialHashGrid? creatureGrid = null)
    {
        if (!IsOperational)
        {
            Reset();
            return;
        }

        ResolvedOrigin = ResolveEyeOrigin(jointPos, creatureHeading);
        ResolvedLookAngle = ResolveLookAngle(creatureHeading);
        
        Physics2D.FastMathLUT.SinCos(ResolvedLookAngle, out double viewSine, out double viewCos);
        var lookDir = new Vector2D(viewCos, viewSine);
        // Half the field of view in radians; 90° gives about 0.785.
        double halfFov = FOVDegrees * 0.5 * (Math.PI / 180.0);
        
        // The search radius starts at Range² and shrinks to each accepted target, so a later
        // candidate must be strictly closer to replace it.
        double bestDistSq = Range * Range;
        double bestPolarAngle = 0.0;
        double bestType = 0.0;
        bool detected = false;
        Vector2D bestTargetPos = Vector2D.Zero;

        // Up to 128 grid hits fit in this buffer, which the food query reuses.
        Span<int> gridResults = stackalloc int[128];

        if (creatureGrid != null)
        {
            int count = creatureGrid.QueryRadius(ResolvedOrigin, Range, gridResults);
            for (int k = 0; k < count; k++)
            {
                int cIdx = gridResults[k];
                if (cIdx >= creatures.Count) continue;
                var c = creatures[cIdx];
                if (!c.IsAlive || c == self) continue;

                var cHead = c.GetHeadPosition();
                var vectorDiff = cHead - ResolvedOrigin;
                double distSq = vectorDiff.LengthSquared;
                // Candidates no closer than the current best are dropped before the square root.
                if (distSq >= bestDistSq) continue;

                double dist = Math.Sqrt(distSq);
                // A target sitting exactly at the origin has no direction and is skipped.
                if (dist < 0.0001) continue;

                var dirToTarget = vectorDiff / dist;
                // The angle off the look direction comes from the arccosine of the dot product,
                // clamped so rounding cannot push it outside [−1, 1].
                double alpha = Math.Acos(Math.Clamp(Vector2D.Dot(lookDir, dirToTarget), -1.0, 1.0));

                if (alpha <= halfFov)
                {
                    // The cross-product sign tells which side of the look direction the target is
                    // on. Dividing by the half angle maps the cone edge to ±1; with a half angle
                    // of 0.785, an angle of 0.39 gives 0.5.
                    double sign = Vector2D.Cross(lookDir, dirToTarget) >= 0.0 ? 1.0 : -1.0;
                    double ang = (alpha / halfFov) * sign;
                    
                    // Predator takes precedence over prey, and prey over mate; any other creature
                    // keeps code 0.
                    double targetType = 0.0;
                    if (c.Mouth.Type == Organism.MouthType.Carnivore && self.Mouth.Type != Organism.MouthType.Carnivore) targetType = -1.0;
                    else if (self.Mouth.Type == Organism.MouthType.Carnivore && c.Mouth.Type == Organism.MouthType.Herbivore) targetType = -0.5;
                    else if (c.SpeciesId == self.SpeciesId && c.Metabolism.IsReceptiveToMating(config)) targetType = 0.5;

                    if (targetType == -1.0 || distSq < bestDistSq)
                    {
                        bestDistSq = distSq;
                        bestPolarAngle = ang;
                        bestType = targetType;
                        detected = true;
                        bestTargetPos = cHead;
                    }
                }
            }
        }
        else if (creatures != null)
        {
            // This path runs with no creature grid and applies the same test to every creature.
            for (int i = 0; i < creatures.Count; i++)
            {
                var c = creatures[i];
                if (!c.IsAlive || c == self) continue;
                
                var cHead = c.GetHeadPosition();
                var vectorDiff = cHead - ResolvedOrigin;
                double distSq = vectorDiff.LengthSquared;
                
                if (distSq < bestDistSq)
                {
                    double dist = Math.Sqrt(distSq);
                    if (dist < 0.0001) continue;
                    
                    var dirToTarget = vectorDiff / dist;
                    double alpha = Math.Acos(Math.Clamp(Vector2D.Dot(lookDir, dirToTarget), -1.0, 1.0));
                    
                    if (alpha <= halfFov)
                    {
                        double sign = Vector2D.Cross(lookDir, dirToTarget) >= 0.0 ? 1.0 : -1.0;
                        double ang = (alpha / halfFov) * sign;
                        
                        double targetType = 0.0;
                        if (c.Mouth.Type == Organism.MouthType.Carnivore && self.Mouth.Type != Organism.MouthType.Carnivore) targetType = -1.0;
                        else if (self.Mouth.Type == Organism.MouthType.Carnivore && c.Mouth.Type == Organism.MouthType.Herbivore) targetType = -0.5;
                        else if (c.SpeciesId == self.SpeciesId && c.Metabolism.IsReceptiveToMating(config)) targetType = 0.5;
                        
                        if (targetType == -1.0 || distSq < bestDistSq)
                        {
                            bestDistSq = distSq;
                            bestPolarAngle = ang;
                            bestType = targetType;
                            detected = true;
                            bestTargetPos = cHead;
                        }
                    }
                }
            }
        }

        // Food is considered only if the chosen creature is not a predator (code −1). Any food
        // strictly closer than that creature replaces it with type 1.
        if (foodGrid != null && bestType > -0.8)
        {
            int fCount = foodGrid.QueryRadius(ResolvedOrigin, Range, gridResults);
            for (int k = 0; k < fCount; k++)
            {
                int fIdx = gridResults[k];
                // Skipped are indices past the end of the list and pellets already eaten.
                if (fIdx >= foodList.Count || foodList[fIdx].IsConsumed) continue;
                
                var vectorDiff = foodList[fIdx].Position - ResolvedOrigin;
                double distSq = vectorDiff.LengthSquared;
                if (distSq >= bestDistSq) continue; // Post-filter for closest
                
                double dist = Math.Sqrt(distSq);
                if (dist < 0.0001) continue;
                
                var dirToTarget = vectorDiff / dist;
                double alpha = Math.Acos(Math.Clamp(Vector2D.Dot(lookDir, dirToTarget), -1.0, 1.0));
                
                if (alpha <= halfFov)
                {
                    double sign = Vector2D.Cross(lookDir, dirToTarget) >= 0.0 ? 1.0 : -1.0;
                    bestDistSq = distSq;
                    bestPolarAngle = (alpha / halfFov) * sign;
                    bestType = 1.0;
                    detected = true;
                    bestTargetPos = foodList[fIdx].Position;
                }
            }
        }
        else if (foodList != null && bestType > -0.8)
        {
            // This path runs with no food grid and applies the same cone test to every pellet.
            for (int i = 0; i < foodList.Count; i++)
            {
                var f = foodList[i];
                if (f.IsConsumed) continue;
                
                var vectorDiff = f.Position - ResolvedOrigin;
                double distSq = vectorDiff.LengthSquared;
                
                if (distSq < bestDistSq)
                {
                    double dist = Math.Sqrt(distSq);
                    if (dist < 0.0001) continue;
                    
                    var dirToTarget = vectorDiff / dist;
                    double alpha = Math.Acos(Math.Clamp(Vector2D.Dot(lookDir, dirToTarget), -1.0, 1.0));
                    
                    if (alpha <= halfFov)
                    {
                        double sign = Vector2D.Cross(lookDir, dirToTarget) >= 0.0 ? 1.0 : -1.0;
                        bestDistSq = distSq;
                        bestPolarAngle = (alpha / halfFov) * sign;
                        bestType = 1.0;
                        detected = true;
                        bestTargetPos = f.Position;
                    }
                }
            }
        }

        if (detected)
        {
            HasTarget = true;
            double finalDist = Math.Sqrt(bestDistSq);
            // Closeness is 1 − dist/Range, so nearer reads higher; at range 180, a target 45 away
            // gives 0.75.
            DetectedDistanceNorm = Math.Clamp(1.0 - (finalDist / Range), 0.0, 1.0);
            DetectedPolarAngle = Math.Clamp(bestPolarAngle, -1.0, 1.0);
            DetectedType = bestType;
            LastTargetPos = bestTargetPos;
        }
        else
        {
            // When nothing qualifies, all outputs return to zero and HasTarget becomes false.
            Reset();
        }
    }
}

using System;
using Evolution.Organism;
using Evolution.Template;

namespace Evolution.Physics2D;

/// <summary>
/// Finds and repairs what would make a soft body blow up: before spawning, a template's degenerate
/// joints, bones and mouths; after each physics step, non-finite or runaway joints.
/// </summary>
public static class SoftBodySanitizer
{
    /// <summary>
    /// Template joints closer than this are pushed apart, as a bone or muscle between them would
    /// have no direction.
    /// </summary>
    public const double MinJointSpacing = 2.0;

    /// <summary>
    /// A live bone stretched past this multiple of its rest length means its joints ran away.
    /// </summary>
    public const double RunawayStretchRatio = 3.0;

    public static void ValidateAndRelaxPreSpawnMesh(CreatureTemplate template)
    {
        var joints = template.Joints;
        int count = joints.Count;

        for (int i = 0; i < count; i++)
        {
            var p = joints[i].RelativePosition;
            if (!double.IsFinite(p.X) || !double.IsFinite(p.Y))
            {
                joints[i].RelativePosition = Vector2D.Zero;
            }
        }

        // Coincident joints are separated symmetrically, each moving half the missing distance.
        for (int i = 0; i < count; i++)
        {
            for (int k = i + 1; k < count; k++)
            {
                Vector2D delta = joints[k].RelativePosition - joints[i].RelativePosition;
                Vector2D dir = VerletSolver.SafeNormalize(delta, out double dist, k);
                if (dist < MinJointSpacing)
                {
                    Vector2D push = dir * ((MinJointSpacing - dist) * 0.5);
                    joints[i].RelativePosition -= push;
                    joints[k].RelativePosition += push;
                }
            }
        }

        // A bone from a joint to itself or to a missing joint cannot hold anything.
        template.Bones.RemoveAll(b => b.JointAIndex == b.JointBIndex || b.JointAIndex < 0 || b.JointBIndex < 0 || b.JointAIndex >= count || b.JointBIndex >= count);
        template.Muscles.RemoveAll(m => m.JointAIndex == m.JointBIndex || m.JointAIndex < 0 || m.JointBIndex < 0 || m.JointAIndex >= count || m.JointBIndex >= count);

        // A mouth must sit on a joint held by a bone (CreatureTemplate.IsValid); a loose mouth moves
        // to the first joint that is.
        int anchor = -1;
        for (int i = 0; i < count && anchor < 0; i++)
        {
            if (HasBone(template, i)) anchor = i;
        }
        if (anchor < 0) return;

        for (int i = 0; i < count; i++)
        {
            if (joints[i].HasMouth && !HasBone(template, i))
            {
                joints[i].HasMouth = false;
                if (!joints[anchor].HasMouth)
                {
                    joints[anchor].HasMouth = true;
                    joints[anchor].MouthType = joints[i].MouthType;
                }
            }
        }
    }

    /// <summary>
    /// Puts joints whose state is not finite, or whose bones stretched past RunawayStretchRatio,
    /// back at their last valid position at rest; every other joint's position becomes its last
    /// valid one.
    /// </summary>
    public static void SanitizeCreature(CreatureAgent creature)
    {
        var joints = creature.Joints;

        foreach (var bone in creature.Bones)
        {
            if (bone.IsSevered || bone.JointA.IsIsolated || bone.JointB.IsIsolated) continue;
            double dist = Vector2D.Distance(bone.JointA.Position, bone.JointB.Position);
            if (dist > bone.RestLength * RunawayStretchRatio)
            {
                Restore(bone.JointA);
                Restore(bone.JointB);
            }
        }

        for (int i = 0; i < joints.Count; i++)
        {
            var j = joints[i];
            if (IsFinite(j.Position) && IsFinite(j.PrevPosition) && IsFinite(j.Velocity))
            {
                j.LastValidPosition = j.Position;
            }
            else
            {
                Restore(j);
            }
        }
    }

    private static void Restore(VerletJoint joint)
    {
        joint.Position = joint.LastValidPosition;
        joint.PrevPosition = joint.LastValidPosition;
        joint.Velocity = Vector2D.Zero;
        joint.ClearForces();
    }

    private static bool IsFinite(Vector2D v) => double.IsFinite(v.X) && double.IsFinite(v.Y);

    private static bool HasBone(CreatureTemplate template, int jointIndex) =>
        template.Bones.Exists(b => b.JointAIndex == jointIndex || b.JointBIndex == jointIndex);
}

/*
 * Describes a mouth with fixed values set at construction: its type, the joint that carries it,
 * feed radius, bite damage and siphon rate, with defaults of 25, 14 and 0.85.
 */
using Evolution.Physics2D;

namespace Evolution.Organism;

public sealed class MouthComponent
{
    public readonly MouthType Type;
    public readonly VerletJoint AttachedJoint;
    public readonly double FeedRadius;
    public readonly double BiteDamage;
    public readonly double SiphonRate;

    public MouthComponent(
        MouthType type,
        VerletJoint joint,
        double feedRadius = 25.0,
        double biteDamage = 14.0,
        double siphonRate = 0.85)
    {
        Type = type;
        AttachedJoint = joint;
        FeedRadius = feedRadius;
        BiteDamage = biteDamage;
        SiphonRate = siphonRate;
    }
}

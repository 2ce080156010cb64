/*
 * Describes one template joint: a position relative to the creature, a mass defaulting to 1, and
 * whether it carries a mouth and of which type, defaulting to herbivore. Clone builds a new
 * instance from the same four values.
 */
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// A calibration-class template joint describing structural physics and coordinates.
/// </summary>
public sealed class TemplateJoint
{
    public Vector2D RelativePosition;
    public double Mass;
    public bool HasMouth;
    public MouthType MouthType;

    public TemplateJoint(Vector2D relPos, double mass = 1, bool hasMouth = false, MouthType mouthType = MouthType.Herbivore)
    {
        RelativePosition = relPos;
        Mass = mass;
        HasMouth = hasMouth;
        MouthType = mouthType;
    }

    public TemplateJoint Clone()
    {
        return new TemplateJoint(RelativePosition, Mass, HasMouth, MouthType);
    }
}

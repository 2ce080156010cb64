/*
 * Holds the settings of one sensory organ on a template: its type, the joint it attaches to, a
 * socket offset and base angle, and its stalk, vision, eyeball and oscillation values. Every value
 * passes through the constructor, which bounds three of them, and Clone rebuilds the sensor
 * through that same constructor.
 */
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// A detachable sensory organ attached to an organism.
/// </summary>
public sealed class TemplateSensor
{
    public SensorOrganType Type;
    public int AttachedJointIndex;
    public Vector2D LocalSocketOffset;
    public double BaseAngle;
    public double StalkLength;
    public double FOV;
    public double Range;
    public double PupilOffsetAngle;
    public double EyeballRadius;
    public int SegmentCount;
    public double Amplitude;
    public double Frequency;
    public double PhaseOffset;
    public double FlexuralStiffness;
    public double Sensitivity;

    public TemplateSensor(SensorOrganType type, int attachedJointIndex, double baseAngle = 0.0, double stalkLength = 16.0, double fov = 90.0, double range = 180.0, int segmentCount = 3, double amplitude = 0.35, double frequency = 3.5, double phaseOffset = 0.0, double stiffness = 160.0, double sensitivity = 1.0, Vector2D localSocketOffset = default, double pupilOffsetAngle = 0.0, double eyeballRadius = 4.5)
    {
        Type = type;
        AttachedJointIndex = attachedJointIndex;
        BaseAngle = baseAngle;
        StalkLength = Math.Max(0.0, stalkLength);
        FOV = fov;
        Range = range;
        // The constructor bounds only three values: a negative stalk length becomes 0, segment
        // counts are clamped to 2 through 5 (7 becomes 5, 1 becomes 2), and eyeball radius is at
        // least 2. The public fields can still be set directly past these limits.
        SegmentCount = Math.Clamp(segmentCount, 2, 5);
        Amplitude = amplitude;
        Frequency = frequency;
        PhaseOffset = phaseOffset;
        FlexuralStiffness = stiffness;
        Sensitivity = sensitivity;
        LocalSocketOffset = localSocketOffset;
        PupilOffsetAngle = pupilOffsetAngle;
        EyeballRadius = Math.Max(2.0, eyeballRadius);
    }

    public TemplateSensor Clone()
    {
        // Arguments are positional and follow the constructor's order, not the field order, so a
        // new parameter must be added here in the matching slot.
        return new TemplateSensor(Type, AttachedJointIndex, BaseAngle, StalkLength, FOV, Range, SegmentCount, Amplitude, Frequency, PhaseOffset, FlexuralStiffness, Sensitivity, LocalSocketOffset, PupilOffsetAngle, EyeballRadius);
    }
}

using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// A structural bone element connecting two joints in an organism template.
/// </summary>
public sealed class TemplateBone
{
    /// <summary>
    /// Indices into the template's Joints list; they stay valid only while joint order is kept.
    /// </summary>
    public int JointAIndex;
    public int JointBIndex;
    public double Width;

    /// <summary>
    /// Clone passes the fields back through this constructor, so width is copied unchanged.
    /// </summary>
    public TemplateBone(int a, int b, double width = 0.35)
    {
        JointAIndex = a;
        JointBIndex = b;
        Width = width;
    }

    public TemplateBone Clone()
    {
        return new TemplateBone(JointAIndex, JointBIndex, Width);
    }
}

/*
 * Describes a template muscle by the two joint indexes it spans and by its stiffness, damping and
 * amplitude, which default to 600, 8 and 0.75. Clone passes all five values back through the
 * constructor, which applies no checks.
 */
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// A muscle element contracting between two joints in an organism template.
/// </summary>
public sealed class TemplateMuscle
{
    public int JointAIndex;
    public int JointBIndex;
    public double Stiffness;
    public double Damping;
    public double Amplitude;

    public TemplateMuscle(int a, int b, double stiffness = 600, double damping = 8, double amplitude = 0.75)
    {
        JointAIndex = a;
        JointBIndex = b;
        Stiffness = stiffness;
        Damping = damping;
        Amplitude = amplitude;
    }

    public TemplateMuscle Clone()
    {
        return new TemplateMuscle(JointAIndex, JointBIndex, Stiffness, Damping, Amplitude);
    }
}

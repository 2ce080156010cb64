using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

public struct PredatorHuntingTarget
{
    /// <summary>
    /// When HasTarget is false the other fields stay at their defaults and should not be read.
    /// </summary>
    public bool HasTarget;
    public Vector2D RelativePosition;
    public Vector2D RelativeVelocity;
    public double Distance;
    public double AngleToTarget;
    public double KinshipScore;
    /// <summary>
    /// Kinship and cannibalism describe the same target, so set them together.
    /// </summary>
    public bool IsCannibalism;
    public double StrikeConfidence;
    public Vector2D AcquisitionVector;

    /// <summary>
    /// Radius of the targeted prey agent. Populated by
    /// AgentBrainRegistry.Update so the Hunting integrator can clamp the
    /// synthesized approach destination to the prey's body surface.
    /// </summary>
    public double TargetRadius;
}

namespace Evolution.NeuralMotor;

/// <summary>
/// Unlike BrainMotorCommand, positive Steering here means right.
/// </summary>
public struct ForagingCommand
{
    /// <summary>
    /// Range -1..1 is by convention only; nothing here clamps it.
    /// </summary>
    public double Steering;      // -1.0 (left) to 1.0 (right)
    public double TonicDrive;    // 0.0 to 1.0 (forward energy)
    public double TargetDistance; // Distance to food
    public bool HasTarget;
    public bool IsUntangling;
}

using Evolution.Organism;

namespace Evolution.NeuralMotor;

/// <summary>
/// Output packet from QuadLocomotionDecoder → Agent motor controller.
/// Carries both low-level motor drives and the suggested high-level behavior state.
/// </summary>
public struct BrainMotorCommand
{
    /// <summary>Base propulsive drive from forward neurons (0..1).</summary>
    public double TonicDrive;

    /// <summary>Left/right steering bias (-1..+1). Positive = bias toward left muscles.</summary>
    public double Steering;

    /// <summary>Propulsion amplitude modulation (0..2, where 1.0 = neutral).</summary>
    public double Amplitude;

    /// <summary>If true, brain wants to override reflex (e.g., strong voluntary turn).</summary>
    public bool IsReflexOverride;

    /// <summary>Suggested behavior state the brain wants (may be overridden by debounce).</summary>
    public AgentBehaviorState SuggestedState;
}

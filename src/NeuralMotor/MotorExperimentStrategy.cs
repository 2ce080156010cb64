namespace Evolution.NeuralMotor;

/// <summary>
/// Categorical control strategies selectable by the CMA-ES optimizer.
/// A single dispatch index selecting one of the probing gaits.
///
/// Mapping to BabblingMode (for telemetry):
///   MetachronalWave  → BabblingMode.MetachronalPhaseShift
///   SynchronousWhip  → BabblingMode.CaudalWhipStroke
///   AlternatingFlap  → BabblingMode.AlternatingLateralThrust
///   BurstAndGlide    → BabblingMode.BurstEscapePulse
/// </summary>
public enum MotorExperimentStrategy
{
    /// <summary>
    /// Explicit values act as dispatch indices for the optimizer; changing them breaks that mapping
    /// and the BabblingMode link.
    /// </summary>
    MetachronalWave   = 0,
    SynchronousWhip   = 1,
    AlternatingFlap   = 2,
    BurstAndGlide     = 3
}

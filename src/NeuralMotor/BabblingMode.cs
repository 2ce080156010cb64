namespace Evolution.NeuralMotor;

/// <summary>
/// Proto babbling modes for Phase 1 music-dataset scaffolding.
/// Each mode generates a distinct locomotion rhythm pattern
/// that the MotorExperimentTelemetry observer will record and cluster.
/// </summary>
public enum BabblingMode : byte
{
    /// <summary>
    /// None is zero; values 1..4 mirror MotorExperimentStrategy 0..3 shifted by one.
    /// </summary>
    None                  = 0,
    MetachronalPhaseShift = 1,
    CaudalWhipStroke      = 2,
    AlternatingLateralThrust = 3,
    BurstEscapePulse      = 4
}

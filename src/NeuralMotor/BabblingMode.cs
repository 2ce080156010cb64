namespace Evolution.NeuralMotor;

/// <summary>
/// Motor babbling modes used by AntiLoopingController to break looping gaits.
/// Each mode generates a distinct locomotion rhythm pattern.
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

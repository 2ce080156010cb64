/*
 * Three ordered training stages; StageA_MotorBabbling is value zero and the default.
 */
namespace Evolution.Ecosystem;

public enum CurriculumStage
{
    StageA_MotorBabbling,
    StageB_DirectionalLocomotion,
    StageC_FullEcologicalComplexity
}

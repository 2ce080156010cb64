/*
 * Moves a creature population through three curriculum stages, one call to UpdateStage per
 * generation. Stage A ends on an absolute generation count or a novelty level, stage B ends once
 * fitness variance falls low enough, and stage C is final until Reset. The stage, the per-stage
 * counter and the transition generation persist between calls.
 */
using Evolution.Config;

namespace Evolution.Ecosystem;

/// <summary>
/// Curriculum stage manager. Advances stages based on generation count,
/// novelty plateaus, and fitness variance until creatures reach the final stage.
/// </summary>
public sealed class MovementCurriculumManager
{
    public CurriculumStage CurrentStage { get; private set; } = CurriculumStage.StageA_MotorBabbling;

    /// <summary>Generations already spent in the current stage. Reset on each transition.</summary>
    public int StageGenerationCount { get; private set; }

    public double LastStageTransitionGeneration { get; private set; }

    public void UpdateStage(int currentGeneration, double medianNovelty, double fitnessVariance, SimulationConfig config)
    {
        // The counter is raised before the checks, so the first call after a transition sees 1,
        // not 0.
        StageGenerationCount++;

        switch (CurrentStage)
        {
            case CurriculumStage.StageA_MotorBabbling:
                // Uses the absolute generation, not StageGenerationCount, so a run already past
                // the limit leaves stage A on its first call.
                if (currentGeneration >= config.CurriculumStageA_Generations
                    || medianNovelty >= config.CurriculumStageB_PlateauThreshold)
                {
                    CurrentStage = CurriculumStage.StageB_DirectionalLocomotion;
                    StageGenerationCount = 0;
                    LastStageTransitionGeneration = currentGeneration;
                }
                break;
            case CurriculumStage.StageB_DirectionalLocomotion:
                // After entering B the count restarts at 0, so at least five calls in B must pass
                // before low variance can trigger stage C.
                if (StageGenerationCount >= 5
                    && fitnessVariance <= config.CurriculumStageC_VarianceThreshold)
                {
                    CurrentStage = CurriculumStage.StageC_FullEcologicalComplexity;
                    StageGenerationCount = 0;
                    LastStageTransitionGeneration = currentGeneration;
                }
                break;
            // Terminal stage; only Reset returns to stage A.
            case CurriculumStage.StageC_FullEcologicalComplexity:
                break;
        }
    }

    public void Reset()
    {
        CurrentStage = CurriculumStage.StageA_MotorBabbling;
        StageGenerationCount = 0;
        LastStageTransitionGeneration = 0;
    }
}

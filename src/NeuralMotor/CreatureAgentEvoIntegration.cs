using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Evolutionary Scale Integration bridge connecting the Transgenerational Epigenetics
    /// and Adaptive Gait Protection evolutionary engines directly into the step-loop
    /// and genome reproduction steps of CreatureAgent.
    /// </summary>
    public static class CreatureAgentEvoIntegration
    {
        // Global static instance of Adaptive Gait Protection tracking gait success across generational lines
        public static readonly AdaptiveGaitProtection GaitProtection = new AdaptiveGaitProtection();

        /// <summary>
        /// Executes transgenerational somatic consolidation on child genome prior to reproduction
        /// and records parent A's fitness, now that it has lived, against its own parent's for
        /// gait protection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ApplyEpigeneticAndGaitProtection(
            NeatGenome childGenome,
            CreatureAgent parentA,
            CreatureAgent parentB,
            string lineageKey,
            SimulationConfig config)
        {
            // With no child genome nothing is consolidated or recorded.
            if (childGenome == null) return;

            // 1. Transgenerational Somatic Consolidation
            if (parentA != null)
            {
                // parentB may be null here; only parentA is checked.
                EpigeneticConsolidation.Consolidate(childGenome, parentA, parentB, config, EpigeneticConsolidation.DefaultEpigeneticInheritanceRate);
            }

            // 2. Adaptive Gait Protection Monitoring
            if (parentA != null)
            {
                // The child has not lived yet, so parent A, which has, is recorded against its own
                // parent, and the child keeps parent A's fitness for its own turn.
                GaitProtection.RecordLineagePerformance(lineageKey, parentA.Genome.ParentFitness, parentA.Genome.Fitness);
                childGenome.ParentFitness = parentA.Genome.Fitness;
            }
        }

        /// <summary>
        /// Retrieves the dynamic proxy mutation variance damping limit for a lineage.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetLineageMutationScale(string lineageKey)
        {
            return GaitProtection.GetLineageMutationScale(lineageKey);
        }
    }
}

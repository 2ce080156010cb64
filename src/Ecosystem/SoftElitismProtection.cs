/*
 * Builds the next generation's offspring for one lineage and appends them to a list shared across
 * lineages. The short overload forwards to the full one with a throwaway diffusion counter and no
 * live bonds. The full method first picks an anchor genome: the best survivor, a rollback
 * checkpoint, or a fresh minimal genome. It appends elite clones of that anchor, then fills the
 * remaining slots from live mating bonds, tournament pairs that pass courtship and crossover,
 * single-parent clones, or fresh minimal genomes. Progress is measured against the list's length
 * on entry, and courtship and diffusion tallies are accumulated through ref counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Template;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Soft Elitism Population Protection, Adaptive Mutation Engine, & Lineage Regression Rollback.
    /// </summary>
    public static class SoftElitismProtection
    {
        /// <summary>
        /// The diffusion-selection count gathered by the full overload is discarded here.
        /// </summary>
        public static void ReproduceLineageWithSoftElitism(
            List<CreatureAgent> survivors,
            string lineageKey,
            int speciesId,
            CreatureTemplate template,
            int targetCount,
            int currentGeneration,
            double populationMeanFitness,
            SimulationConfig config,
            Random rng,
            InnovationTracker tracker,
            LineageRollbackManager rollbackManager,
            List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent?, CreatureAgent?)> destinationList,
            ref int totalCourtshipAttempts,
            ref int courtshipSuccessCount,
            double stagnationRatio = 0.0,
            int eliteSeedingRemaining = 0,
            int championLineageId = -1,
            GenePersistenceTracker? persistenceTracker = null)
        {
            int diffusionSelections = 0;
            ReproduceLineageWithSoftElitism(
                survivors, lineageKey, speciesId, template, targetCount, currentGeneration, populationMeanFitness,
                config, rng, tracker, rollbackManager, destinationList, ref totalCourtshipAttempts,
                ref courtshipSuccessCount, ref diffusionSelections, stagnationRatio, eliteSeedingRemaining,
                championLineageId, persistenceTracker, null, 0);
        }

        public static void ReproduceLineageWithSoftElitism(
            List<CreatureAgent> survivors,
            string lineageKey,
            int speciesId,
            CreatureTemplate template,
            int targetCount,
            int currentGeneration,
            double populationMeanFitness,
            SimulationConfig config,
            Random rng,
            InnovationTracker tracker,
            LineageRollbackManager rollbackManager,
            List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent?, CreatureAgent?)> destinationList,
            ref int totalCourtshipAttempts,
            ref int courtshipSuccessCount,
            ref int diffusionSelectionsCount,
            double stagnationRatio = 0.0,
            int eliteSeedingRemaining = 0,
            int championLineageId = -1,
            GenePersistenceTracker? persistenceTracker = null,
            LiveMatingBond[]? liveBonds = null,
            int liveBondsCount = 0)
        {
            // A zero or negative target adds nothing and leaves the rollback manager untouched.
            if (targetCount <= 0) return;

            // 1. Determine anchor checkpoint (best genome from this lineage)
            NeatGenome? anchor = null;
            double anchorFitness = 0.0;
            CreatureAgent? champion = null;

            if (survivors.Count > 0)
            {
                // OrderByDescending is stable, so among survivors with equal fitness the one
                // listed first becomes champion.
                var ordered = survivors.OrderByDescending(c => c.Genome.Fitness).ToList();
                champion = ordered[0];
                double currentBest = champion.Genome.Fitness;
                anchorFitness = currentBest;
                anchor = champion.Genome;

                // Check for catastrophic regression / catchup rollback
                if (rollbackManager.CheckAndHandleCatastrophicRegression(lineageKey, currentBest, out var rolledBack))
                {
                    anchor = rolledBack;
                    anchorFitness = rolledBack.Fitness;
                }
                else
                {
                    // Update successful generation checkpoint snapshot
                    rollbackManager.RecordGenerationEvaluation(lineageKey, anchor, anchorFitness, currentGeneration);
                }
            }
            else
            {
                // If lineage died out completely, pull from checkpoint or minimal seed
                var checkpoint = rollbackManager.GetCheckpoint(lineageKey);
                // With no survivors the champion stays null, so elite copies get parent id -1 and
                // skip gait protection.
                if (checkpoint != null)
                {
                    anchor = checkpoint.CheckpointGenome.Clone();
                    anchorFitness = checkpoint.CheckpointFitness;
                }
                else
                {
                    // The limb detector is cached on the template so later calls reuse it instead
                    // of rebuilding it.
                    var detector = template.CachedLimbDetector as LimbGroupDetector
                        ?? new LimbGroupDetector(template, config.AxialLimbSubgroups);
                    template.CachedLimbDetector = detector;

                    // Muscle inputs are capped at 32 with two per muscle: a 40-muscle template
                    // gives EnvironmentalSensorCount + 64 inputs, and a 10-muscle one gives
                    // EnvironmentalSensorCount + 20.
                    int inputSize = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, template.Muscles.Count) * 2;
                    int outputSize = detector.ExpectedNeatOutputs;

                    var cpg = CPGGenome.CreateDefault(template.Muscles.Count, 1.5, config.CPG_PhaseGradient);
                    anchor = NeatGenome.CreateMinimal(inputSize, outputSize, rng, tracker, config, cpg);
                    // A fresh seed has no measured fitness, so a fixed 100 is used as the anchor
                    // fitness.
                    anchorFitness = 100.0;
                }
            }

            // 2. Enforce soft elitism (keep top surviving weights unaltered)
            // Raise the elitism floor while elite seeding is active
            double effectiveElitismRatio = eliteSeedingRemaining > 0 ? Math.Max(config.ElitismRatio, 0.35) : config.ElitismRatio;
            // Example: target 10 at ratio 0.1 rounds to 1 and is raised to 2 because the target is
            // at least 4. At the 0.35 seeding floor, 3.5 rounds to even, giving 4.
            int eliteCount = Math.Max(1, (int)Math.Round(targetCount * effectiveElitismRatio));
            if (targetCount >= 4) eliteCount = Math.Max(2, eliteCount);
            int startCount = destinationList.Count;

            double lineageMutationScale = CreatureAgentEvoIntegration.GetLineageMutationScale(lineageKey);
            // The second bound stops elites at the target, so a target of 1 yields exactly one
            // elite and no bred children.
            for (int q = 0; q < eliteCount && destinationList.Count - startCount < targetCount; q++)
            {
                NeatGenome eliteGenome = anchor!.Clone();
                eliteGenome.ParentAId = champion != null ? champion.Id : -1;
                eliteGenome.ParentBId = -1;
                // The lineage id falls back from the anchor's id to the champion's id, then to
                // generation*1000+q; generation 7 with q 0 gives 7000.
                eliteGenome.LineageId = anchor.LineageId != -1 ? anchor.LineageId : (champion != null ? champion.Id : currentGeneration * 1000 + q);
                eliteGenome.Generation = currentGeneration + 1;
                
                if (champion != null)
                {
                    CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(eliteGenome, champion, null, lineageKey, config);
                }

                // Low mutation on elite copies
                if (q >= 2)
                {
                    // Copies 0 and 1 stay unmutated; later copies mutate with 1.5 times the anchor
                    // fitness passed as their fitness.
                    AdaptiveMutationEngine.MutateAdaptive(
                        eliteGenome, anchorFitness * 1.5, populationMeanFitness, rng, config, tracker, stagnationRatio, lineageMutationScale);
                }

                // Elite tuples name the champion as parent A, or null if none, and no parent B.
                destinationList.Add((eliteGenome, lineageKey, speciesId, template, champion, null));
            }

            // 3. Tournament breed / standard mutation for remaining neighbors
            var pool = survivors.Count > 0 ? survivors : new List<CreatureAgent>();
            // Kept outside the fill loop, so each bond is examined at most once across all
            // children of this call.
            int bondScanPos = 0;

            // Only entries added by this call count toward the target, because the list may
            // already hold other lineages' offspring.
            while (destinationList.Count - startCount < targetCount)
            {
                NeatGenome childGenome;
                CreatureAgent? parentA = null;
                CreatureAgent? parentB = null;

                if (pool.Count >= 2)
                {
                    bool usedLiveBond = false;
                    if (liveBonds != null)
                    {
                        while (bondScanPos < liveBondsCount)
                        {
                            var bond = liveBonds[bondScanPos++];
                            // A bond is used when its species matches, or when a non-null lineage
                            // key matches; both partners must be distinct members of this pool.
                            if (bond.SpeciesId != speciesId && (lineageKey == null
                                || bond.LineageKey != lineageKey)) continue;
                            var pA = pool.Find(c => c.Id == bond.CreatureAId);
                            var pB = pool.Find(c => c.Id == bond.CreatureBId);
                            if (pA == null || pB == null || ReferenceEquals(pA, pB)) continue;
                            parentA = pA;
                            parentB = pB;
                            usedLiveBond = true;
                            break;
                        }
                    }
                    if (!usedLiveBond)
                    {
                        parentA = TournamentSelect(pool, config.TournamentSize, rng, championLineageId, persistenceTracker, config, ref diffusionSelectionsCount);
                        parentB = TournamentSelect(pool, config.TournamentSize, rng, championLineageId, persistenceTracker, config, ref diffusionSelectionsCount);
                    }
                    
                    if (parentA == null) parentA = pool[0];
                    if (parentB == null) parentB = pool.Count > 1 ? pool[1] : pool[0];

                    // Every two-parent iteration counts as an attempt, whether the pair came from
                    // a bond or a tournament.
                    totalCourtshipAttempts++;

                    bool acceptCourtship;
                    if (usedLiveBond)
                    {
                        // Bonded pairs skip the courtship roll but still face the crossover-rate
                        // roll below.
                        acceptCourtship = true;
                    }
                    else
                    {
                        // Courtship acceptance follows the partner's CPG display intensity
                        double targetDisplayScore = parentB.Genome.CPG?.DisplayIntensity ?? 0.5;

                        double steepness = 4.0;
                        double centerShift = 0.4;

                        // When a mating lineage is stagnating, soften courtship normalization
                        if (speciesId == 3 && (currentGeneration <= config.EpochStagnationLimit || currentGeneration <= 5 || stagnationRatio > 0.30))
                        {
                            // The softer curve applies only to species 3, during early generations
                            // or when the stagnation ratio is above 0.30.
                            steepness = 2.0;
                            centerShift = 0.25;
                        }

                        // Logistic curve: display 0.5 with steepness 4 and shift 0.4 gives
                        // 1/(1+e^-0.4) ≈ 0.60; the soft setting (2, 0.25) gives 1/(1+e^-0.5) ≈
                        // 0.62.
                        double acceptanceProb = 1.0 / (1.0 + Math.Exp(-(targetDisplayScore - centerShift) * steepness));
                        acceptCourtship = rng.NextDouble() < acceptanceProb;
                    }

                    // Crossover needs acceptance, a passing CrossoverRate roll and two distinct
                    // parents; only that path counts as a success, and any other outcome clones
                    // parent A.
                    if (acceptCourtship && rng.NextDouble() < config.CrossoverRate && parentA != parentB)
                    {
                        courtshipSuccessCount++;
                        childGenome = DeepGenomicCrossover.RecombineConnectome(parentA.Genome, parentB.Genome, rng, config);
                    }
                    else
                    {
                        childGenome = parentA.Genome.Clone();
                    }
                    childGenome.ParentAId = parentA.Id;
                    // Parent B is recorded whenever it differs from A, even when the child is a
                    // clone of A.
                    childGenome.ParentBId = parentB != null && parentB != parentA ? parentB.Id : -1;
                    // The child inherits parent A's lineage id, or takes A's own id when A has
                    // none.
                    childGenome.LineageId = parentA.Genome.LineageId != -1 ? parentA.Genome.LineageId : parentA.Id;
                    childGenome.Generation = currentGeneration + 1;
                    
                    CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(childGenome, parentA, parentB, lineageKey ?? "", config);
                    AdaptiveMutationEngine.MutateAdaptive(
                        childGenome, parentA.Genome.Fitness, populationMeanFitness, rng, config, tracker, stagnationRatio, lineageMutationScale);
                }
                else if (pool.Count == 1)
                {
                    // A single survivor can only produce mutated clones of itself.
                    parentA = pool[0];
                    childGenome = parentA.Genome.Clone();
                    childGenome.ParentAId = parentA.Id;
                    childGenome.ParentBId = -1;
                    childGenome.LineageId = parentA.Genome.LineageId != -1 ? parentA.Genome.LineageId : parentA.Id;
                    childGenome.Generation = currentGeneration + 1;
                    
                    CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(childGenome, parentA, null, lineageKey ?? "", config);
                    AdaptiveMutationEngine.MutateAdaptive(
                        childGenome, parentA.Genome.Fitness, populationMeanFitness, rng, config, tracker, stagnationRatio, lineageMutationScale);
                }
                else
                {
                    // With no survivors every remaining child is a fresh minimal genome with no
                    // parents. Its lineage id is generation*1000 plus the current list length, so
                    // generation 7 with 12 entries gives 7012, and its stagnation ratio is floored
                    // at 0.2.
                    var detector = template.CachedLimbDetector as LimbGroupDetector
                        ?? new LimbGroupDetector(template, config.AxialLimbSubgroups);
                    template.CachedLimbDetector = detector;

                    int inputSize = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, template.Muscles.Count) * 2;
                    int outputSize = detector.ExpectedNeatOutputs;

                    var cpg = CPGGenome.CreateDefault(template.Muscles.Count, 1.5, config.CPG_PhaseGradient);
                    childGenome = NeatGenome.CreateMinimal(inputSize, outputSize, rng, tracker, config, cpg);
                    childGenome.Generation = currentGeneration + 1;
                    childGenome.LineageId = currentGeneration * 1000 + destinationList.Count;
                    
                    AdaptiveMutationEngine.MutateAdaptive(
                        childGenome, anchorFitness, populationMeanFitness, rng, config, tracker, Math.Max(0.2, stagnationRatio), lineageMutationScale);
                }

                // Bred entries store an empty string for a null key, whereas the elite entries
                // above store the key as given.
                destinationList.Add((childGenome, lineageKey ?? "", speciesId, template, parentA, parentB));
            }
        }

        /// <summary>
        /// Criteria 0 to 4 pick one competency score; any other index, including the -1 used
        /// outside lexicase, falls back to genome fitness.
        /// </summary>
        private static double GetCandidateScore(CreatureAgent agent, int criterionIndex)
        {
            return criterionIndex switch
            {
                0 => agent.Competency.HydrodynamicsScore,
                1 => agent.Competency.DisplacementScore,
                2 => agent.Competency.BioenergeticsScore,
                3 => agent.Competency.CoordinationScore,
                4 => agent.Competency.NoveltyScore,
                _ => agent.Genome.Fitness
            };
        }

        /// <summary>
        /// Candidates are drawn with replacement, so one agent can fill several tournament slots.
        /// The population must not be empty; a single member is returned directly.
        /// </summary>
        private static CreatureAgent TournamentSelect(
            List<CreatureAgent> population,
            int tournamentSize,
            Random rng,
            int championLineageId,
            GenePersistenceTracker? persistenceTracker,
            SimulationConfig? config,
            ref int diffusionSelectionsCount)
        {
            if (population.Count == 1) return population[0];

            // Size is clamped to between 2 and min(8, population): 20 agents with size 1 gives 2,
            // and 3 agents with size 10 gives 3.
            int size = Math.Clamp(tournamentSize, 2, Math.Min(8, population.Count));
            var best = population[rng.Next(population.Count)];
            // With probability LexicaseTournamentRate, a single competency criterion is drawn and
            // used for every comparison in this tournament.
            bool useLexicase = config != null && rng.NextDouble() < config.LexicaseTournamentRate;
            int criterion = useLexicase ? rng.Next(5) : -1;

            // Score scaled by the lineage sampling multiplier; the champion lineage counts double
            double GetScore(CreatureAgent c)
            {
                double baseScore = criterion >= 0 ? GetCandidateScore(c, criterion) : c.Genome.Fitness;
                double multiplier = persistenceTracker != null && config != null
                    ? persistenceTracker.GetLineageSamplingMultiplier(c.Genome.LineageId, config)
                    : 1.0;
                
                if (championLineageId != -1 && c.Genome.LineageId == championLineageId)
                    multiplier *= 2.0;

                return baseScore * multiplier;
            }

            double bestScore = GetScore(best);

            for (int t = 1; t < size; t++)
            {
                var candidate = population[rng.Next(population.Count)];
                double candScore = GetScore(candidate);
                
                // A strict comparison means ties keep the earlier pick.
                if (candScore > bestScore)
                {
                    double cMultiplier = persistenceTracker != null && config != null
                        ? persistenceTracker.GetLineageSamplingMultiplier(candidate.Genome.LineageId, config)
                        : 1.0;
                    // A diffusion selection is counted when the winner's lineage multiplier
                    // exceeds 1 but its raw fitness is no higher than the previous best's.
                    if (cMultiplier > 1.0 && candidate.Genome.Fitness <= best.Genome.Fitness)
                        diffusionSelectionsCount++;

                    best = candidate;
                    bestScore = candScore;
                }
            }
            return best;
        }
    }
}

/*
 * Advances a creature population by one generation. It scores every creature, blends novelty into
 * genome fitness, updates a novelty archive and a quality-diversity niche grid, then breeds player
 * and native offspring separately and replaces the list's contents in place. Several values carry
 * over between calls: the best-fitness record, the stagnation counter, elite-seeding countdowns
 * and champion lineages keyed by template name, and the cumulative courtship counters. Stagnation
 * becomes a mutation pressure that is passed to both mutation and reproduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;
using Evolution;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.NeuralMotor;
using Evolution.Template;

namespace Evolution.Ecosystem;

public sealed class NoveltyEvolutionEngine
{
    /// <summary>
    /// Also handed to the archive, so archive sampling and every random choice here draw from one
    /// sequence.
    /// </summary>
    private readonly Random _rng;
    public readonly NoveltyArchive Archive;
    public readonly FitnessEvaluator Evaluator = new();
    public readonly List<CreatureTelemetry> LastTelemetry = [];
    public readonly LineageRollbackManager RollbackManager = new();
    public readonly QDNicheGrid QDGrid = new();
    public double CurrentCompatibilityThreshold { get; private set; } = 3.0;

    /// <summary>
    /// Highest best fitness seen over all epochs; it never decreases and drives both the
    /// breakthrough check and the stagnation count.
    /// </summary>
    public double PreviousBestFitness { get; private set; }
    /// <summary>
    /// Consecutive epochs without a strictly higher best fitness; reset to 0 on any improvement.
    /// </summary>
    public int StagnationGenerations { get; private set; }

    /// <summary>
    /// Mean CPG display intensity of the last scored population, counting 0.5 for creatures without
    /// a CPG.
    /// </summary>
    public double MeanDisplayIntensity { get; private set; } = 0.5;

    public readonly GenePersistenceTracker PersistenceTracker = new();
    /// <summary>
    /// Per template name, the countdown of epochs for which elite seeding is passed to
    /// reproduction; set to 2 on a breakthrough and decremented each epoch it is read.
    /// </summary>
    private readonly Dictionary<string, int> _eliteSeedingGenerations = [];
    /// <summary>
    /// Per template name, the lineage id of the top player creature at the last breakthrough; -1 is
    /// passed when no entry exists.
    /// </summary>
    private readonly Dictionary<string, int> _championLineagePerTemplate = [];

    // Cumulative Live Mating statistics
    public int TotalCourtshipAttempts { get; private set; }
    public int CourtshipSuccessCount { get; private set; }
    /// <summary>
    /// Reports 1.0 before any attempt so callers never divide by zero.
    /// </summary>
    public double CourtshipSuccessRate => TotalCourtshipAttempts > 0 ? (double)CourtshipSuccessCount / TotalCourtshipAttempts : 1.0;
    public int LastEpochMatingEvents { get; private set; }
    public int LastEpochDiffusionSelections { get; private set; }

    public NoveltyEvolutionEngine(Random rng)
    {
        _rng = rng;
        Archive = new NoveltyArchive(rng);
    }

    /// <summary>
    /// Scores, selects and breeds in place: on return, creatures holds only new agents, and
    /// bestFitness and meanFitness describe the population that was just replaced.
    /// </summary>
    public void EvolveNoveltyEpoch(
        List<CreatureAgent> creatures,
        InnovationTracker tracker,
        CreatureTemplate activeTemplate,
        double epochDuration,
        SimulationConfig config,
        out double bestFitness,
        out double meanFitness,
        CurriculumStage stage = CurriculumStage.StageC_FullEcologicalComplexity,
        int currentGeneration = 1,
        CreatureRepository repository = null,
        PhylogenyTracker phylogeny = null,
        IReadOnlyList<CreatureTemplate> activeNativeSpecies = null,
        LiveMatingBond[] liveBonds = null,
        int liveBondsCount = 0)
    {
        // An empty population leaves every counter, archive and countdown untouched.
        if (creatures.Count == 0)
        {
            bestFitness = 0;
            meanFitness = 0;
            return;
        }

        // 1. EVALUATE TELEMETRY AND FITNESS
        Evaluator.EvaluatePopulation(creatures, epochDuration, config, LastTelemetry, stage);

        // Raw fitness for novelty comparison is the cumulative dense reward, not Genome.Fitness,
        // so the two can differ.
        BehaviorDescriptor[] behaviors = new BehaviorDescriptor[creatures.Count];
        double[] rawFitnessArr = new double[creatures.Count];
        for (int i = 0; i < creatures.Count; i++)
        {
            behaviors[i] = creatures[i].Behavior;
            rawFitnessArr[i] = creatures[i].CumulativeDenseReward;
        }

        double[] noveltyArr = new double[creatures.Count];
        double[] localFitnessArr = new double[creatures.Count];
        double[] paretoScoresArr = new double[creatures.Count];

        if (config.UseNSLC)
        {
            // 2. EVALUATE NOVELTY AND LOCAL COMPETITION (NSLC) WITH PARETO ARCHIVE EVALUATION
            for (int i = 0; i < creatures.Count; i++)
            {
                var creature = creatures[i];
                var (rawNovelty, localFitness) = Archive.EvaluateNoveltyAndLocalCompetition(
                    in behaviors[i],
                    rawFitnessArr[i],
                    behaviors,
                    rawFitnessArr,
                    config.NoveltyKNN);

                noveltyArr[i] = rawNovelty;
                localFitnessArr[i] = localFitness;
                // Novelty is scaled by 10 and clamped to 0..100; e.g. raw 3.2 gives 32, and any
                // raw value of 10 or more saturates at 100.
                creature.Competency.NoveltyScore = Math.Clamp(rawNovelty * 10.0, 0, 100);
            }

            // Fills paretoScoresArr index-aligned with the creatures from each creature's novelty
            // and local-competition pair.
            NoveltyArchive.ComputeParetoSelectionScores(noveltyArr, localFitnessArr, paretoScoresArr);

            for (int i = 0; i < creatures.Count; i++)
            {
                var creature = creatures[i];
                // Both the base and the result are floored at 0.1, so even a zero fitness can be
                // scaled; e.g. fitness 0 with Pareto score 2 gives 0.1 × 2 = 0.2.
                double baseFitness = Math.Max(0.1, creature.Genome.Fitness);
                creature.Genome.Fitness = Math.Max(0.1, baseFitness * paretoScoresArr[i]);
            }

            // 3. UPDATE NOVELTY ARCHIVE
            Archive.UpdateArchive(behaviors, rawFitnessArr, noveltyArr, rewardThreshold: 2.5, config.NoveltyArchiveMaxSize);
        }
        else
        {
            // 기존 방식 (하위 호환)
            double lambda = NoveltyArchive.GetAnnealedLambda(currentGeneration, config);
            // Each fitness becomes lambda·fitness + (1−lambda)·novelty·weight; e.g. lambda 0.7,
            // fitness 10, novelty 2, weight 5 gives 7 + 0.3·2·5 = 10.
            for (int i = 0; i < creatures.Count; i++)
            {
                var creature = creatures[i];
                double novelty = Archive.EvaluateNovelty(in behaviors[i], behaviors, config.NoveltyKNN);
                noveltyArr[i] = novelty;
                creature.Competency.NoveltyScore = Math.Clamp(novelty * 10.0, 0, 100);

                double currentRaw = creature.Genome.Fitness;
                double combinedFitness = lambda * currentRaw + (1.0 - lambda) * novelty * config.FitnessW_Novelty;
                creature.Genome.Fitness = Math.Max(0.1, combinedFitness);
            }
            // This archive update passes novelty only, without the raw rewards used in the NSLC
            // branch.
            Archive.UpdateArchive(behaviors, noveltyArr, rewardThreshold: 2.5, config.NoveltyArchiveMaxSize);
        }

        // 3.5. UPDATE QUALITY-DIVERSITY NICHE GRID ARCHIVE
        for (int i = 0; i < creatures.Count; i++)
        {
            // Runs after fitness has been rewritten, so niches compare blended fitness rather than
            // raw reward.
            QDGrid.UpdateNiche(creatures[i], currentGeneration);
        }

        // Best and mean come from the blended fitness and feed the stagnation check, mutation and
        // reproduction below.
        bestFitness = creatures.Max(c => c.Genome.Fitness);
        meanFitness = creatures.Average(c => c.Genome.Fitness);
        MeanDisplayIntensity = creatures.Average(c => c.Genome.CPG?.DisplayIntensity ?? 0.5);

        // Species id 3 marks player creatures. Both lists are sorted by descending fitness, so
        // index 0 is each group's champion.
        var playerCreatures = creatures.Where(c => c.SpeciesId == 3).OrderByDescending(c => c.Genome.Fitness).ToList();
        var nativeCreatures = creatures.Where(c => c.SpeciesId != 3).OrderByDescending(c => c.Genome.Fitness).ToList();

        // 4. GENETIC RECORDER & ELITE SEEDING
        if (PreviousBestFitness > 50.0 && bestFitness >= PreviousBestFitness * 1.5)
        {
            // A breakthrough requires a previous best above 50 and a new best at least 1.5 times
            // as high (e.g. 60 to 90); it arms two epochs of seeding for the active template only.
            _eliteSeedingGenerations[activeTemplate.Name] = 2;
            if (playerCreatures.Count > 0)
            {
                // Without player creatures, the champion lineage from an earlier breakthrough is
                // kept.
                _championLineagePerTemplate[activeTemplate.Name] = playerCreatures[0].Genome.LineageId;
            }
        }

        // The record is updated only after the breakthrough check, so that check compares against
        // the previous epoch's best.
        if (bestFitness > PreviousBestFitness)
        {
            StagnationGenerations = 0;
            PreviousBestFitness = bestFitness;
        }
        else
        {
            StagnationGenerations++;
            PreviousBestFitness = Math.Max(bestFitness, PreviousBestFitness);
        }

        // Adaptive mutation pressure (0.0 ~ 1.5x multiplier)
        double pressure = Math.Clamp((double)StagnationGenerations / Math.Max(1, config.EpochStagnationLimit), 0, 1.5);

        // 5. SEPARATE REPRODUCTION (PLAYER & NATIVE ECOSYSTEMS)
        int playerSlots = config.PlayerCreaturesToSpawn;
        int nativeSlots = config.NativeCreaturesToSpawn;

        // ParentA and ParentB stay null for offspring copied from the niche grid; only bred
        // children carry parent agents.
        var newOffspringsPlayer = new List<(NeatGenome Genome, string LineageName, int SpeciesId, CreatureTemplate Anatomy, CreatureAgent ParentA, CreatureAgent ParentB)>(playerSlots);
        var newOffspringsNative = new List<(NeatGenome Genome, string LineageName, int SpeciesId, CreatureTemplate Anatomy, CreatureAgent ParentA, CreatureAgent ParentB)>(nativeSlots);
        // Local copies of the cumulative counters are advanced by ref during reproduction and
        // published once at the end.
        int epochTotalCourtships = TotalCourtshipAttempts;
        int epochSuccessfulCourtships = CourtshipSuccessCount;
        int epochDiffusionSelections = 0;

        // A. Player Ecosystem Reproduction using SoftElitismProtection & MateSelectionPolicy
        if (playerSlots > 0)
        {
            // Children are numbered one past the highest generation present, or currentGeneration
            // + 1 when no player creatures exist.
            int lastGen = playerCreatures.Count > 0 ? playerCreatures.Max(c => c.Genome.Generation) : currentGeneration;

            // Elite Seeding for Player
            int elitePlayerThisEpoch = _eliteSeedingGenerations.TryGetValue(activeTemplate.Name, out int seedPlayerLeft) ? seedPlayerLeft : 0;
            int championLineagePlayer = _championLineagePerTemplate.TryGetValue(activeTemplate.Name, out int id) ? id : -1;
            // The countdown is read before it is decremented, so an armed value reaches
            // reproduction as 2, then 1 next epoch, then 0.
            if (elitePlayerThisEpoch > 0)
            {
                _eliteSeedingGenerations[activeTemplate.Name] = elitePlayerThisEpoch - 1;
            }

            // Elite Injection from QD Archive
            int eliteInjectCount = config.EliteInjectionRate > 0.0 && QDGrid.FilledNichesCount > 0 ? Math.Min((int)Math.Round(playerSlots * config.EliteInjectionRate), playerSlots / 3) : 0;
            for (int j = 0; j < eliteInjectCount; j++)
            {
                // A null sample adds nothing here; the missing slot is filled by soft-elitism
                // reproduction, because the remaining count comes from the list's actual size.
                var sample = QDGrid.SampleEliteForInjection(playerCreatures, activeTemplate.Name, _rng);
                if (sample != null)
                {
                    var childGenome = sample.Genome.Clone();
                    childGenome.Generation = lastGen + 1;
                    childGenome.ParentAId = sample.CreatureId;
                    childGenome.ParentBId = -1;
                    childGenome.LineageId = sample.LineageId;

                    // The first injected copy stays an exact clone; later copies are mutated as if
                    // 1.2 times fitter than the stored elite.
                    if (j > 0)
                    {
                        // Pressure is stagnation epochs over the stagnation limit (divisor at
                        // least 1), clamped to 0..1.5; e.g. 5 stagnant epochs with limit 10 gives
                        // 0.5.
                        AdaptiveMutationEngine.MutateAdaptive(
                            childGenome,
                            individualFitness: sample.Fitness * 1.2,
                            meanFitness: meanFitness,
                            rng: _rng,
                            config: config,
                            tracker: tracker,
                            stagnationRatio: pressure,
                            lineageScale: 1.0);
                    }

                    newOffspringsPlayer.Add((childGenome, activeTemplate.Name, 3, activeTemplate, null, null));
                }
            }

            int slotsLeftPlayer = Math.Max(0, playerSlots - newOffspringsPlayer.Count);
            if (slotsLeftPlayer > 0)
            {
                // Appends bred children to newOffspringsPlayer and advances the three counters
                // through their ref parameters.
                SoftElitismProtection.ReproduceLineageWithSoftElitism(
                    playerCreatures, activeTemplate.Name, 3, activeTemplate,
                    slotsLeftPlayer, lastGen, meanFitness, config, _rng, tracker, RollbackManager, newOffspringsPlayer,
                    ref epochTotalCourtships, ref epochSuccessfulCourtships, ref epochDiffusionSelections, pressure, elitePlayerThisEpoch, championLineagePlayer, PersistenceTracker,
                    liveBonds, liveBondsCount);
            }
        }

        // B. Native Ecosystem Reproduction using SoftElitismProtection & MateSelectionPolicy
        if (nativeSlots > 0)
        {
            // The native pool is taken from the first non-empty source in this order: the active
            // species list, the repository's native pool, all repository templates except
            // hall-of-fame snapshots, and finally seven built-in body plans.
            var activeNativePool = activeNativeSpecies != null && activeNativeSpecies.Count > 0
                ? activeNativeSpecies.ToList()
                : repository?.GetNativePool()?.ToList();
            if (activeNativePool == null || activeNativePool.Count == 0)
            {
                activeNativePool = repository?.GetAll()?.Where(t => !t.Name.StartsWith("HallOfFame_")).ToList();
            }
            if (activeNativePool == null || activeNativePool.Count == 0)
            {
                activeNativePool = new List<CreatureTemplate>
                {
                    CreatureTemplate.CreateFish(),
                    CreatureTemplate.CreateSnake(),
                    CreatureTemplate.CreateManta(),
                    CreatureTemplate.CreateJellyfish(),
                    CreatureTemplate.CreateEel(),
                    CreatureTemplate.CreateTrilobite(),
                    CreatureTemplate.CreateCephalopod()
                };
            }

            int numNativeSpecies = activeNativePool.Count;
            // Each species gets at least 2 slots; e.g. 20 slots over 7 species gives 20 / 7 = 2
            // each, and the last species takes the remainder of 8.
            int baseCountPerNative = Math.Max(2, nativeSlots / numNativeSpecies);

            for (int k = 0; k < numNativeSpecies && newOffspringsNative.Count < nativeSlots; k++)
            {
                var activeDynamicNative = activeNativePool[k];
                // Maps pool index to species id as (k + 1) % 16, except that k = 2 (which would
                // give 3, the player id) becomes 14 and k = 3 becomes 15; e.g. k = 0 gives 1 and k
                // = 4 gives 5.
                int nativeSpeciesId = k switch { 3 => 15, 2 => 14, _ => (k + 1) % 16 };

                // Allocate exact slots to satisfy the strict contract sum == nativeSlots
                int nativeSlots_k = k == numNativeSpecies - 1
                    ? nativeSlots - newOffspringsNative.Count
                    : Math.Min(baseCountPerNative, nativeSlots - newOffspringsNative.Count);

                // The last species takes everything still unfilled and the others take up to the
                // base count, so a share can be zero once earlier species have filled all slots.
                if (nativeSlots_k <= 0) continue;

                // Parents are matched by template name, ignoring case; creatures without a
                // template never breed here.
                var nativeCreaturesOfThisSpecies = new List<CreatureAgent>(nativeCreatures.Count);
                for (int m = 0; m < nativeCreatures.Count; m++)
                {
                    var c = nativeCreatures[m];
                    if (c.AnatomyTemplate != null && c.AnatomyTemplate.Name.Equals(activeDynamicNative.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        nativeCreaturesOfThisSpecies.Add(c);
                    }
                }

                int lastGenNative = nativeCreaturesOfThisSpecies.Count > 0 ? nativeCreaturesOfThisSpecies.Max(c => c.Genome.Generation) : currentGeneration;

                int nativeSpeciesElites = _eliteSeedingGenerations.TryGetValue(activeDynamicNative.Name, out int nSeed) ? nSeed : 0;
                int nativeChampionLineage = _championLineagePerTemplate.TryGetValue(activeDynamicNative.Name, out int nChamp) ? nChamp : -1;
                // Each native template counts down its own seeding epochs, just as the player
                // template does.
                if (nativeSpeciesElites > 0)
                {
                    _eliteSeedingGenerations[activeDynamicNative.Name] = nativeSpeciesElites - 1;
                }

                // Elite Injection from QD Archive for Native
                int nativeEliteInject = config.EliteInjectionRate > 0.0 && QDGrid.FilledNichesCount > 0 ? Math.Min((int)Math.Round(nativeSlots_k * config.EliteInjectionRate), nativeSlots_k / 2) : 0;
                for (int m = 0; m < nativeEliteInject; m++)
                {
                    var sample = QDGrid.SampleEliteForInjection(nativeCreaturesOfThisSpecies, activeDynamicNative.Name, _rng);
                    if (sample != null)
                    {
                        var childGenome = sample.Genome.Clone();
                        childGenome.Generation = lastGenNative + 1;
                        childGenome.ParentAId = sample.CreatureId;
                        childGenome.ParentBId = -1;
                        childGenome.LineageId = sample.LineageId;

                        if (m > 0)
                        {
                            AdaptiveMutationEngine.MutateAdaptive(
                                childGenome,
                                individualFitness: sample.Fitness * 1.2,
                                meanFitness: meanFitness,
                                rng: _rng,
                                config: config,
                                tracker: tracker,
                                stagnationRatio: pressure,
                                lineageScale: 1.0);
                        }

                        newOffspringsNative.Add((childGenome, activeDynamicNative.Name, nativeSpeciesId, activeDynamicNative, null, null));
                    }
                }

                // Unlike the player branch, the remaining count subtracts the planned injection
                // count, not the number actually added.
                int nativeSlotsLeft = Math.Max(0, nativeSlots_k - nativeEliteInject);
                if (nativeSlotsLeft > 0)
                {
                    SoftElitismProtection.ReproduceLineageWithSoftElitism(
                        nativeCreaturesOfThisSpecies, activeDynamicNative.Name, nativeSpeciesId, activeDynamicNative,
                        nativeSlotsLeft, lastGenNative, meanFitness, config, _rng, tracker, RollbackManager, newOffspringsNative,
                        ref epochTotalCourtships, ref epochSuccessfulCourtships, ref epochDiffusionSelections, pressure, nativeSpeciesElites, nativeChampionLineage, PersistenceTracker,
                        liveBonds, liveBondsCount);
                }
            }
        }

        // 5.5 Track cumulative gene persistence
        var seenLineages = new HashSet<int>();
        // Collects the lineages of parents that actually bred; injected elite copies have no
        // parent agents and add nothing.
        for (int i = 0; i < newOffspringsPlayer.Count; i++)
        {
            if (newOffspringsPlayer[i].ParentA != null) seenLineages.Add(newOffspringsPlayer[i].ParentA.Genome.LineageId);
            if (newOffspringsPlayer[i].ParentB != null) seenLineages.Add(newOffspringsPlayer[i].ParentB.Genome.LineageId);
        }
        for (int i = 0; i < newOffspringsNative.Count; i++)
        {
            if (newOffspringsNative[i].ParentA != null) seenLineages.Add(newOffspringsNative[i].ParentA.Genome.LineageId);
            if (newOffspringsNative[i].ParentB != null) seenLineages.Add(newOffspringsNative[i].ParentB.Genome.LineageId);
        }
        PersistenceTracker.UpdateEndGeneration(creatures, seenLineages, config);

        // Publish aggregates
        int epochMatings = epochSuccessfulCourtships - CourtshipSuccessCount;
        // The epoch's matings are successes minus the previous total, computed before that total
        // is overwritten.
        TotalCourtshipAttempts = epochTotalCourtships;
        CourtshipSuccessCount = epochSuccessfulCourtships;
        LastEpochMatingEvents = epochMatings;
        LastEpochDiffusionSelections = epochDiffusionSelections;

        // 6. REPLACE POPULATION
        creatures.Clear();

        // The old agents are already cleared, and spawn positions are generated separately for the
        // player and native offspring counts.
        DistributedSpawner.GenerateDecoupledSpawnPositions(
            newOffspringsPlayer.Count, newOffspringsNative.Count,
            config.PoissonDiskMinDistance, config.BoundaryDampingMargin,
            config.WorldWidth, config.WorldHeight,
            _rng, out var playerPositions, out var nativePositions);

        // Ids restart at 1 every epoch, players first and then natives, so an id is unique only
        // within one population.
        int nextId = 1;
        for (int i = 0; i < newOffspringsPlayer.Count; i++)
        {
            var childTuple = newOffspringsPlayer[i];
            // Offspring beyond the number of generated positions spawn at the world centre.
            var pos = i < playerPositions.Count ? playerPositions[i] : new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
            var creature = CreatureAgent.FromTemplate(nextId++, childTuple.Anatomy, childTuple.Genome, pos, config.InitialEnergy, config);
            creature.SpeciesId = childTuple.SpeciesId;
            creature.LineageName = childTuple.LineageName;
            creatures.Add(creature);
        }

        for (int i = 0; i < newOffspringsNative.Count; i++)
        {
            var childTuple = newOffspringsNative[i];
            var pos = i < nativePositions.Count ? nativePositions[i] : new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
            var creature = CreatureAgent.FromTemplate(nextId++, childTuple.Anatomy, childTuple.Genome, pos, config.InitialEnergy, config);
            creature.SpeciesId = childTuple.SpeciesId;
            creature.LineageName = childTuple.LineageName;
            creatures.Add(creature);
        }
    }

    /// <summary>
    /// Returns the fittest of several draws made with replacement. The size is clamped to at least
    /// 2 and at most the pool size (e.g. size 5 with 3 creatures gives 3 draws), and the pool must
    /// be non-empty.
    /// </summary>
    private CreatureAgent TournamentSelect(List<CreatureAgent> pool, int tournamentSize)
    {
        int safeSize = Math.Clamp(tournamentSize, 2, Math.Max(2, pool.Count));
        var best = pool[_rng.Next(pool.Count)];
        for (int i = 1; i < safeSize; i++)
        {
            var candidate = pool[_rng.Next(pool.Count)];
            if (candidate.Genome.Fitness > best.Genome.Fitness)
                best = candidate;
        }
        return best;
    }
}

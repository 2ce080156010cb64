/*
 * Runs one epoch of evaluation and reproduction for a mixed population. It scores every creature,
 * splits the scored creatures into a best-first player pool and a native pool, and updates
 * stagnation and fitness-jump state. SoftElitismProtection then fills offspring tuples, the player
 * species first and then each native species with its own quota. The caller's list is then emptied
 * and rebuilt from those tuples at freshly sampled spawn positions. Stagnation, courtship totals,
 * the per-template elite-seeding countdowns and the champion lineage ids all carry over between
 * epochs.
 */
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;

namespace Evolution.Ecosystem;

public sealed class NeatEvolutionEngine
{
    /// <summary>
    /// A decaying reference, not a true all-time best: on epochs without improvement it drops to
    /// the larger of the new best and 90% of its old value.
    /// </summary>
    public double PreviousBestFitness { get; private set; }
    public int StagnationGenerations { get; private set; }
    public bool AntiStagnationTriggeredLastEpoch { get; private set; }
    public int TotalCourtshipAttempts { get; private set; }
    public int CourtshipSuccessCount { get; private set; }
    /// <summary>
    /// Reports 1.0 before any courtship attempt has been counted.
    /// </summary>
    public double CourtshipSuccessRate => TotalCourtshipAttempts > 0 ? (double)CourtshipSuccessCount / TotalCourtshipAttempts : 1.0;
    /// <summary>
    /// Recomputed each non-empty epoch as the population mean, with creatures lacking a CPG counted
    /// as 0.5.
    /// </summary>
    public double MeanDisplayIntensity { get; private set; } = 0.5;

    private readonly System.Random _rng;
    public readonly FitnessEvaluator Evaluator = new FitnessEvaluator();
    public readonly List<CreatureTelemetry> LastTelemetry = new List<CreatureTelemetry>();
    public readonly LineageRollbackManager RollbackManager = new LineageRollbackManager();
    /// <summary>
    /// Per-template countdown of epochs that still receive elite seeding; set to 2 on a fitness
    /// jump and decremented each time that template reproduces.
    /// </summary>
    private readonly Dictionary<string, int> _eliteSeedingGenerations = new Dictionary<string, int>();
    /// <summary>
    /// Lineage id of the top player creature recorded at the last fitness jump per template; -1 is
    /// passed when none is stored.
    /// </summary>
    private readonly Dictionary<string, int> _championLineagePerTemplate = new Dictionary<string, int>();

    public NeatEvolutionEngine(System.Random rng)
    {
        _rng = rng;
    }

    public void EvolveDecoupledEpoch(
        List<CreatureAgent> creatures,
        InnovationTracker tracker,
        CreatureTemplate activeTemplate,
        double epochDuration,
        SimulationConfig config,
        out double bestFitness,
        out double meanFitness)
    {
        // Empty input leaves all state untouched and the list empty.
        if (creatures.Count == 0)
        {
            bestFitness = 0;
            meanFitness = 0;
            return;
        }

        // Scoring always uses the full-complexity stage, whatever stage a curriculum manager
        // holds.
        Evaluator.EvaluatePopulation(creatures, epochDuration, config, LastTelemetry, CurriculumStage.StageC_FullEcologicalComplexity);

        bestFitness = creatures.Max(c => c.Genome.Fitness);
        meanFitness = creatures.Average(c => c.Genome.Fitness);
        MeanDisplayIntensity = creatures.Average(c => c.Genome.CPG?.DisplayIntensity ?? 0.5);

        // Species id 3 is the player species, and both pools are sorted best-first. playerPool[0]
        // below is taken as the champion.
        List<CreatureAgent> playerPool = creatures.Where(c => c.SpeciesId == 3).OrderByDescending(c => c.Genome.Fitness).ToList();
        List<CreatureAgent> nativePool = creatures.Where(c => c.SpeciesId != 3).OrderByDescending(c => c.Genome.Fitness).ToList();

        // A jump needs a previous best above 50 and a 50% gain, e.g. previous 60 and best 95 (≥
        // 90) qualifies. bestFitness spans all species, but the champion stored is the top player
        // creature.
        if (PreviousBestFitness > 50.0 && bestFitness >= PreviousBestFitness * 1.5)
        {
            _eliteSeedingGenerations[activeTemplate.Name] = 2;
            if (playerPool.Count > 0)
            {
                _championLineagePerTemplate[activeTemplate.Name] = playerPool[0].Genome.LineageId;
            }
        }

        if (bestFitness > PreviousBestFitness)
        {
            StagnationGenerations = 0;
            PreviousBestFitness = bestFitness;
        }
        else
        {
            // Example: previous 100, best 80 gives max(80, 90) = 90 and a stagnation count of 1; a
            // later best of 85 then beats 81 (90 × 0.9) only after another decay, so stagnation is
            // measured against a falling bar.
            StagnationGenerations++;
            PreviousBestFitness = System.Math.Max(bestFitness, PreviousBestFitness * 0.9);
        }

        AntiStagnationTriggeredLastEpoch = StagnationGenerations >= config.EpochStagnationLimit;

        // Max(1, …) keeps a zero or negative limit from dividing by zero. Example: limit 4 with 2
        // stagnant epochs gives 0.5; 8 epochs gives 2.0, clamped to 1.5.
        double boostRatio = System.Math.Clamp((double)StagnationGenerations / System.Math.Max(1, config.EpochStagnationLimit), 0.0, 1.5);

        int playerMax = config.PlayerCreaturesToSpawn;
        int nativeMax = config.NativeCreaturesToSpawn;

        List<(NeatGenome Genome, string SpeciesName, int SpeciesId, CreatureTemplate Template, CreatureAgent GeneticParentA, CreatureAgent GeneticParentB)> playerSpecies = new List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent, CreatureAgent)>(playerMax);
        List<(NeatGenome Genome, string SpeciesName, int SpeciesId, CreatureTemplate Template, CreatureAgent GeneticParentA, CreatureAgent GeneticParentB)> nativeSpecies = new List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent, CreatureAgent)>(nativeMax);

        // Local copies are needed because properties cannot be passed by ref; they are written
        // back once all species have reproduced.
        int localAttempts = TotalCourtshipAttempts;
        int localSuccess = CourtshipSuccessCount;

        if (playerMax > 0)
        {
            // Highest generation in the pool, or 1 if no player creatures survived.
            int playerGen = playerPool.Count > 0 ? playerPool.Max(c => c.Genome.Generation) : 1;
            // The countdown is read before it is decremented, so a fresh value of 2 is passed as 2
            // in this epoch and as 1 in the next.
            int currentSeedGen = _eliteSeedingGenerations.TryGetValue(activeTemplate.Name, out int seedGen) ? seedGen : 0;
            int cachedChampion = _championLineagePerTemplate.TryGetValue(activeTemplate.Name, out int championId) ? championId : -1;
            if (currentSeedGen > 0)
            {
                _eliteSeedingGenerations[activeTemplate.Name] = currentSeedGen - 1;
            }

            SoftElitismProtection.ReproduceLineageWithSoftElitism(
                playerPool,
                activeTemplate.Name,
                3,
                activeTemplate,
                playerMax,
                playerGen,
                meanFitness,
                config,
                _rng,
                tracker,
                RollbackManager,
                playerSpecies,
                ref localAttempts,
                ref localSuccess,
                boostRatio,
                currentSeedGen,
                cachedChampion,
                null);
        }

        if (nativeMax > 0)
        {
            (CreatureTemplate tmpl, int id, double weight)[] otherSpeciesDefs = new (CreatureTemplate tmpl, int id, double weight)[]
            {
                (CreatureTemplate.CreateFish(), 1, 0.22),
                (CreatureTemplate.CreateSnake(), 2, 0.16),
                (CreatureTemplate.CreateManta(), 4, 0.14),
                (CreatureTemplate.CreateJellyfish(), 5, 0.14),
                (CreatureTemplate.CreateEel(), 6, 0.14),
                (CreatureTemplate.CreateTrilobite(), 7, 0.10),
                (CreatureTemplate.CreateCephalopod(), 8, 0.10)
            };

            for (int i = 0; i < otherSpeciesDefs.Length; i++)
            {
                var (tmpl, id, weight) = otherSpeciesDefs[i];
                // Each species but the last gets at least one slot from its rounded share; the
                // last gets whatever nativeMax leaves after the entries already in nativeSpecies.
                // Example: nativeMax 20 gives fish 4 and snake 3; if the first six species have
                // filled 18, cephalopods get 2. A remainder of 0 or less is skipped by the check
                // below.
                int allocation = i == otherSpeciesDefs.Length - 1
                    ? (nativeMax - nativeSpecies.Count)
                    : System.Math.Max(1, (int)System.Math.Round(nativeMax * weight));

                if (allocation > 0)
                {
                    // Filtering the sorted native pool keeps each cohort in best-first order.
                    List<CreatureAgent> speciesCohortPool = new List<CreatureAgent>(nativePool.Count);
                    for (int j = 0; j < nativePool.Count; j++)
                    {
                        if (nativePool[j].SpeciesId == id)
                        {
                            speciesCohortPool.Add(nativePool[j]);
                        }
                    }

                    int cohortGeneration = speciesCohortPool.Count > 0 ? speciesCohortPool.Max(c => c.Genome.Generation) : 1;

                    // The countdown and champion are looked up under the native template's own
                    // name, not the active template's.
                    int speciesSeedGen = _eliteSeedingGenerations.TryGetValue(tmpl.Name, out int storedSeedGen) ? storedSeedGen : 0;
                    int speciesChampId = _championLineagePerTemplate.TryGetValue(tmpl.Name, out int storedChampId) ? storedChampId : -1;
                    if (speciesSeedGen > 0)
                    {
                        _eliteSeedingGenerations[tmpl.Name] = speciesSeedGen - 1;
                    }

                    SoftElitismProtection.ReproduceLineageWithSoftElitism(
                        speciesCohortPool,
                        tmpl.Name,
                        id,
                        tmpl,
                        allocation,
                        cohortGeneration,
                        meanFitness,
                        config,
                        _rng,
                        tracker,
                        RollbackManager,
                        nativeSpecies,
                        ref localAttempts,
                        ref localSuccess,
                        boostRatio,
                        speciesSeedGen,
                        speciesChampId,
                        null);
                }
            }
        }

        TotalCourtshipAttempts = localAttempts;
        CourtshipSuccessCount = localSuccess;

        // Positions are sampled for the configured counts, which may differ from the number of
        // offspring produced.
        DistributedSpawner.GenerateDecoupledSpawnPositions(
            playerMax,
            nativeMax,
            config.PoissonDiskMinDistance,
            config.BoundaryDampingMargin,
            config.WorldWidth,
            config.WorldHeight,
            _rng,
            out List<Vector2D> playerPos,
            out List<Vector2D> nativePos,
            config.PoissonCandidateAttempts,
            config.PoissonDecayFactor);

        // The old agents stay reachable through the tuples' parent references, which are still
        // read below for inbreeding and CPG blending.
        creatures.Clear();
        // Ids restart at 1 each epoch, players first and natives after.
        int nextId = 1;

        for (int s = 0; s < playerSpecies.Count; s++)
        {
            var p = playerSpecies[s];
            NeatGenome pGenome = p.Genome;
            int pId = p.SpeciesId;
            CreatureTemplate pTemplate = p.Template;
            CreatureAgent pParentA = p.GeneticParentA;
            CreatureAgent pParentB = p.GeneticParentB;
            // Offspring beyond the sampled positions spawn at the world centre.
            Vector2D pPos = s < playerPos.Count ? playerPos[s] : new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);

            // Inbreeding needs two distinct parents from the same known lineage (not -1) whose
            // generations differ by no more than the window, e.g. window 2 with generations 10 and
            // 12.
            bool pInbreeding = pParentA != null && pParentB != null && pParentA != pParentB &&
                               pParentA.Genome.LineageId != -1 &&
                               pParentA.Genome.LineageId == pParentB.Genome.LineageId &&
                               System.Math.Abs(pParentA.Genome.Generation - pParentB.Genome.Generation) <= config.InbreedingGenWindow;

            double pStartEnergy = config.InitialEnergy;
            if (pInbreeding)
            {
                // The penalty is clamped so at least 10% of the energy remains; InitialEnergy 100
                // with penalty 0.3 starts at 70.
                pStartEnergy *= (1.0 - System.Math.Clamp(config.InbreedingEnergyPenalty, 0.0, 0.9));
            }

            CreatureAgent creature = CreatureAgent.FromTemplate(nextId++, pTemplate, pGenome, pPos, pStartEnergy, config);
            creature.SpeciesId = pId;

            // Blending happens only with two distinct parents, and then with probability
            // CPG_InterpolationRate at an even 0.5 mix.
            if (pParentA != null && pParentB != null && pParentA != pParentB)
            {
                if (_rng.NextDouble() < config.CPG_InterpolationRate)
                {
                    DeepGenomicCrossover.InterpolateCPGParameters(creature.CPGOscillators, pParentA.CPGOscillators, pParentB.CPGOscillators, 0.5, _rng);
                }
            }

            creatures.Add(creature);
        }

        for (int s = 0; s < nativeSpecies.Count; s++)
        {
            var p = nativeSpecies[s];
            NeatGenome pGenome = p.Genome;
            int pId = p.SpeciesId;
            CreatureTemplate pTemplate = p.Template;
            CreatureAgent pParentA = p.GeneticParentA;
            CreatureAgent pParentB = p.GeneticParentB;
            Vector2D pPos = s < nativePos.Count ? nativePos[s] : new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);

            bool pInbreeding = pParentA != null && pParentB != null && pParentA != pParentB &&
                               pParentA.Genome.LineageId != -1 &&
                               pParentA.Genome.LineageId == pParentB.Genome.LineageId &&
                               System.Math.Abs(pParentA.Genome.Generation - pParentB.Genome.Generation) <= config.InbreedingGenWindow;

            // Templates whose first joint has a carnivore mouth start with 30% more energy, e.g.
            // 100 becomes 130, or 91 after a 0.3 inbreeding penalty.
            double pStartEnergy = pTemplate.Joints.Count > 0 && pTemplate.Joints[0].MouthType == MouthType.Carnivore
                ? config.InitialEnergy * 1.30
                : config.InitialEnergy;

            if (pInbreeding)
            {
                pStartEnergy *= (1.0 - System.Math.Clamp(config.InbreedingEnergyPenalty, 0.0, 0.9));
            }

            CreatureAgent creature = CreatureAgent.FromTemplate(nextId++, pTemplate, pGenome, pPos, pStartEnergy, config);
            creature.SpeciesId = pId;

            if (pParentA != null && pParentB != null && pParentA != pParentB)
            {
                if (_rng.NextDouble() < config.CPG_InterpolationRate)
                {
                    DeepGenomicCrossover.InterpolateCPGParameters(creature.CPGOscillators, pParentA.CPGOscillators, pParentB.CPGOscillators, 0.5, _rng);
                }
            }

            creatures.Add(creature);
        }
    }

    /// <summary>
    /// Draws size creatures at random with replacement and returns the fittest, keeping the earlier
    /// draw on ties. An empty population makes Math.Clamp receive min 1 above max 0, which throws.
    /// </summary>
    private CreatureAgent TournamentSelect(List<CreatureAgent> population, int tournamentSize)
    {
        int size = System.Math.Clamp(tournamentSize, 1, population.Count);
        CreatureAgent best = population[_rng.Next(population.Count)];
        for (int i = 1; i < size; i++)
        {
            CreatureAgent candidate = population[_rng.Next(population.Count)];
            if (candidate.Genome.Fitness > best.Genome.Fitness)
            {
                best = candidate;
            }
        }

        return best;
    }
}

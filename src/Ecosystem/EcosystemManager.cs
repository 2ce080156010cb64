/*
 * Runs an underwater evolution simulation. It owns the creature list, food pellets, obstacles and
 * helper engines, spawns the starting player and native populations, and advances the world one
 * tick at a time through Step. Each tick rebuilds the spatial grids, updates the environment and
 * disruptions, and moves every living creature through its neural controller and physics. It then
 * resolves feeding, predation, live mating, metabolism, asexual reproduction, deaths and
 * population rescue, in that order. Per-generation counters build up across ticks until
 * PhaseManager reports the end of an epoch. ExecuteEpochTransition then computes summary metrics,
 * runs the novelty epoch, refills food and zeroes the counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Physics2D;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Template;
using Evolution.Rendering;

namespace Evolution.Ecosystem;

/// <summary>Core simulation ecosystem holding creatures, food, and step execution.</summary>
public sealed class EcosystemManager
{
    /// <summary>
    /// Holds living and dead creatures alike during a tick. Dead entries keep IsAlive false until
    /// HandleDeaths removes them, so every loop over it checks IsAlive. Spatial grid entries are
    /// indices into this list.
    /// </summary>
    public readonly List<CreatureAgent> Creatures = new();
    /// <summary>
    /// Replaced in Initialize. Its Pellets list doubles as a pool: HandleDeaths reuses consumed
    /// pellets for corpse meat, and the epoch transition resizes and refills it.
    /// </summary>
    public FoodSpawner Spawner = null!;
    public readonly List<OceanObstacle> Obstacles = new();
    /// <summary>
    /// ResetPopulation recreates it with a fresh InnovationTracker. Every genome creation and
    /// mutation in this class passes its Tracker, so all creatures of a run share one innovation
    /// numbering.
    /// </summary>
    public NeatController NeatController = null!;
    /// <summary>
    /// Anatomy used for player creatures with SpeciesId 3. The constructor and ResetPopulation
    /// store a clone of the supplied template and relax its mesh before anything spawns.
    /// </summary>
    public CreatureTemplate ActiveTemplate { get; set; }
    /// <summary>
    /// Native templates chosen by SelectActiveNativeSpecies. A template's position in this list
    /// decides the SpeciesId its natives get in Initialize and SpawnNativeCreatures.
    /// </summary>
    public List<CreatureTemplate> ActiveNativeSpecies { get; } = new();
    public readonly AdvancedHydrodynamicsEngine AdvancedHydrodynamics = new();
    public readonly DismembermentEngine Dismemberment = new();
    public readonly ParticleSystem Particles = new();
    public readonly SimulationConfig Config;
    public readonly CreatureRepository Repository = new();
    public readonly GenerationPhaseManager PhaseManager;
    public readonly MovementCurriculumManager Curriculum = new();
    public readonly EnvironmentalCycleManager EnvironmentCycles = new();
    public readonly GeneticDiversityTracker DiversityTracker = new();
    public readonly EventLogManager EventLog = new();
    public readonly DisruptionEventManager DisruptionEvents = new();
    public EnvironmentalStimuli Stimuli = null!;
    public readonly NeatEvolutionEngine EvolutionEngine;
    public readonly NoveltyEvolutionEngine NoveltyEngine;
    public SpatialHashGrid FoodSpatialGrid = null!;
    public SpatialHashGrid CreatureSpatialGrid = null!;
    public readonly PhylogenyTracker Phylogeny;

    /// <summary>
    /// Energy each creature held at death this generation, clamped at zero. It is sorted at the
    /// epoch turnover to give the minimum, median and maximum.
    /// </summary>
    private readonly List<double> _deathEnergiesThisGeneration = new(128);
    /// <summary>
    /// Next id handed to any new creature. It starts at 1 and ResetPopulation sets it back to 1.
    /// </summary>
    private int _nextCreatureId = 1;
    /// <summary>
    /// Incremented at the end of each Step that completes. It drives the diversity sampling, the
    /// 180-tick speciation and the 360-tick stagnation schedules.
    /// </summary>
    public int TickCount;
    public double SimulationTime;
    public int TotalBirths;
    public int TotalDeaths;
    public int TotalPredationEvents;
    /// <summary>
    /// When set, Step returns at once without touching any state.
    /// </summary>
    public bool IsPaused;
    /// <summary>
    /// Per-generation event counters. The novelty engine's mating and diffusion counts are added to
    /// these at the turnover, on top of the live counts gathered during ticks.
    /// </summary>
    public int MatingEventsThisGeneration;
    public int BuddingEventsThisGeneration;
    public int FissionEventsThisGeneration;
    public int DiffusionSelectionsThisGeneration;

    // Live Mating Bonds
    public int LiveMatingBondsCount { get; private set; }
    /// <summary>
    /// Counts every bond formed, including bonds that no longer fit in LiveMatingBondsBuffer, so it
    /// can exceed LiveMatingBondsCount.
    /// </summary>
    public int LiveMatingBondsFormedThisGeneration { get; private set; }

    // Foraging, predation and metabolism metrics
    public int TotalHuntingPursuitsThisGeneration;
    /// <summary>
    /// Successful bites are divided by the pursuit count above to get the hunt success ratio. A
    /// pursuit is counted once for each tick a living carnivore is in the Hunting state.
    /// </summary>
    public int TotalSuccessfulBitesThisGeneration;
    public int TotalThreatEncountersThisGeneration;
    /// <summary>
    /// Evasions divided by encounters gives the evasion success ratio. An encounter opens when a
    /// predator decides to attack a target, and closes once the target's fear and threat sensors
    /// settle; it counts as an evasion if the target was never bitten.
    /// </summary>
    public int TotalSuccessfulEvasionsThisGeneration;
    public int TotalMeatPelletsSpawnedThisGeneration;
    public int TotalMeatPelletsConsumedThisGeneration;
    public int TotalScavengingEventsThisGeneration;
    public int TotalPelletsConsumedThisGeneration;
    public double TotalBiomassGainedThisGeneration;
    public double TotalMechanicalWorkThisGeneration;
    public double TotalBasalEnergyBurnedThisGeneration;
    public int TotalBitesInflictedThisGeneration;
    public double TotalPredatoryEnergyGainedThisGeneration;
    public int TotalAmputationsThisGeneration;
    public int PredationEventsThisGeneration;
    public double TotalBiomassGainedHerbivoresThisGeneration;
    public double TotalBiomassGainedCarnivoresThisGeneration;
    public int DeathsFromStarvationThisGeneration;
    public int DeathsFromPredationThisGeneration;
    public int DeathsFromOldAgeThisGeneration;

    // Death cause streams split per creature origin (player vs native)
    public int DeathsFromStarvationPlayerThisGen;
    public int DeathsFromStarvationNativeThisGen;
    public int DeathsFromPredationPlayerThisGen;
    public int DeathsFromPredationNativeThisGen;
    public int DeathsFromOldAgePlayerThisGen;
    public int DeathsFromOldAgeNativeThisGen;

    // Lifespan accumulators split per creature origin
    public double TotalLifespanTicksPlayerThisGen;
    /// <summary>
    /// Lifespans are summed only over creatures that died this generation, so the averages at the
    /// turnover leave out survivors.
    /// </summary>
    public int TotalDeathsPlayerThisGen;
    public double TotalLifespanTicksNativeThisGen;
    public int TotalDeathsNativeThisGen;

    // Burn rate accumulators split per creature origin
    public double TotalBurnRatePerMusclePlayerThisGen;
    /// <summary>
    /// One burn-rate sample is taken per death: lifetime basal plus work energy divided by muscle
    /// count.
    /// </summary>
    public int BurnRateSamplesPlayerThisGen;
    public double TotalBurnRatePerMuscleNativeThisGen;
    public int BurnRateSamplesNativeThisGen;
    
    /// <summary>
    /// Collects offspring during a reproduction loop so Creatures does not grow while it is being
    /// iterated. It is flushed into Creatures at the end of that loop.
    /// </summary>
    private readonly List<CreatureAgent> _birthQueue = new();
    /// <summary>
    /// Indices of dead creatures, collected in ascending order and then removed starting from the
    /// highest.
    /// </summary>
    private readonly List<int> _deathIndices = new();
    /// <summary>
    /// Scratch list of living genomes for speciation, reused between calls.
    /// </summary>
    private readonly List<NeatGenome> _aliveGenomesBuffer = new();
    /// <summary>
    /// Starts far in the past so the first rescue is never held back by the eight-second debounce.
    /// </summary>
    private double _lastRescueTime = -100.0;
    /// <summary>
    /// Shared result buffer for the serial grid queries in feeding, predation and mating. The
    /// query's return value says how many entries are valid.
    /// </summary>
    private readonly int[] _spatialQueryBuffer = new int[1024];
    /// <summary>
    /// The same instance is passed to the NEAT controller, spawner, stimuli and evolution engines
    /// built in the constructor.
    /// </summary>
    private readonly System.Random _rng;

    /// <summary>
    /// Counts living creatures with SpeciesId 3, the id given to ActiveTemplate creatures by the
    /// player spawn paths and the rescue path. It scans the whole list on each read.
    /// </summary>
    public int PlayerCreaturesCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < Creatures.Count; i++)
            {
                var c = Creatures[i];
                if (c.IsAlive && c.SpeciesId == 3) count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Counts living creatures with any SpeciesId other than 3, the complement of
    /// PlayerCreaturesCount.
    /// </summary>
    public int NativeCreaturesCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < Creatures.Count; i++)
            {
                var c = Creatures[i];
                if (c.IsAlive && c.SpeciesId != 3) count++;
            }
            return count;
        }
    }
    /// <summary>
    /// Fixed store of 256 bonds for the current generation. RecordLiveMatingBond fills it, the
    /// novelty engine reads it at the turnover, and zeroing LiveMatingBondsCount empties it
    /// logically.
    /// </summary>
    public readonly LiveMatingBond[] LiveMatingBondsBuffer = new LiveMatingBond[256];
    /// <summary>
    /// Bucket counts from the previous diversity sample. They are compared with the current sample
    /// to detect species transitions.
    /// </summary>
    private readonly Dictionary<string, int> _previousBucketCounts = new(8);
    private readonly Dictionary<string, int> _currentBucketCounts = new(8);
    /// <summary>
    /// Reused buffer of forward speeds, sorted at the turnover to find the median.
    /// </summary>
    private readonly List<double> _speedBuffer = new(256);
    public readonly PhysicsTimeStepManager TimeStepManager = new();
    /// <summary>
    /// Step sets this when an epoch transition completes. Nothing in this class clears it, so the
    /// caller resets it through the public setter.
    /// </summary>
    public bool JustCompletedEpoch { get; set; }

    /// <summary>
    /// Builds every helper from config and the shared random source but spawns no creatures.
    /// Initialize or ResetPopulation must run before Step has anything to simulate. Without a
    /// template, the fish template is used.
    /// </summary>
    public EcosystemManager(SimulationConfig config, System.Random rng, CreatureTemplate? initialTemplate = null)
    {
        Config = config;
        _rng = rng;

        // The stored template is a clone, not the caller's instance.
        ActiveTemplate = (initialTemplate ?? CreatureTemplate.CreateFish()).Clone();
        SoftBodySanitizer.ValidateAndRelaxPreSpawnMesh(ActiveTemplate);
        var tracker = new InnovationTracker();
        NeatController = new NeatController(_rng, tracker, config);
        Spawner = new FoodSpawner(rng, config);
        Stimuli = new EnvironmentalStimuli(rng, config);
        PhaseManager = new GenerationPhaseManager(config);
        EvolutionEngine = new NeatEvolutionEngine(rng);
        NoveltyEngine = new NoveltyEvolutionEngine(rng);
        Phylogeny = new PhylogenyTracker(config.MaxPhylogenyArchiveSize);
        // Both grids are built here and built again in Initialize.
        FoodSpatialGrid = new SpatialHashGrid(config.WorldWidth, config.WorldHeight, config.SpatialGridCellSize, 6144);
        CreatureSpatialGrid = new SpatialHashGrid(config.WorldWidth, config.WorldHeight, config.SpatialGridCellSize, 8192);
        InitializeObstacles();
    }

    /// <summary>
    /// Obstacle generation is delegated to BiomeManager, which fills the shared Obstacles list. It
    /// runs from the constructor and again from Initialize.
    /// </summary>
    private void InitializeObstacles()
    {
        BiomeManager.GenerateProceduralObstacles(_rng, Config, Obstacles);
    }

    /// <summary>Randomly selects a subset of Native template designs to prevent homogenization.</summary>
    public void SelectActiveNativeSpecies(bool forceReselect = false)
    {
        // If not forced and we already have species assigned, keep them stable
        if (ActiveNativeSpecies.Count > 0 && !forceReselect)
        {
            return;
        }

        // Candidates come first from the repository's native pool, filtered by
        // IsViableForEcosystem. A null or empty result falls through to the next source.
        var pool = Repository.GetNativePool();
        var viable = pool?.Where(CreatureRepository.IsViableForEcosystem).ToList();
        if (viable == null || viable.Count == 0)
        {
            var all = Repository.GetAll();
            // Second source: every stored template except those named with the Hall of Fame
            // prefix, again filtered for viability.
            viable = all?.Where(t => !t.Name.StartsWith("HallOfFame_") && CreatureRepository.IsViableForEcosystem(t)).ToList();
        }
        if (viable == null || viable.Count == 0)
        {
            // Last resort: seven built-in templates, used without the viability filter, so the
            // selection always has candidates.
            viable = new List<CreatureTemplate>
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

        // Templates with the same name, ignoring case, collapse to the first one, so one design
        // cannot fill several slots.
        var distinct = viable
            .GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .ToList();

        ActiveNativeSpecies.Clear();
        // Between 1 and 15 species are chosen, whatever the config value. If there are no more
        // candidates than that, all of them are taken.
        int numToSelect = Math.Clamp(Config.MaxNativeSpeciesCount, 1, 15);
        if (distinct.Count <= numToSelect)
        {
            ActiveNativeSpecies.AddRange(distinct);
        }
        else
        {
            // When candidates outnumber slots, higher configured proportions win, and unlisted
            // names count as 1.0. Equal proportions are ordered by a random key, so a forced
            // reselect can pick a different set. Example: fish 3, eel 2 and all others 1, with two
            // slots, picks fish and eel.
            var selected = distinct
                .OrderByDescending(t => Config.NativeSpeciesProportions.TryGetValue(t.Name, out var p) ? p : 1.0)
                .ThenBy(_ => _rng.Next())
                .Take(numToSelect)
                .ToList();
            ActiveNativeSpecies.AddRange(selected);
        }
    }

    /// <summary>Resets the simulation completely, optionally with a custom active template.</summary>
    public void ResetPopulation(CreatureTemplate? template = null, bool reselectNativeSpecies = false)
    {
        // Passing null keeps the current ActiveTemplate. Either way it is revalidated before
        // spawning.
        if (template != null)
        {
            ActiveTemplate = template.Clone();
        }
        SoftBodySanitizer.ValidateAndRelaxPreSpawnMesh(ActiveTemplate);
        if (reselectNativeSpecies)
        {
            SelectActiveNativeSpecies(forceReselect: true);
        }
        else
        {
            SelectActiveNativeSpecies(forceReselect: false);
        }

        // Old creatures and pending births are dropped outright, with no death accounting and no
        // corpse pellets.
        Creatures.Clear();
        _birthQueue.Clear();
        _deathIndices.Clear();
        var freshTracker = new InnovationTracker();
        // A fresh tracker restarts innovation numbering for the new run.
        NeatController = new NeatController(_rng, freshTracker, Config);
        PhaseManager.Reset();
        // The old run's elites, archive, rollback snapshots, season and curriculum stage go too.
        NoveltyEngine.QDGrid.Clear();
        NoveltyEngine.Archive.Clear();
        NoveltyEngine.RollbackManager.Clear();
        NoveltyEngine.PersistenceTracker.Reset();
        EvolutionEngine.RollbackManager.Clear();
        EnvironmentCycles.Reset();
        Curriculum.Reset();
        // Run totals restart at zero. The per-generation counters are cleared by
        // ResetGenerationCounters below.
        TickCount = 0;
        SimulationTime = 0;
        TotalBirths = 0;
        TotalDeaths = 0;
        TotalPredationEvents = 0;
        ResetGenerationCounters();
        // The old run's tree and event log go with it: creature ids restart at 1. The Hall of Fame
        // stays.
        Phylogeny.Records.Clear();
        EventLog.Clear();
        _nextCreatureId = 1;
        // Resetting the rescue time lets a rescue fire immediately in the new run.
        _lastRescueTime = -100.0;
        // Initialize rebuilds the grids, obstacles, food and stimuli and then spawns the fresh
        // population.
        Initialize();
    }

    public void Initialize()
    {
        // The grids are replaced rather than cleared, so world size or cell size changes in Config
        // take effect.
        FoodSpatialGrid = new SpatialHashGrid(Config.WorldWidth, Config.WorldHeight, Config.SpatialGridCellSize, 6144);
        CreatureSpatialGrid = new SpatialHashGrid(Config.WorldWidth, Config.WorldHeight, Config.SpatialGridCellSize, 8192);
        InitializeObstacles();
        // A new spawner and new stimuli discard all existing pellets and environmental state.
        Spawner = new FoodSpawner(_rng, Config);
        Stimuli = new EnvironmentalStimuli(_rng, Config);

        List<Vector2D> playerPositions;
        List<Vector2D> nativePositions;
        // Player and native positions come from one decoupled Poisson-disk pass. Either list may
        // be shorter than requested; the spawn loops then fall back to uniform random positions
        // inside the damping margin.
        DistributedSpawner.GenerateDecoupledSpawnPositions(
            Config.PlayerCreaturesToSpawn,
            Config.NativeCreaturesToSpawn,
            Config.PoissonDiskMinDistance,
            Config.BoundaryDampingMargin,
            Config.WorldWidth,
            Config.WorldHeight,
            _rng,
            out playerPositions,
            out nativePositions,
            Config.PoissonCandidateAttempts,
            Config.PoissonDecayFactor);

        // READ CACHED DETECTOR BIOPHYSICAL GAIT SUBGROUPS
        var activeDetector = ActiveTemplate.CachedLimbDetector as LimbGroupDetector
                             ?? new LimbGroupDetector(ActiveTemplate, Config.AxialLimbSubgroups);
        // The detector is cached on the template, so later Initialize calls reuse it. The spawn
        // helpers below build a new detector each time instead.
        ActiveTemplate.CachedLimbDetector = activeDetector;
        // Network inputs are the environmental sensors plus two per muscle, with at most 32
        // muscles counted. Example: a 40-muscle template gets EnvironmentalSensorCount + 64
        // inputs. The output count is whatever the limb detector expects.
        int inputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, ActiveTemplate.Muscles.Count) * 2;
        int outputCount = activeDetector.ExpectedNeatOutputs;

        // Spawn Player Guided Creatures using active anatomical template
        for (int i = 0; i < Config.PlayerCreaturesToSpawn; i++)
        {
            // Each creature gets its own default CPG sized to the template's muscle count, built
            // with the constant 1.5 and the configured phase gradient.
            var cpg = CPGGenome.CreateDefault(ActiveTemplate.Muscles.Count, 1.5, Config.CPG_PhaseGradient);
            // Cortical seeding is a config switch. Only Initialize honours it;
            // SpawnPlayerCreatures, SpawnNativeCreatures and the rescue path always build minimal
            // genomes.
            var genome = Config.EnableCorticalSeed
                ? NeatGenome.CreateWithCorticalSeed(inputCount, outputCount, _rng, NeatController.Tracker, Config, cpg, Config.CorticalSeedNodeCount)
                : NeatGenome.CreateMinimal(inputCount, outputCount, _rng, NeatController.Tracker, Config, cpg);
            // The fallback position is uniform inside the world shrunk by the damping margin on
            // each side. It is used once the Poisson pass has no point left for this index.
            var pos = i < playerPositions.Count ? playerPositions[i] : new Vector2D(Config.BoundaryDampingMargin + _rng.NextDouble() * (Config.WorldWidth - 2 * Config.BoundaryDampingMargin), Config.BoundaryDampingMargin + _rng.NextDouble() * (Config.WorldHeight - 2 * Config.BoundaryDampingMargin));
            var agent = CreatureAgent.FromTemplate(_nextCreatureId++, ActiveTemplate, genome, pos, Config.InitialEnergy, Config);
            agent.SpeciesId = 3;
            Creatures.Add(agent);
            // Every spawn is recorded in the phylogeny with the genome's parent ids, its lineage,
            // the current generation and a bucket derived from the creature.
            Phylogeny.RecordSpawn(agent.Id, agent.Genome.ParentAId, agent.Genome.ParentBId, agent.Genome.LineageId, PhaseManager.CurrentGeneration, agent.Genome.Fitness, PhylogenyTracker.DetermineBucket(agent), SimulationTime);
            TotalBirths++;
        }

        // Spawn Native Creatures distributed across the active species archetypes
        int nativeCountToSpawn = Config.NativeCreaturesToSpawn;
        if (nativeCountToSpawn > 0)
        {
            // Keeps an existing selection, so a forced reselect done by ResetPopulation is not
            // undone here.
            SelectActiveNativeSpecies();
            
            int spawnedNatives = 0;
            int posIdx = 0;
            int numSpecies = ActiveNativeSpecies.Count;
            // Sums the proportions of the selected species, treating missing or non-positive
            // entries as 1.0. An empty species list leaves the sum at zero, so it is forced to 1.0
            // to keep the divisor positive.
            double sumProp = 0.0;
            for (int i = 0; i < numSpecies; i++)
            {
                double p = (Config.NativeSpeciesProportions.TryGetValue(ActiveNativeSpecies[i].Name, out double v) && v > 0) ? v : 1.0;
                sumProp += p;
            }
            if (sumProp <= 0.0) sumProp = 1.0;

            for (int s = 0; s < numSpecies; s++)
            {
                var archetypeTemplate = ActiveNativeSpecies[s];
                // SpeciesId comes from the list index: index 2 becomes 14, index 3 becomes 15, and
                // any other index maps to index + 1 modulo 16. Index 2 would otherwise give 3, the
                // id this class treats as the player id.
                int speciesId = s switch { 3 => 15, 2 => 14, _ => (s + 1) % 16 };

                double prop = (Config.NativeSpeciesProportions.TryGetValue(archetypeTemplate.Name, out double v) && v > 0) ? v : 1.0;
                // Each species gets its share of the total, rounded, with at least 1 and never
                // more than what remains. The last species takes the whole remainder so the total
                // comes out exact. Example: 20 natives over proportions 2, 1 and 1 give a sum of
                // 4, then 10, 5 and the remaining 5.
                int calculatedCount = Math.Max(1, (int)Math.Round((prop / sumProp) * nativeCountToSpawn));
                int count = s == numSpecies - 1 ? (nativeCountToSpawn - spawnedNatives) : Math.Min(calculatedCount, nativeCountToSpawn - spawnedNatives);

                var nativeLimbDetector = archetypeTemplate.CachedLimbDetector as LimbGroupDetector
                                         ?? new LimbGroupDetector(archetypeTemplate, Config.AxialLimbSubgroups);
                archetypeTemplate.CachedLimbDetector = nativeLimbDetector;
                int nativeInputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, archetypeTemplate.Muscles.Count) * 2;
                int nativeOutputCount = nativeLimbDetector.ExpectedNeatOutputs;

                // The loop stops once nativeCountToSpawn is reached, so the minimum-of-one rule
                // cannot overshoot the total.
                for (int i = 0; i < count && spawnedNatives < nativeCountToSpawn; i++, spawnedNatives++)
                {
                    var nativeCpg = CPGGenome.CreateDefault(archetypeTemplate.Muscles.Count, 1.5, Config.CPG_PhaseGradient);
                    var nativeGenome = Config.EnableCorticalSeed
                        ? NeatGenome.CreateWithCorticalSeed(nativeInputCount, nativeOutputCount, _rng, NeatController.Tracker, Config, nativeCpg, Config.CorticalSeedNodeCount)
                        : NeatGenome.CreateMinimal(nativeInputCount, nativeOutputCount, _rng, NeatController.Tracker, Config, nativeCpg);
                    // posIdx advances only when a Poisson point is used, so natives take that list
                    // in order across all species.
                    var pos = posIdx < nativePositions.Count ? nativePositions[posIdx++] : new Vector2D(Config.BoundaryDampingMargin + _rng.NextDouble() * (Config.WorldWidth - 2 * Config.BoundaryDampingMargin), Config.BoundaryDampingMargin + _rng.NextDouble() * (Config.WorldHeight - 2 * Config.BoundaryDampingMargin));
                    
                    // Natives whose template's first joint has a carnivore mouth start with 30%
                    // more energy. Example: InitialEnergy 100 gives such a native 130.
                    double startingEnergy = (archetypeTemplate.Joints.Count > 0 && archetypeTemplate.Joints[0].MouthType == MouthType.Carnivore) ? Config.InitialEnergy * 1.3 : Config.InitialEnergy;
                    var agent = CreatureAgent.FromTemplate(_nextCreatureId++, archetypeTemplate, nativeGenome, pos, startingEnergy, Config);
                    agent.SpeciesId = speciesId;
                    Creatures.Add(agent);
                    Phylogeny.RecordSpawn(agent.Id, agent.Genome.ParentAId, agent.Genome.ParentBId, agent.Genome.LineageId, PhaseManager.CurrentGeneration, agent.Genome.Fitness, PhylogenyTracker.DetermineBucket(agent), SimulationTime);
                    TotalBirths++;
                }
            }
        }
    }

    /// <summary>Spawns additional player-controlled creatures using the active anatomy template.</summary>
    public void SpawnPlayerCreatures(int count)
    {
        // Non-positive counts do nothing. Unlike Initialize, this builds an uncached detector,
        // always uses a minimal genome, and places creatures beyond the available Poisson points
        // at the world centre.
        if (count <= 0) return;
        var activeDetector = new LimbGroupDetector(ActiveTemplate, Config.AxialLimbSubgroups);
        int inputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, ActiveTemplate.Muscles.Count) * 2;
        int outputCount = activeDetector.ExpectedNeatOutputs;
        // Poisson points are sampled inside the rectangle inset by the damping margin, with no
        // reference to where existing creatures are.
        var newPositions = DistributedSpawner.GeneratePoissonDisk(count, Config.PoissonDiskMinDistance,
            Config.BoundaryDampingMargin, Config.BoundaryDampingMargin, Config.WorldWidth - Config.BoundaryDampingMargin, Config.WorldHeight - Config.BoundaryDampingMargin, _rng);
        for (int i = 0; i < count; i++)
        {
            var cpg = CPGGenome.CreateDefault(ActiveTemplate.Muscles.Count, 1.5, Config.CPG_PhaseGradient);
            var genome = NeatGenome.CreateMinimal(inputCount, outputCount, _rng, NeatController.Tracker, Config, cpg);
            var pos = i < newPositions.Count ? newPositions[i] : new Evolution.Physics2D.Vector2D(Config.WorldWidth * 0.5, Config.WorldHeight * 0.5);
            var agent = CreatureAgent.FromTemplate(_nextCreatureId++, ActiveTemplate, genome, pos, Config.InitialEnergy, Config);
            agent.SpeciesId = 3;
            Creatures.Add(agent);
            Phylogeny.RecordSpawn(agent.Id, agent.Genome.ParentAId, agent.Genome.ParentBId, agent.Genome.LineageId, PhaseManager.CurrentGeneration, agent.Genome.Fitness, PhylogenyTracker.DetermineBucket(agent), SimulationTime);
            TotalBirths++;
        }
    }

    /// <summary>Spawns additional native creatures, picking a random active species for each.</summary>
    public void SpawnNativeCreatures(int count)
    {
        if (count <= 0) return;
        // Makes sure a species selection exists. If none can be made, the call returns without
        // spawning.
        SelectActiveNativeSpecies();
        if (ActiveNativeSpecies.Count == 0) return;
        var newPositions = DistributedSpawner.GeneratePoissonDisk(count, Config.PoissonDiskMinDistance,
            Config.BoundaryDampingMargin, Config.BoundaryDampingMargin, Config.WorldWidth - Config.BoundaryDampingMargin, Config.WorldHeight - Config.BoundaryDampingMargin, _rng);
        for (int i = 0; i < count; i++)
        {
            // Each creature draws its species uniformly at random, ignoring configured
            // proportions. The index-to-SpeciesId mapping matches Initialize.
            int archetypeIndex = _rng.Next(ActiveNativeSpecies.Count);
            var archetypeTemplate = ActiveNativeSpecies[archetypeIndex];
            int speciesId = archetypeIndex switch { 3 => 15, 2 => 14, _ => (archetypeIndex + 1) % 16 };

            var activeDetector = new LimbGroupDetector(archetypeTemplate, Config.AxialLimbSubgroups);
            int inputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, archetypeTemplate.Muscles.Count) * 2;
            int outputCount = activeDetector.ExpectedNeatOutputs;
            var cpg = CPGGenome.CreateDefault(archetypeTemplate.Muscles.Count, 1.5, Config.CPG_PhaseGradient);
            var genome = NeatGenome.CreateMinimal(inputCount, outputCount, _rng, NeatController.Tracker, Config, cpg);
            var pos = i < newPositions.Count ? newPositions[i] : new Evolution.Physics2D.Vector2D(Config.WorldWidth * 0.5, Config.WorldHeight * 0.5);
            // Natives spawned here start with plain InitialEnergy, without the carnivore bonus
            // that Initialize gives.
            var agent = CreatureAgent.FromTemplate(_nextCreatureId++, archetypeTemplate, genome, pos, Config.InitialEnergy, Config);
            agent.SpeciesId = speciesId;
            Creatures.Add(agent);
            Phylogeny.RecordSpawn(agent.Id, agent.Genome.ParentAId, agent.Genome.ParentBId, agent.Genome.LineageId, PhaseManager.CurrentGeneration, agent.Genome.Fitness, PhylogenyTracker.DetermineBucket(agent), SimulationTime);
            TotalBirths++;
        }
    }

    /// <summary>Spawns a localized cluster of food pellets near a specified position.</summary>
    public void SpawnFoodCluster(Evolution.Physics2D.Vector2D center, int count = 12)
    {
        // Pellets land uniformly in an 80-by-80 square centred on the point. Each is phytoplankton
        // with the configured energy, appended directly to the pellet list.
        for (int i = 0; i < count; i++)
        {
            var offset = new Evolution.Physics2D.Vector2D((_rng.NextDouble() - 0.5) * 80, (_rng.NextDouble() - 0.5) * 80);
            Spawner.Pellets.Add(new FoodPellet(center + offset, Config.FoodEnergy, FoodType.Phytoplankton));
        }
    }

    /// <summary>
    /// Advances one tick using the configured DeltaTime.
    /// </summary>
    public void Step() => Step(Config.DeltaTime);

    /// <summary>
    /// Advances the world by dt seconds. Grids are rebuilt from start-of-tick positions, then the
    /// environment and disruption events update; a due epoch turnover ends the tick early.
    /// Otherwise food spawns, creatures think and move, and the interaction handlers run before the
    /// dead are culled.
    /// </summary>
    public void Step(double dt)
    {
        if (IsPaused) return;

        // The grids index pellets and living creatures by list position. They are only accurate
        // until the lists change, which is why later handlers bounds-check the indices they get
        // back.
        RebuildSpatialGrids();

        // Environment updates
        Stimuli.Update(dt, Config);
        Stimuli.ApplyHazardInteractions(Creatures, dt);
        EnvironmentCycles.Step(dt, Config);
        DiversityTracker.Step(Creatures, Config, _rng);

        // Check and trigger catastrophes
        DisruptionEvents.Step(this, Config, _rng);

        // Throttle live bucket counting and species transition checks every DiversitySampleIntervalTicks
        if (TickCount % Config.DiversitySampleIntervalTicks == 0)
        {
            // The bucket census runs every DiversitySampleIntervalTicks ticks, including tick 0,
            // and counts each living creature once under its phylogeny bucket.
            _currentBucketCounts.Clear();
            int aliveCount = 0;
            for (int i = 0; i < Creatures.Count; i++)
            {
                var c = Creatures[i];
                if (!c.IsAlive) continue;
                aliveCount++;
                string key = PhylogenyTracker.DetermineBucket(c);
                _currentBucketCounts[key] = _currentBucketCounts.TryGetValue(key, out int cv) ? cv + 1 : 1;
            }

            EventLog.CheckSpeciesTransitions(_currentBucketCounts, _previousBucketCounts, SimulationTime);

            // Update physical sliding window state with live bucket counts
            _previousBucketCounts.Clear();
            // The previous counts become a copy of the current ones, ready for the next
            // comparison.
            foreach (var kv in _currentBucketCounts)
            {
                _previousBucketCounts[kv.Key] = kv.Value;
            }

            // Check all-time highs (throttled)
            EventLog.CheckAllTimeHighs(aliveCount, _currentBucketCounts.Count, SimulationTime);
        }

        // Check phase transition
        if (PhaseManager.Update(dt))
        {
            // When the phase manager reports the end of the epoch, the whole turnover runs and the
            // tick stops here. No food spawns, no creature moves, and TickCount and SimulationTime
            // are not advanced for this call.
            ExecuteEpochTransition();
            JustCompletedEpoch = true;
            return;
        }

        // Apply environmental seasonal nutrient multiplier and catastrophic disruption supply cuts
        double currentNutrientMultiplier = EnvironmentCycles.NutrientMultiplier;
        if (DisruptionEvents.ActiveEvent == DisruptionEventType.BiomeCollapse)
        {
            // A biome collapse halves the seasonal nutrient multiplier. Example: a season
            // multiplier of 0.8 reaches the spawner as 0.4.
            currentNutrientMultiplier *= 0.50;
        }
        Spawner.SpawnStep(Config, AliveCount(), currentNutrientMultiplier);

        // Update each creature's brain and physics (hybrid dual-path scheduler: single-thread fast-path for <= 16 creatures)
        bool useSingleThreaded = Environment.ProcessorCount <= 1 || Creatures.Count <= 16;
        if (useSingleThreaded)
        {
            int count = Creatures.Count;
            for (int idx = 0; idx < count; idx++)
            {
                var c = Creatures[idx];
                if (!c.IsAlive) continue;

                var centroid = c.GetCentroid();
                // The local water current is the stimuli field, plus the inward boundary push,
                // plus the velocity of every upwelling zone containing the centroid. Overlapping
                // zones add up.
                var localCurrent = Stimuli.GetCurrentAt(centroid, SimulationTime, Config);

                // Add boundary damping and upwelling current zones to local current
                localCurrent += ComputeBoundaryDampingCurrent(centroid);
                for (int zoneIdx = 0; zoneIdx < Spawner.UpwellingZones.Count; zoneIdx++)
                {
                    if (Spawner.UpwellingZones[zoneIdx].Contains(centroid))
                    {
                        localCurrent += Spawner.UpwellingZones[zoneIdx].CurrentVelocity;
                    }
                }

                // The neural update reads food and other creatures through the grids built at the
                // start of the tick. Physics then integrates the body, and the sanitizer runs on
                // the result.
                c.UpdateNeuralMotor(Spawner.Pellets, Creatures, Spawner.UpwellingZones, Obstacles, localCurrent, dt, Config, FoodSpatialGrid, CreatureSpatialGrid, EnvironmentCycles.LightLevel);
                CreatureAgentLocomotionIntegration.StepPhysics(c, Obstacles, dt, Config, localCurrent, AdvancedHydrodynamics);
                SoftBodySanitizer.SanitizeCreature(c);
            }
        }
        else
        {
            // Parallel path: each creature is handed to its own iteration, and the body mirrors
            // the serial loop.
            Parallel.For(0, Creatures.Count, _parallelOptions, i =>
            {
                var c = Creatures[i];
                if (!c.IsAlive) return;

                var centroid = c.GetCentroid();
                var localCurrent = Stimuli.GetCurrentAt(centroid, SimulationTime, Config);

                // Add boundary damping and upwelling current zones to local current
                localCurrent += ComputeBoundaryDampingCurrent(centroid);
                for (int zoneIdx = 0; zoneIdx < Spawner.UpwellingZones.Count; zoneIdx++)
                {
                    if (Spawner.UpwellingZones[zoneIdx].Contains(centroid))
                    {
                        localCurrent += Spawner.UpwellingZones[zoneIdx].CurrentVelocity;
                    }
                }

                c.UpdateNeuralMotor(Spawner.Pellets, Creatures, Spawner.UpwellingZones, Obstacles, localCurrent, dt, Config, FoodSpatialGrid, CreatureSpatialGrid, EnvironmentCycles.LightLevel);
                CreatureAgentLocomotionIntegration.StepPhysics(c, Obstacles, dt, Config, localCurrent, AdvancedHydrodynamics);
                SoftBodySanitizer.SanitizeCreature(c);
            });
        }

        // Particle systems advance after all bodies have moved.
        Dismemberment.UpdateParticles(dt, Config.LinearDamping);
        Particles.Update(dt, Config.LinearDamping);

        // Update Meat Pellet Decay
        for (int p = 0; p < Spawner.Pellets.Count; p++)
        {
            // Only meat pellets age. Once the timer reaches the pellet's MaxDecayTime, the pellet
            // is marked consumed, which drops it from the grid next tick and frees it for reuse by
            // HandleDeaths.
            var pellet = Spawner.Pellets[p];
            if (!pellet.IsConsumed && pellet.Type == FoodType.Meat)
            {
                pellet.DecayTimer += dt;
                if (pellet.DecayTimer >= pellet.MaxDecayTime)
                {
                    pellet.IsConsumed = true;
                }
            }
        }

        // The interactions run in a fixed order: feeding, then predation, then live mating, all
        // against this tick's grids.
        HandleFeedingWithGrid();
        HandlePredation();
        HandleLiveMatingBonds(dt);

        // Update metabolism
        for (int i = 0; i < Creatures.Count; i++)
        {
            // Metabolism runs after this tick's feeding and predation. The thermal multiplier is
            // the product of local stimuli heat, the season, the biome and any disruption, and dt
            // itself is scaled by the disruption's metabolic multiplier.
            var c = Creatures[i];
            if (!c.IsAlive) continue;
            var biome = BiomeManager.GetBiomeAt(c.GetCentroid(), Config);
            double biomeMult = BiomeManager.GetThermalMetabolicMultiplier(biome);
            double thermalMult = Stimuli.GetThermalMultiplierAt(c.GetCentroid()) * EnvironmentCycles.ThermalMetabolicMultiplier * biomeMult * DisruptionEvents.ThermalMultiplier;
            c.UpdateMetabolism(dt * DisruptionEvents.MetabolicMultiplier, Config, thermalMult);
        }

        // Reproduction runs before HandleDeaths, so fission parents marked dead here are culled
        // and turned into meat in the same tick.
        HandleAsexualReproduction(dt);
        HandleDeaths();

        // Rescue uses the living count after the dead have been removed.
        if (AliveCount() < Config.MinPopulation)
        {
            HandleEcologicalRescue();
        }

        // The hard clamp runs last, so every living joint ends the tick inside the inset world
        // bounds.
        ClampToWorldBounds();

        // Every 180 ticks, including tick 0 when creatures exist, living genomes are respeciated
        // and adjusted fitness is recomputed.
        if (TickCount % 180 == 0 && Creatures.Count > 0)
        {
            _aliveGenomesBuffer.Clear();
            for (int i = 0; i < Creatures.Count; i++)
            {
                if (Creatures[i].IsAlive) _aliveGenomesBuffer.Add(Creatures[i].Genome);
            }
            NeatController.Speciate(_aliveGenomesBuffer, Config);
            NeatController.ComputeAdjustedFitness();
        }

        // Stagnation is updated every 360 ticks, skipping tick 0.
        if (TickCount % 360 == 0 && TickCount > 0)
        {
            NeatController.UpdateStagnation(Config);
        }

        TickCount++;
        SimulationTime += dt;
    }

    /// <summary>
    /// Clears both grids and inserts unconsumed pellets and living creatures under their list
    /// indices, creatures at their centroids. Step calls this first, so every query in the tick
    /// sees start-of-tick positions.
    /// </summary>
    public void RebuildSpatialGrids()
    {
        FoodSpatialGrid.Clear();
        for (int i = 0; i < Spawner.Pellets.Count; i++)
        {
            if (!Spawner.Pellets[i].IsConsumed)
            {
                FoodSpatialGrid.Insert(i, Spawner.Pellets[i].Position);
            }
        }

        CreatureSpatialGrid.Clear();
        for (int i = 0; i < Creatures.Count; i++)
        {
            var c = Creatures[i];
            if (c.IsAlive)
            {
                CreatureSpatialGrid.Insert(i, c.GetCentroid());
            }
        }
    }

    /// <summary>Computes smooth restorative damping velocities when organisms stray into arena safety margins.</summary>
    private Evolution.Physics2D.Vector2D ComputeBoundaryDampingCurrent(Evolution.Physics2D.Vector2D pos)
    {
        // The push rises linearly from zero at the inner edge of the margin to
        // BoundaryDampingMaxSpeed at the wall, pointing inward. Example: margin 100 and maximum 50
        // with X at 25 give cx = 50 × (1 − 0.25) = 37.5. Each axis is handled on its own, so
        // corners get both components, and positions past the wall get more than the maximum.
        double margin = Config.BoundaryDampingMargin;
        double maxForce = Config.BoundaryDampingMaxSpeed;

        double cx = 0;
        double cy = 0;

        // Horizontal restorative forces
        if (pos.X < margin)
        {
            // Left region restorative pull (positive X)
            cx = maxForce * (1.0 - pos.X / margin);
        }
        else if (pos.X > Config.WorldWidth - margin)
        {
            // Right region restorative pull (negative X)
            cx = -maxForce * (1.0 - (Config.WorldWidth - pos.X) / margin);
        }

        // Vertical restorative forces
        if (pos.Y < margin)
        {
            // Top region restorative pull (positive Y)
            cy = maxForce * (1.0 - pos.Y / margin);
        }
        else if (pos.Y > Config.WorldHeight - margin)
        {
            // Bottom region restorative pull (negative Y)
            cy = -maxForce * (1.0 - (Config.WorldHeight - pos.Y) / margin);
        }

        return new Evolution.Physics2D.Vector2D(cx, cy);
    }

    /// <summary>Executes epoch selection, rebuilds next generation, and clears food/resources.</summary>
    public void ExecuteEpochTransition()
    {
        // Keep audio stream playing during heavy execution
        AudioManager.KeepAlive();

        PhaseManager.SetPhase(EpochPhase.Evaluating);

        // Totals and averages below divide by the full list count, which includes any creature
        // marked dead since the last cull.
        int totalCount = Creatures.Count;
        int alive = AliveCount();
        int speciesCount = SpeciesCount();

        // Update diversity snapshot before reproduction
        DiversityTracker.UpdateMetrics(Creatures, Config, _rng);

        // Compute Research Metrics
        double fitnessVariance = 0.0;
        double avgThrust = 0.0;
        double avgCoherence = 0.0;
        double avgExp = 0.0;

        int wormCount = 0, radialCount = 0, fishCount = 0;

        double wormDisp = 0.0;
        double wormThrust = 0.0;
        double wormCoherence = 0.0;

        double radialDisp = 0.0;
        double radialThrust = 0.0;
        double radialCoherence = 0.0;

        double fishDisp = 0.0;
        double fishThrust = 0.0;
        double fishCoherence = 0.0;

        int herbivoreCount = 0, carnivoreCount = 0;

        int pelagicCount = 0, reefCount = 0, abyssalCount = 0, kelpCount = 0;
        double biomassSum = 0.0;

        // 1. Mean genomic fitness for per-capita normalization
        double rawFitnessSum = 0.0;
        // The first pass finds the mean fitness. The second pass uses it for a population
        // variance, divided by N rather than N − 1.
        for (int i = 0; i < totalCount; i++)
        {
            rawFitnessSum += Creatures[i].Genome.Fitness;
        }
        double meanRawFitness = totalCount > 0 ? (rawFitnessSum / totalCount) : 0.0;

        for (int i = 0; i < totalCount; i++)
        {
            var c = Creatures[i];
            double fit = c.Genome.Fitness;
            double diff = fit - meanRawFitness;
            fitnessVariance += diff * diff;
            avgThrust += c.Exploration.InstantaneousThrustEfficiency;
            // Creatures without a CPG count as fully coherent, 1.0.
            double coh = c.CPG?.ComputeKuramotoOrderParameter() ?? 1.0;
            avgCoherence += coh;
            avgExp += c.Exploration.TotalExperimentsInitiated;

            biomassSum += c.Metabolism.Energy;
            // Per-creature work and basal totals are added to the generation sums, on top of what
            // HandleDeaths already added for creatures that died.
            TotalMechanicalWorkThisGeneration += c.Metabolism.TotalMechanicalWork;
            TotalBasalEnergyBurnedThisGeneration += c.Metabolism.TotalBasalEnergyBurned;

            if (c.Mouth.Type == MouthType.Herbivore) herbivoreCount++;
            else if (c.Mouth.Type == MouthType.Carnivore) carnivoreCount++;

            var biome = BiomeManager.GetBiomeAt(c.GetCentroid(), Config);
            switch (biome)
            {
                case BiomeType.PelagicOpenWater: pelagicCount++; break;
                case BiomeType.CoralReef: reefCount++; break;
                case BiomeType.AbyssalTrench: abyssalCount++; break;
                case BiomeType.KelpForest: kelpCount++; break;
            }

            double dist = Evolution.Physics2D.Vector2D.Distance(c.SpawnPosition, c.GetCentroid());
            // Archetypes are tested in the order worm, radial, fish. A creature matching both the
            // worm and radial tests counts as worm, and anything unmatched counts as fish.
            if (IsWormOrEelArchetype(c)) 
            {
                wormCount++;
                wormDisp += dist;
                wormThrust += c.Exploration.InstantaneousThrustEfficiency;
                wormCoherence += coh;
            }
            else if (IsRadialArchetype(c)) 
            {
                radialCount++;
                radialDisp += dist;
                radialThrust += c.Exploration.InstantaneousThrustEfficiency;
                radialCoherence += coh;
            }
            else 
            {
                fishCount++;
                fishDisp += dist;
                fishThrust += c.Exploration.InstantaneousThrustEfficiency;
                fishCoherence += coh;
            }
        }

        // An empty population gives zeros for these averages, while coherence defaults to 1.0.
        double avgEnergyPerCapita = totalCount > 0 ? (biomassSum / totalCount) : 0.0;
        double avgMechWorkPerCapita = totalCount > 0 ? (TotalMechanicalWorkThisGeneration / totalCount) : 0.0;
        double avgBasalPerCapita = totalCount > 0 ? (TotalBasalEnergyBurnedThisGeneration / totalCount) : 0.0;

        double fitnessStdDev = totalCount > 0 ? Math.Sqrt(fitnessVariance / totalCount) : 0.0;
        avgThrust /= Math.Max(1.0, totalCount);
        avgCoherence = totalCount > 0 ? avgCoherence / totalCount : 1.0;
        // Generation duration is EpochTimer divided by 60, with a floor of 1/60. Experiments per
        // creature are divided by it.
        double genDuration = Math.Max(1.0 / 60.0, PhaseManager.EpochTimer / 60.0);
        double avgExpPerMin = totalCount > 0 && genDuration > 0 ? (avgExp / totalCount) / genDuration : 0.0;

        double wormAvgDisp = wormCount > 0 ? wormDisp / wormCount : 0.0;
        double wormEff = wormCount > 0 ? wormThrust / wormCount : 0.0;
        double wormCoh = wormCount > 0 ? wormCoherence / wormCount : 1.0;

        double fishAvgDisp = fishCount > 0 ? fishDisp / fishCount : 0.0;
        double fishEff = fishCount > 0 ? fishThrust / fishCount : 0.0;
        double fishCoh = fishCount > 0 ? fishCoherence / fishCount : 1.0;

        double radialAvgDisp = radialCount > 0 ? radialDisp / radialCount : 0.0;
        double radialEff = radialCount > 0 ? radialThrust / radialCount : 0.0;
        double radialCoh = radialCount > 0 ? radialCoherence / radialCount : 1.0;

        // A second pass gives each archetype's displacement standard deviation around that
        // archetype's own mean.
        double wormVariance = 0.0;
        double fishVariance = 0.0;
        double radialVariance = 0.0;
        for (int i = 0; i < totalCount; i++)
        {
            var c = Creatures[i];
            double dist = Evolution.Physics2D.Vector2D.Distance(c.SpawnPosition, c.GetCentroid());
            if (IsWormOrEelArchetype(c))
            {
                double d = dist - wormAvgDisp;
                wormVariance += d * d;
            }
            else if (IsRadialArchetype(c))
            {
                double d = dist - radialAvgDisp;
                radialVariance += d * d;
            }
            else
            {
                double d = dist - fishAvgDisp;
                fishVariance += d * d;
            }
        }
        double wormStdDev = wormCount > 0 ? Math.Sqrt(wormVariance / wormCount) : 0.0;
        double fishStdDev = fishCount > 0 ? Math.Sqrt(fishVariance / fishCount) : 0.0;
        double radialStdDev = radialCount > 0 ? Math.Sqrt(radialVariance / radialCount) : 0.0;

        // Adaptive Curriculum Promotion
        double elitePctRadius = 0.0;
        // The curriculum input is one tenth of the median forward speed; with an even count, the
        // upper middle value is used. Example: speeds 1, 2, 3 and 4 give index 2, value 3, radius
        // 0.3. Fitness variance is passed as the squared standard deviation.
        if (Creatures.Count > 0)
        {
            _speedBuffer.Clear();
            for (int i = 0; i < Creatures.Count; i++) _speedBuffer.Add(Creatures[i].Behavior.AverageForwardSpeed);
            _speedBuffer.Sort();
            int pct50Idx = _speedBuffer.Count / 2;
            elitePctRadius = _speedBuffer[pct50Idx] * 0.1;
        }
        Curriculum.UpdateStage(PhaseManager.CurrentGeneration, elitePctRadius, fitnessStdDev * fitnessStdDev, Config);

        // 1. Hall of Fame Records
        foreach (var c in Creatures)
        {
            // Every creature is offered to the Hall of Fame, and each new record is logged with a
            // sound.
            if (Phylogeny.CheckAndUpdateHallOfFame(c, PhaseManager.CurrentGeneration, Repository))
            {
                EventLog.LogHallOfFameRecord(PhylogenyTracker.DetermineBucket(c), c.Id, c.Genome.Fitness, SimulationTime);
                AudioManager.Play(SoundEffectType.HallOfFameRecord, Config, SimulationTime);
            }
        }

        AudioManager.KeepAlive();

        // Hands the creatures, template, tracker, phylogeny, species list and bond buffer to the
        // novelty engine, which returns best and mean fitness. The bond buffer is read here,
        // before ResetGenerationCounters zeroes its count.
        NoveltyEngine.EvolveNoveltyEpoch(Creatures, NeatController.Tracker, ActiveTemplate, PhaseManager.EpochDurationSeconds, Config, out double epochBest, out double epochMean, Curriculum.CurrentStage, PhaseManager.CurrentGeneration, Repository, Phylogeny, ActiveNativeSpecies, LiveMatingBondsBuffer, LiveMatingBondsCount);

        AudioManager.KeepAlive();

        MatingEventsThisGeneration += NoveltyEngine.LastEpochMatingEvents;
        DiffusionSelectionsThisGeneration += NoveltyEngine.LastEpochDiffusionSelections;

        // Every creature in the list after the novelty epoch is recorded again under the current
        // generation.
        foreach (var c in Creatures)
        {
            Phylogeny.RecordSpawn(c.Id, c.Genome.ParentAId, c.Genome.ParentBId, c.Genome.LineageId, PhaseManager.CurrentGeneration, c.Genome.Fitness, PhylogenyTracker.DetermineBucket(c), SimulationTime);
        }

        // Clear current food and spawn fresh food logically strided across submerged interior coordinates:
        double edgeMargin = Config.BoundaryDampingMargin;
        // Food resets to a jittered grid of MaxFoodCount points inside the margin. The pellet list
        // is grown or trimmed to match, so leftover meat and extra pellets from the old epoch are
        // discarded.
        var jitteredFood = DistributedSpawner.GenerateJitteredGrid(
            Config.MaxFoodCount,
            edgeMargin, edgeMargin,
            Config.WorldWidth - edgeMargin, Config.WorldHeight - edgeMargin,
            _rng);

        // Maintain pooled metadata object allocations:
        while (Spawner.Pellets.Count < jitteredFood.Count)
        {
            Spawner.Pellets.Add(new FoodPellet(Evolution.Physics2D.Vector2D.Zero, Config.FoodEnergy, FoodType.Phytoplankton));
        }
        if (Spawner.Pellets.Count > jitteredFood.Count)
        {
            Spawner.Pellets.RemoveRange(jitteredFood.Count, Spawner.Pellets.Count - jitteredFood.Count);
        }

        // Reset and localize active buffers
        for (int i = 0; i < jitteredFood.Count; i++)
        {
            // Every kept pellet is overwritten as fresh phytoplankton with full energy and no
            // decay.
            Spawner.Pellets[i].Position = jitteredFood[i];
            Spawner.Pellets[i].Energy = Config.FoodEnergy;
            Spawner.Pellets[i].IsConsumed = false;
            Spawner.Pellets[i].Type = FoodType.Phytoplankton;
            Spawner.Pellets[i].DecayTimer = 0.0;
        }

        AudioManager.KeepAlive();

        // Compute ecological carryover alteration bonuses from the concluded epoch
        double huntSuccess = TotalHuntingPursuitsThisGeneration > 0 ? Math.Clamp((double)TotalSuccessfulBitesThisGeneration / TotalHuntingPursuitsThisGeneration, 0.0, 1.0) : 0.0;
        double evasionSuccess = TotalThreatEncountersThisGeneration > 0 ? Math.Clamp((double)TotalSuccessfulEvasionsThisGeneration / TotalThreatEncountersThisGeneration, 0.0, 1.0) : 1.0;
        int qdCoverageLevel = NoveltyEngine.QDGrid.FilledNichesCount;

        double minDeathEnergies = 0.0;
        double maxDeathEnergies = 0.0;
        double medianDeathEnergies = 0.0;
        // The median is the middle value for odd counts and the mean of the two middle values for
        // even counts. Example: 1, 3, 5 and 7 give (3 + 5) / 2 = 4.
        if (_deathEnergiesThisGeneration.Count > 0)
        {
            _deathEnergiesThisGeneration.Sort();
            minDeathEnergies = _deathEnergiesThisGeneration[0];
            maxDeathEnergies = _deathEnergiesThisGeneration[^1];
            int idx = _deathEnergiesThisGeneration.Count / 2;
            medianDeathEnergies = (_deathEnergiesThisGeneration.Count % 2 == 0)
                ? (_deathEnergiesThisGeneration[idx - 1] + _deathEnergiesThisGeneration[idx]) * 0.5
                : _deathEnergiesThisGeneration[idx];
        }

        // Biomass per diet divides the generation's gains by the current number of creatures with
        // that mouth type, not by how many of them fed.
        double avgBiomassPerHerbivore = herbivoreCount > 0 ? TotalBiomassGainedHerbivoresThisGeneration / herbivoreCount : 0.0;
        double avgBiomassPerCarnivore = carnivoreCount > 0 ? TotalBiomassGainedCarnivoresThisGeneration / carnivoreCount : 0.0;

        double avgLifespanTicksPlayerThisGen = TotalDeathsPlayerThisGen > 0 ? TotalLifespanTicksPlayerThisGen / TotalDeathsPlayerThisGen : 0.0;
        double avgLifespanTicksNativeThisGen = TotalDeathsNativeThisGen > 0 ? TotalLifespanTicksNativeThisGen / TotalDeathsNativeThisGen : 0.0;
        double avgBurnRatePerMusclePlayerThisGen = BurnRateSamplesPlayerThisGen > 0 ? TotalBurnRatePerMusclePlayerThisGen / BurnRateSamplesPlayerThisGen : 0.0;
        double avgBurnRatePerMuscleNativeThisGen = BurnRateSamplesNativeThisGen > 0 ? TotalBurnRatePerMuscleNativeThisGen / BurnRateSamplesNativeThisGen : 0.0;

        // All metrics go to the phase manager in one call. The counters are read here, before the
        // reset below zeroes them.
        PhaseManager.FinalizeEpoch(epochBest, epochMean,
            alive, speciesCount, SimulationTime,
            DiversityTracker.CurrentMeanDiversity,
            DisruptionEvents.IsDisruptionActive, DisruptionEvents.ActiveEvent.ToString(),
            fitnessStdDev, avgThrust, avgCoherence, avgExpPerMin,
            wormAvgDisp, wormStdDev, fishAvgDisp, fishStdDev, radialAvgDisp, radialStdDev,
            wormEff, fishEff, radialEff,
            wormCoh, fishCoh, radialCoh,
            MatingEventsThisGeneration, BuddingEventsThisGeneration, FissionEventsThisGeneration, DiffusionSelectionsThisGeneration,
            TotalPelletsConsumedThisGeneration, TotalBiomassGainedThisGeneration,
            avgEnergyPerCapita, avgMechWorkPerCapita, avgBasalPerCapita,
            PredationEventsThisGeneration, TotalBitesInflictedThisGeneration, TotalAmputationsThisGeneration, TotalPredatoryEnergyGainedThisGeneration,
            herbivoreCount, carnivoreCount,
            pelagicCount, reefCount, abyssalCount, kelpCount,
            huntSuccess, evasionSuccess,
            TotalHuntingPursuitsThisGeneration, TotalThreatEncountersThisGeneration, TotalSuccessfulEvasionsThisGeneration,
            qdCoverageLevel, TotalPredationEvents,
            medianDeathEnergies, minDeathEnergies, maxDeathEnergies,
            DeathsFromStarvationThisGeneration, DeathsFromPredationThisGeneration, DeathsFromOldAgeThisGeneration,
            avgBiomassPerHerbivore, avgBiomassPerCarnivore,
            DeathsFromStarvationPlayerThisGen, DeathsFromStarvationNativeThisGen,
            DeathsFromPredationPlayerThisGen, DeathsFromPredationNativeThisGen,
            DeathsFromOldAgePlayerThisGen, DeathsFromOldAgeNativeThisGen,
            avgLifespanTicksPlayerThisGen, avgLifespanTicksNativeThisGen,
            avgBurnRatePerMusclePlayerThisGen, avgBurnRatePerMuscleNativeThisGen);

        ResetGenerationCounters();
    }

    /// <summary>
    /// Zeroes the per-generation counters, at each epoch turnover and when the population is reset.
    /// </summary>
    private void ResetGenerationCounters()
    {
        // Reset generation event counters
        MatingEventsThisGeneration = 0;
        BuddingEventsThisGeneration = 0;
        FissionEventsThisGeneration = 0;
        DiffusionSelectionsThisGeneration = 0;
        TotalHuntingPursuitsThisGeneration = 0;
        TotalSuccessfulBitesThisGeneration = 0;
        TotalThreatEncountersThisGeneration = 0;
        TotalSuccessfulEvasionsThisGeneration = 0;
        TotalMeatPelletsSpawnedThisGeneration = 0;
        TotalMeatPelletsConsumedThisGeneration = 0;
        TotalScavengingEventsThisGeneration = 0;
        TotalPelletsConsumedThisGeneration = 0;
        TotalBiomassGainedThisGeneration = 0.0;
        TotalMechanicalWorkThisGeneration = 0.0;
        TotalBasalEnergyBurnedThisGeneration = 0.0;
        TotalBitesInflictedThisGeneration = 0;
        TotalPredatoryEnergyGainedThisGeneration = 0.0;
        TotalAmputationsThisGeneration = 0;
        PredationEventsThisGeneration = 0;
        TotalBiomassGainedHerbivoresThisGeneration = 0.0;
        TotalBiomassGainedCarnivoresThisGeneration = 0.0;
        DeathsFromStarvationThisGeneration = 0;
        DeathsFromPredationThisGeneration = 0;
        DeathsFromOldAgeThisGeneration = 0;
        DeathsFromStarvationPlayerThisGen = 0;
        DeathsFromStarvationNativeThisGen = 0;
        DeathsFromPredationPlayerThisGen = 0;
        DeathsFromPredationNativeThisGen = 0;
        DeathsFromOldAgePlayerThisGen = 0;
        DeathsFromOldAgeNativeThisGen = 0;
        TotalLifespanTicksPlayerThisGen = 0.0;
        TotalDeathsPlayerThisGen = 0;
        TotalLifespanTicksNativeThisGen = 0.0;
        TotalDeathsNativeThisGen = 0;
        TotalBurnRatePerMusclePlayerThisGen = 0.0;
        BurnRateSamplesPlayerThisGen = 0;
        TotalBurnRatePerMuscleNativeThisGen = 0.0;
        BurnRateSamplesNativeThisGen = 0;
        _deathEnergiesThisGeneration.Clear();
        // Bond storage is cleared only after the novelty engine has read it at the turnover.
        LiveMatingBondsCount = 0;
        LiveMatingBondsFormedThisGeneration = 0;
    }

    /// <summary>
    /// Works in two passes. First, each living creature eats every diet-matching pellet within its
    /// mouth's feed radius. Second, each uneaten dismemberment particle goes to the first nearby
    /// living creature whose mouth reaches it. Creatures earlier in the list get first pick, and
    /// one creature can eat several pellets in a tick.
    /// </summary>
    private void HandleFeedingWithGrid()
    {
        // 1. Creature mouth feeding located in control-flow branch (no delegate allocation)
        int creatureCount = Creatures.Count;
        for (int c_idx = 0; c_idx < creatureCount; c_idx++)
        {
            var creature = Creatures[c_idx];
            if (!creature.IsAlive) continue;
            var mouthPos = creature.Mouth.AttachedJoint.Position;
            double feedRad = creature.Mouth.FeedRadius;

            int found = FoodSpatialGrid.QueryRadius(mouthPos, feedRad, _spatialQueryBuffer);

            bool isHerbivore = creature.Mouth.Type == MouthType.Herbivore;
            bool isCarnivore = creature.Mouth.Type == MouthType.Carnivore;

            for (int i = 0; i < found; i++)
            {
                int idx = _spatialQueryBuffer[i];
                // Grid indices come from the rebuild at the start of the tick, so any index past
                // the current list end is skipped.
                if (idx >= Spawner.Pellets.Count) continue;
                var pellet = Spawner.Pellets[idx];
                if (pellet.IsConsumed) continue;

                // Diet compliance filter verification
                bool dietMatch = (isHerbivore && pellet.Type == FoodType.Phytoplankton) ||
                                 (isCarnivore && pellet.Type == FoodType.Meat);

                // Herbivores eat only phytoplankton and carnivores only meat; any other mouth type
                // eats no pellets.
                if (!dietMatch) continue;

                // Absorb nutritional energy
                creature.Metabolism.GainEnergy(pellet.Energy, isCarnivore);
                // Both the energy gained and the biomass totals use the pellet's full energy.
                // Marking the pellet consumed stops any later creature from eating it this tick.
                pellet.IsConsumed = true;
                TotalPelletsConsumedThisGeneration++;
                TotalBiomassGainedThisGeneration += pellet.Energy;
                
                if (isHerbivore)
                {
                    TotalBiomassGainedHerbivoresThisGeneration += pellet.Energy;
                }
                else if (isCarnivore)
                {
                    // Meat eaten from pellets counts as scavenging and puts the creature into the
                    // Scavenging state.
                    creature.TotalMeatConsumed++;
                    TotalMeatPelletsConsumedThisGeneration++;
                    TotalScavengingEventsThisGeneration++;
                    TotalBiomassGainedCarnivoresThisGeneration += pellet.Energy;
                    TotalPredatoryEnergyGainedThisGeneration += pellet.Energy;
                    creature.CurrentState = AgentBehaviorState.Scavenging;
                }
            }
        }

        // 2. Severed organic biomass particles consumption
        int particleCount = Dismemberment.ActiveParticles.Count;
        if (particleCount > 0)
        {
            // Nearby creature indices for particle lookups go into a 16-entry stack buffer, reused
            // for every particle.
            Span<int> nearbyCreatureIndices = stackalloc int[16];

            for (int p_idx = 0; p_idx < particleCount; p_idx++)
            {
                var p = Dismemberment.ActiveParticles[p_idx];
                if (p.IsConsumed) continue;

                // Query creatures within radius 80
                var foundCount = CreatureSpatialGrid.QueryRadius(p.Position, 80.0, nearbyCreatureIndices);
                
                // Candidates come from an 80-unit radius around the particle, and each is then
                // checked against its own mouth feed radius.
                for (int k = 0; k < foundCount; k++)
                {
                    int creatureIdx = nearbyCreatureIndices[k];
                    if (creatureIdx >= Creatures.Count) continue;
                    var creature = Creatures[creatureIdx];
                    if (!creature.IsAlive) continue;

                    var mouthPos = creature.Mouth.AttachedJoint.Position;
                    double feedRad = creature.Mouth.FeedRadius;

                    // Squared distances avoid a square root. The first creature in range eats the
                    // particle, and the loop moves to the next particle.
                    if (Evolution.Physics2D.Vector2D.DistanceSquared(mouthPos, p.Position) < feedRad * feedRad)
                    {
                        bool isCarn = creature.Mouth.Type == MouthType.Carnivore;
                        creature.Metabolism.GainEnergy(p.Energy, isCarn);
                        p.IsConsumed = true;
                        TotalPelletsConsumedThisGeneration++;
                        TotalBiomassGainedThisGeneration += p.Energy;
                        
                        if (isCarn) 
                        {
                            creature.TotalMeatConsumed++;
                            TotalScavengingEventsThisGeneration++;
                            TotalBiomassGainedCarnivoresThisGeneration += p.Energy;
                            TotalPredatoryEnergyGainedThisGeneration += p.Energy;
                            creature.CurrentState = AgentBehaviorState.Scavenging;
                        }
                        else
                        {
                            // Any non-carnivore mouth that eats a particle counts toward herbivore
                            // biomass.
                            TotalBiomassGainedHerbivoresThisGeneration += p.Energy;
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each living carnivore queries a radius around its mouth and asks SpeciesRecognitionModule
    /// whether to attack each candidate. It marks each chosen target as in a threat encounter and
    /// bites the first unsevered bone its mouth touches, then stops scanning targets. It also eats
    /// any dismemberment particle within bite radius. A second pass closes encounters whose threat
    /// has faded.
    /// </summary>
    private void HandlePredation()
    {
        int count = Creatures.Count;

        for (int i = 0; i < count; i++)
        {
            var creature = Creatures[i];
            if (!creature.IsAlive || creature.Mouth.Type != MouthType.Carnivore) continue;

            var mouthPos = creature.Mouth.AttachedJoint.Position;
            double biteRadius = creature.Mouth.FeedRadius;
            double biteRadiusSq = biteRadius * biteRadius;
            bool attemptedBiteThisTick = false;
            // A pursuit is counted once per tick for each living carnivore in the Hunting state,
            // whether or not it bites.
            if (creature.CurrentState == AgentBehaviorState.Hunting) TotalHuntingPursuitsThisGeneration++;

            // Query nearby creatures within reasonable bite distance (140 + biteRadius * 2.5)
            var foundCount = CreatureSpatialGrid.QueryRadius(mouthPos, biteRadius * 2.5 + 140.0, _spatialQueryBuffer);

            // The search radius is 140 plus 2.5 times the bite radius. Example: a bite radius of
            // 10 searches 165 units, and actual contact is then tested bone by bone.
            for (int k = 0; k < foundCount; k++)
            {
                // After one bite, the carnivore stops scanning targets for this tick.
                if (attemptedBiteThisTick) break;

                int targetIdx = _spatialQueryBuffer[k];
                if (targetIdx >= Creatures.Count) continue;
                var target = Creatures[targetIdx];

                if (!target.IsAlive || target == creature) continue;

                // Evaluate kinship and predation thresholds
                SpeciesRecognitionModule.EvaluateKinshipAndPredation(creature, target, Config, out _, out bool shouldPredate, out _);

                if (!shouldPredate)
                {
                    continue;
                }

                // Predator attacks target as an active threat
                if (!target.IsInThreatEncounter)
                {
                    // An encounter opens only once per target. Further attackers neither reset it
                    // nor add to the encounter count.
                    target.IsInThreatEncounter = true;
                    target.WasBittenDuringEncounter = false;
                    target.ThreatEncounterTimer = 0.0;
                    TotalThreatEncountersThisGeneration++;
                }

                // Convert targets absolute segmented length bone hit detection
                for (int boneIdx = 0; boneIdx < target.Bones.Count; boneIdx++)
                {
                    var bone = target.Bones[boneIdx];
                    if (bone.IsSevered) continue;

                    // Bones are tested in list order, skipping severed ones, and the first contact
                    // receives the bite.
                    if (Evolution.Physics2D.PredationSegmentCollider.TestMouthToBoneContact(mouthPos, biteRadius, bone, boneIdx, out var contact))
                    {
                        // The surgical bite applies damage and siphoning to the target and may
                        // sever the bone. It is given the particle system and pellet list, and
                        // reports amputation through the out flag.
                        Dismemberment.ExecuteSurgicalBite(
                            creature, target, bone, contact, creature.Mouth.BiteDamage, creature.Mouth.SiphonRate,
                            Particles, Spawner.Pellets, Config, out bool amputated);

                        target.AlarmPheromone = 1.0;
                        target.WasBittenDuringEncounter = true;
                        attemptedBiteThisTick = true;
                        TotalPredationEvents++;
                        PredationEventsThisGeneration++;
                        TotalSuccessfulBitesThisGeneration++;
                        TotalBitesInflictedThisGeneration++;
                        
                        // The energy credited to the statistics is damage times siphon rate,
                        // computed here. Example: damage 20 and siphon 0.5 count 10.
                        double deltaE = creature.Mouth.BiteDamage * creature.Mouth.SiphonRate;
                        TotalPredatoryEnergyGainedThisGeneration += deltaE;
                        TotalBiomassGainedThisGeneration += deltaE;
                        TotalBiomassGainedCarnivoresThisGeneration += deltaE;

                        if (amputated)
                        {
                            TotalAmputationsThisGeneration++;
                        }

                        AudioManager.Play(SoundEffectType.PredationAttack, Config, SimulationTime);
                        break; // Only bite one bone per frame per mouth
                    }
                }
            }

            // Feed on any severed mouth bone fragments left on the ocean floor
            var particleCount = Dismemberment.ActiveParticles.Count;
            // Particles within bite radius are eaten too, any number per tick, always as carnivore
            // intake. Unlike the particle pass in feeding, these are not counted as scavenging.
            for (int pIdx = 0; pIdx < particleCount; pIdx++)
            {
                var p = Dismemberment.ActiveParticles[pIdx];
                if (!p.IsConsumed && Evolution.Physics2D.Vector2D.DistanceSquared(mouthPos, p.Position) < biteRadiusSq)
                {
                    creature.Metabolism.GainEnergy(p.Energy, true);
                    p.IsConsumed = true;
                    TotalPelletsConsumedThisGeneration++;
                    TotalBiomassGainedThisGeneration += p.Energy;
                    TotalBiomassGainedCarnivoresThisGeneration += p.Energy;
                    TotalPredatoryEnergyGainedThisGeneration += p.Energy;
                }
            }
        }

        // Secondary reward check: close encounters once the threat has faded, counting an evasion if no bite occurred
        for (int i = 0; i < count; i++)
        {
            // Dead creatures simply drop out of any open encounter.
            var c = Creatures[i];
            if (!c.IsAlive)
            {
                c.IsInThreatEncounter = false;
                continue;
            }

            // The threat counts as present while fear neuromodulation exceeds 0.2, or while sensor
            // 11 or 12 exceeds 0.04 in magnitude. A missing brain leaves only the sensor test.
            if (c.IsInThreatEncounter)
            {
                // Fear neuromodulation or lateral threat sensor activity means the threat is still present
                bool isFearing = c.LayeredBrain?.Neuromodulation.Fear > 0.2 || 
                                 (c.Sensors != null && (Math.Abs(c.Sensors[11]) > 0.04 || Math.Abs(c.Sensors[12]) > 0.04));

                // Once neither condition holds, the encounter closes, and a target that was never
                // bitten scores an evasion.
                if (!isFearing)
                {
                    if (!c.WasBittenDuringEncounter)
                    {
                        TotalSuccessfulEvasionsThisGeneration++;
                        c.TotalSuccessfulEvasions++;
                    }
                    c.IsInThreatEncounter = false;
                    c.WasBittenDuringEncounter = false;
                }
            }
        }
    }



    /// <summary>
    /// Checks each living creature that has an anatomy template for fission first, then budding; a
    /// creature that divides dies and skips budding. Offspring are queued and appended after the
    /// loop, so they are not checked this tick. Player creatures ignore MaxPopulation, while others
    /// count both the list and the queue against it.
    /// </summary>
    private void HandleAsexualReproduction(double dt)
    {
        // Collect offspring produced this tick
        _birthQueue.Clear();

        int currentCount = Creatures.Count;
        for (int i = 0; i < currentCount; i++)
        {
            var c = Creatures[i];
            if (!c.IsAlive || c.AnatomyTemplate == null) continue;

            bool isPlayer = c.SpeciesId == 3;

            // 1. Fission Division Event
            if (isPlayer || Creatures.Count + _birthQueue.Count + 1 <= Config.MaxPopulation)
            {
                // Fission adds two creatures and removes one, so the cap check above allows it
                // while the total plus one stays within the cap. It needs energy of at least
                // ReproductionThreshold times the fission ratio, age of at least MatingFullAge,
                // and a random draw under FissionChancePerSecond × dt.
                if (c.Metabolism.Energy >= Config.ReproductionThreshold * Config.FissionEnergyThresholdRatio && 
                    c.Metabolism.Age >= Config.MatingFullAge && _rng.NextDouble() < Config.FissionChancePerSecond * dt)
                {
                    // Each daughter receives half of the parent's energy after the division cost.
                    // Example: energy 200 and cost ratio 0.2 give 200 × 0.8 × 0.5 = 80 each.
                    double daughterEnergy = c.Metabolism.Energy * (1.0 - Config.FissionDivisionCostRatio) * 0.5;
                    var parCentroid = c.GetCentroid();
                    var fDir = c.GetForwardDirection();

                    // Align split perpendicular to forward heading vector
                    var perpDir = fDir.Perpendicular;
                    // The daughters are placed 20 units to either side of the parent,
                    // perpendicular to its heading.
                    var pos1 = parCentroid + (perpDir * 20.0);
                    var pos2 = parCentroid - (perpDir * 20.0);

                    // Daughter 1
                    var dGenome1 = c.Genome.Clone();
                    dGenome1.ParentAId = c.Id;
                    dGenome1.ParentBId = -1;
                    // Lineage falls back to the parent's id when the parent has none (-1).
                    // ParentBId -1 marks a single parent.
                    dGenome1.LineageId = c.Genome.LineageId != -1 ? c.Genome.LineageId : c.Id;
                    dGenome1.Generation = c.Genome.Generation + 1;
                    // Mutation receives the parent's fitness for both fitness arguments.
                    AdaptiveMutationEngine.MutateAdaptive(dGenome1, c.Genome.Fitness, c.Genome.Fitness, _rng, Config, NeatController.Tracker);
                    var dAgent1 = CreatureAgent.FromTemplate(_nextCreatureId++, c.AnatomyTemplate, dGenome1, pos1, daughterEnergy, Config);
                    dAgent1.SpeciesId = c.SpeciesId;
                    dAgent1.LineageName = c.LineageName;
                    _birthQueue.Add(dAgent1);
                    Phylogeny.RecordSpawn(dAgent1.Id, dAgent1.Genome.ParentAId, dAgent1.Genome.ParentBId, dAgent1.Genome.LineageId, PhaseManager.CurrentGeneration, dAgent1.Genome.Fitness, PhylogenyTracker.DetermineBucket(dAgent1), SimulationTime);

                    // Daughter 2
                    var dGenome2 = c.Genome.Clone();
                    dGenome2.ParentAId = c.Id;
                    dGenome2.ParentBId = -1;
                    dGenome2.LineageId = c.Genome.LineageId != -1 ? c.Genome.LineageId : c.Id;
                    dGenome2.Generation = c.Genome.Generation + 1;
                    AdaptiveMutationEngine.MutateAdaptive(dGenome2, c.Genome.Fitness, c.Genome.Fitness, _rng, Config, NeatController.Tracker);
                    var dAgent2 = CreatureAgent.FromTemplate(_nextCreatureId++, c.AnatomyTemplate, dGenome2, pos2, daughterEnergy, Config);
                    dAgent2.SpeciesId = c.SpeciesId;
                    dAgent2.LineageName = c.LineageName;
                    _birthQueue.Add(dAgent2);
                    Phylogeny.RecordSpawn(dAgent2.Id, dAgent2.Genome.ParentAId, dAgent2.Genome.ParentBId, dAgent2.Genome.LineageId, PhaseManager.CurrentGeneration, dAgent2.Genome.Fitness, PhylogenyTracker.DetermineBucket(dAgent2), SimulationTime);

                    // Kill original parent
                    c.IsAlive = false;
                    // The parent is marked dead with the Fission cause, which HandleDeaths keeps
                    // out of every cause tally. Its energy is zeroed, so its corpse meat totals
                    // the minimum of 30.
                    c.Metabolism.Energy = 0.0;
                    c.LastCauseOfDeath = Evolution.Organism.CauseOfDeath.Fission;
                    FissionEventsThisGeneration++;
                    TotalBirths += 2;
                    continue; // Move to next parent
                }
            }

            // 2. Asexual Budding Reproduction
            if (isPlayer || Creatures.Count + _birthQueue.Count < Config.MaxPopulation)
            {
                // Budding uses its own threshold ratio, MatingMinAge and BuddingChancePerSecond ×
                // dt. The strict less-than cap leaves room for the one new creature.
                if (c.Metabolism.Energy >= Config.ReproductionThreshold * Config.BuddingEnergyThresholdRatio && 
                    c.Metabolism.Age >= Config.MatingMinAge && _rng.NextDouble() < Config.BuddingChancePerSecond * dt)
                {
                    // The parent pays a fraction of its energy, and the bud gets 85% of that
                    // payment. Example: energy 100 with cost ratio 0.3 leaves the parent 70 and
                    // starts the bud at 25.5.
                    double parentCost = c.Metabolism.Energy * Config.BuddingEnergyCostRatio;
                    c.Metabolism.Energy = Math.Max(0.0, c.Metabolism.Energy - parentCost);

                    double buddingInitialEnergy = parentCost * 0.85;

                    // Random spatial offset up to radius 35
                    var offset = new Evolution.Physics2D.Vector2D(
                        (_rng.NextDouble() - 0.5) * 35.0,
                        (_rng.NextDouble() - 0.5) * 35.0);
                    // The bud lands uniformly in a 35-by-35 square centred on the parent's
                    // centroid.
                    var spawnPos = c.GetCentroid() + offset;

                    var bGenome = c.Genome.Clone();
                    bGenome.ParentAId = c.Id;
                    bGenome.ParentBId = -1;
                    bGenome.LineageId = c.Genome.LineageId != -1 ? c.Genome.LineageId : c.Id;
                    bGenome.Generation = c.Genome.Generation + 1;
                    AdaptiveMutationEngine.MutateAdaptive(bGenome, c.Genome.Fitness, c.Genome.Fitness, _rng, Config, NeatController.Tracker);
                    var bAgent = CreatureAgent.FromTemplate(_nextCreatureId++, c.AnatomyTemplate, bGenome, spawnPos, buddingInitialEnergy, Config);
                    bAgent.SpeciesId = c.SpeciesId;
                    bAgent.LineageName = c.LineageName;
                    _birthQueue.Add(bAgent);
                    BuddingEventsThisGeneration++;
                    TotalBirths++;
                    Phylogeny.RecordSpawn(bAgent.Id, bAgent.Genome.ParentAId, bAgent.Genome.ParentBId, bAgent.Genome.LineageId, PhaseManager.CurrentGeneration, bAgent.Genome.Fitness, PhylogenyTracker.DetermineBucket(bAgent), SimulationTime);
                }
            }
        }

        // Append buffered children offspring to active simulation
        if (_birthQueue.Count > 0)
        {
            // Births are appended only now, after the loop, so the loop never sees a growing list.
            Creatures.AddRange(_birthQueue);
            _birthQueue.Clear();
        }
    }

    /// <summary>
    /// Stores the pair in the next free slot, with the first creature's species and lineage name,
    /// the current tick and time, and the meeting point. Once all 256 slots are used, a bond is
    /// only counted.
    /// </summary>
    public void RecordLiveMatingBond(CreatureAgent a, CreatureAgent b, Evolution.Physics2D.Vector2D loc)
    {
        if (LiveMatingBondsCount < LiveMatingBondsBuffer.Length)
        {
            LiveMatingBondsBuffer[LiveMatingBondsCount++] = new LiveMatingBond(
                a.Id, b.Id, a.SpeciesId, a.LineageName ?? "", TickCount, SimulationTime, loc
            );
        }
        LiveMatingBondsFormedThisGeneration++;
    }

    /// <summary>
    /// For each living creature, ticks down the cooldown and glow timers, then looks for the
    /// nearest receptive same-species partner within MatingBondRadius and accumulates time spent
    /// near that partner. When the time reaches MatingSustainedDurationSeconds, the pair bonds:
    /// both get cooldowns and rewards, and a child may be queued. Timers belong to each creature,
    /// so whichever member reaches the duration first triggers the bond.
    /// </summary>
    private void HandleLiveMatingBonds(double dt)
    {
        double bondRadius = Config.MatingBondRadius;
        double sustainDuration = Config.MatingSustainedDurationSeconds;
        double cooldownDuration = Config.MatingBondCooldownSeconds;
        double rewardBonus = Config.MatingBondRewardBonus;

        int count = Creatures.Count;

        // Tick down active live mating timers
        for (int i = 0; i < count; i++)
        {
            var c = Creatures[i];
            // Dead creatures lose any partner and any proximity time.
            if (!c.IsAlive)
            {
                c.CurrentMatingPartnerId = -1;
                c.MatingProximityTimer = 0.0;
                continue;
            }

            if (c.MatingCooldownTimer > 0.0)
            {
                c.MatingCooldownTimer -= dt;
                if (c.MatingCooldownTimer < 0.0) c.MatingCooldownTimer = 0.0;
            }

            // Tick down neural connectome glow
            if (c.RecentBondGlowTimer > 0.0)
            {
                c.RecentBondGlowTimer -= dt;
                if (c.RecentBondGlowTimer < 0.0) c.RecentBondGlowTimer = 0.0;
            }

            // Non-receptive or cooling-down creatures cannot court, and lose their progress.
            if (!c.Metabolism.IsReceptiveToMating(Config) || c.MatingCooldownTimer > 0.0)
            {
                c.MatingProximityTimer = 0.0;
                c.CurrentMatingPartnerId = -1;
                continue;
            }

            var centroid = c.GetCentroid();
            int found = CreatureSpatialGrid.QueryRadius(centroid, bondRadius, _spatialQueryBuffer);

            CreatureAgent? bestPartner = null;
            // Starting the best distance at the squared radius keeps partners within the bond
            // radius. Ties go to the later candidate.
            double bestDistSq = bondRadius * bondRadius;

            for (int k = 0; k < found; k++)
            {
                int targetIdx = _spatialQueryBuffer[k];
                if (targetIdx >= Creatures.Count) continue;
                var target = Creatures[targetIdx];

                if (!target.IsAlive || target.Id == c.Id) continue;
                if (target.SpeciesId != c.SpeciesId) continue;
                if (!target.Metabolism.IsReceptiveToMating(Config) || target.MatingCooldownTimer > 0.0) continue;

                double dSq = Evolution.Physics2D.Vector2D.DistanceSquared(centroid, target.GetCentroid());
                if (dSq <= bestDistSq)
                {
                    bestDistSq = dSq;
                    bestPartner = target;
                }
            }

            if (bestPartner != null)
            {
                // Staying near the same partner adds dt, and switching partners restarts at dt.
                // Example: with dt of 1/60 and a 2-second duration, 120 consecutive ticks beside
                // one partner form the bond.
                if (c.CurrentMatingPartnerId == bestPartner.Id)
                {
                    c.MatingProximityTimer += dt;
                }
                else
                {
                    c.CurrentMatingPartnerId = bestPartner.Id;
                    c.MatingProximityTimer = dt;
                }

                if (c.MatingProximityTimer >= sustainDuration)
                {
                    // The bond location is the midpoint between the two centroids.
                    var loc = (centroid + bestPartner.GetCentroid()) * 0.5;

                    // Record Live Mating Bond!
                    RecordLiveMatingBond(c, bestPartner, loc);

                    // Set Neuro-Genetic tracking flags
                    c.HasFormedLiveBondThisEpoch = true;
                    bestPartner.HasFormedLiveBondThisEpoch = true;

                    // Increment individual lifetime stats
                    c.TotalLiveMatingBondsFormed++;
                    bestPartner.TotalLiveMatingBondsFormed++;

                    // Trigger active 3.5s neural glow pulse
                    c.RecentBondGlowTimer = 3.5;
                    bestPartner.RecentBondGlowTimer = 3.5;

                    // Reset timers
                    c.MatingCooldownTimer = cooldownDuration;
                    // Both members get the cooldown. A cooling creature is neither a seeker nor a
                    // candidate, so the same pair cannot bond again until the cooldown runs out.
                    bestPartner.MatingCooldownTimer = cooldownDuration;
                    c.MatingProximityTimer = 0.0;
                    bestPartner.MatingProximityTimer = 0.0;
                    c.CurrentMatingPartnerId = -1;
                    bestPartner.CurrentMatingPartnerId = -1;

                    // Apply instantaneous dense sexual bonus reward
                    c.CumulativeDenseReward += rewardBonus;
                    bestPartner.CumulativeDenseReward += rewardBonus;

                    // Increment genomic fitness immediately (immediate selection Darwinian gain)
                    c.Genome.Fitness += rewardBonus;
                    // The reward is added to genome fitness as well as to the dense reward, for
                    // both members.
                    bestPartner.Genome.Fitness += rewardBonus;

                    // Increment generational mating counter
                    MatingEventsThisGeneration++;

                    // Offspring birth logic (each parent contributes 20% of its energy)
                    if ((c.SpeciesId == 3 || bestPartner.SpeciesId == 3 || Creatures.Count + _birthQueue.Count < Config.MaxPopulation) && c.AnatomyTemplate != null)
                    {
                        // A child is made when either parent is a player creature, or when the
                        // list plus queued births is under the cap, and only if the seeker has an
                        // anatomy template.
                        double parentCostFraction = 0.20;
                        // Each parent gives 20% of its energy but keeps at least 15, and the child
                        // gets 90% of the sum, at least 40. Example: parents at 100 and 50 give 20
                        // and 10, drop to 80 and 40, and the child starts at max(40, 27) = 40.
                        double cEnergy = c.Metabolism.Energy * parentCostFraction;
                        double pEnergy = bestPartner.Metabolism.Energy * parentCostFraction;
                        c.Metabolism.Energy = Math.Max(15.0, c.Metabolism.Energy - cEnergy);
                        bestPartner.Metabolism.Energy = Math.Max(15.0, bestPartner.Metabolism.Energy - pEnergy);
                        double childInitialEnergy = Math.Max(40.0, (cEnergy + pEnergy) * 0.9);

                        // The child genome comes from recombining both parents' connectomes.
                        // Lineage follows the seeker, generation is one past the higher parental
                        // generation, and mutation receives the parents' mean fitness.
                        var childGenome = DeepGenomicCrossover.RecombineConnectome(c.Genome, bestPartner.Genome, _rng, Config);
                        childGenome.ParentAId = c.Id;
                        childGenome.ParentBId = bestPartner.Id;
                        childGenome.LineageId = c.Genome.LineageId != -1 ? c.Genome.LineageId : c.Id;
                        childGenome.Generation = Math.Max(c.Genome.Generation, bestPartner.Genome.Generation) + 1;
                        CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(childGenome, c, bestPartner, c.LineageName ?? "", Config);
                        AdaptiveMutationEngine.MutateAdaptive(childGenome, (c.Genome.Fitness + bestPartner.Genome.Fitness) * 0.5, 
                                                               (c.Genome.Fitness + bestPartner.Genome.Fitness) * 0.5, 
                                                               _rng, Config, NeatController.Tracker);

                        var spawnOffset = new Evolution.Physics2D.Vector2D((_rng.NextDouble() - 0.5) * 20.0, (_rng.NextDouble() - 0.5) * 20.0);
                        // The child appears within ±10 units of the midpoint, takes the seeker's
                        // anatomy, species and lineage name, and starts with a 3-second spawn
                        // invulnerability timer.
                        var childAgent = CreatureAgent.FromTemplate(_nextCreatureId++, c.AnatomyTemplate, childGenome, loc + spawnOffset, childInitialEnergy, Config);
                        childAgent.SpeciesId = c.SpeciesId;
                        childAgent.LineageName = c.LineageName ?? "";
                        childAgent.SpawnInvulnerabilityTimer = 3.0;

                        _birthQueue.Add(childAgent);
                        TotalBirths++;
                        Phylogeny.RecordSpawn(childAgent.Id, childAgent.Genome.ParentAId, childAgent.Genome.ParentBId, childAgent.Genome.LineageId, PhaseManager.CurrentGeneration, childAgent.Genome.Fitness, PhylogenyTracker.DetermineBucket(childAgent), SimulationTime);
                    }

                    // Visual & Audio celebration!
                    AudioManager.Play(SoundEffectType.CourtshipStart, Config, SimulationTime);
                    Particles.EmitBurst(loc, Evolution.Physics2D.Vector2D.UnitY, 16,
                        new Raylib_cs.Color(255, 220, 80, 255), 55.0);
                }
            }
            else
            {
                // No partner nearby, reset timer with slow decay (2.0 multiplier)
                c.MatingProximityTimer = Math.Max(0.0, c.MatingProximityTimer - dt * 2.0);
                // Without a partner, progress decays at twice the rate it builds. The partner id
                // is forgotten only when progress reaches zero, so finding the same partner again
                // after a short gap resumes from what is left.
                if (c.MatingProximityTimer <= 0.0)
                {
                    c.CurrentMatingPartnerId = -1;
                }
            }
        }

        // Append any sexual birth logic offspring
        if (_birthQueue.Count > 0)
        {
            // Children join the list after the loop, so none takes part in this tick's partner
            // search.
            Creatures.AddRange(_birthQueue);
            _birthQueue.Clear();
        }
    }

    /// <summary>
    /// Walks the list once. For each creature marked dead, it adds to the run and generation
    /// tallies, files the death under a cause and an origin, drops meat pellets at its body and
    /// records its index. The dead are then removed.
    /// </summary>
    private void HandleDeaths()
    {
        // Cull dead agents and leave meat pellets behind
        _deathIndices.Clear();
        for (int i = 0; i < Creatures.Count; i++)
        {
            var c = Creatures[i];
            if (!c.IsAlive)
            {
                TotalDeaths++;
                // Work and basal totals of the dead are added here; survivors' totals are added at
                // the epoch turnover.
                TotalMechanicalWorkThisGeneration += c.Metabolism.TotalMechanicalWork;
                TotalBasalEnergyBurnedThisGeneration += c.Metabolism.TotalBasalEnergyBurned;
                _deathEnergiesThisGeneration.Add(Math.Max(0.0, c.Metabolism.Energy));

                bool isPlayerDeath = c.SpeciesId == 3;
                if (isPlayerDeath)
                {
                    TotalLifespanTicksPlayerThisGen += c.TicksAlive;
                    TotalDeathsPlayerThisGen++;
                    // Burn per muscle divides lifetime basal plus work energy by the muscle count,
                    // with a minimum of 1, so a body without muscles still gives a finite sample.
                    double burnRatePerMuscle = (c.Metabolism.TotalBasalEnergyBurned + c.Metabolism.TotalWorkEnergyBurned) / Math.Max(1, c.Muscles.Count);
                    TotalBurnRatePerMusclePlayerThisGen += burnRatePerMuscle;
                    BurnRateSamplesPlayerThisGen++;
                }
                else
                {
                    TotalLifespanTicksNativeThisGen += c.TicksAlive;
                    TotalDeathsNativeThisGen++;
                    double burnRatePerMuscle = (c.Metabolism.TotalBasalEnergyBurned + c.Metabolism.TotalWorkEnergyBurned) / Math.Max(1, c.Muscles.Count);
                    TotalBurnRatePerMuscleNativeThisGen += burnRatePerMuscle;
                    BurnRateSamplesNativeThisGen++;
                }

                // Predation and old age have their own counters. Fission deaths are not counted
                // under any cause, and every other cause counts as starvation.
                switch (c.LastCauseOfDeath)
                {
                    case Evolution.Organism.CauseOfDeath.Predation:
                        DeathsFromPredationThisGeneration++;
                        if (isPlayerDeath) DeathsFromPredationPlayerThisGen++;
                        else DeathsFromPredationNativeThisGen++;
                        break;
                    case Evolution.Organism.CauseOfDeath.OldAge:
                        DeathsFromOldAgeThisGeneration++;
                        if (isPlayerDeath) DeathsFromOldAgePlayerThisGen++;
                        else DeathsFromOldAgeNativeThisGen++;
                        break;
                    case Evolution.Organism.CauseOfDeath.Fission:
                        // Intentionally not incrementing starvation bucket so fission doesn't pollute starvation stats
                        break;
                    default:
                        DeathsFromStarvationThisGeneration++;
                        if (isPlayerDeath) DeathsFromStarvationPlayerThisGen++;
                        else DeathsFromStarvationNativeThisGen++;
                        break;
                }
                
                // Convert corpse joints to scavengeable meat pellets
                var centroid = c.GetCentroid();
                // One meat pack per five joints, clamped to one or two, shares the creature's
                // energy plus 30, clamped to 25..80. Example: 12 joints and energy 10 give 2 packs
                // of 20 each; 3 joints give a single pack.
                int meatPacksCount = Math.Clamp(c.Joints.Count / 5, 1, 2);
                double energyPerPellet = Math.Clamp(c.Metabolism.Energy + 30.0, 25.0, 80.0) / meatPacksCount;
                
                for (int idx = 0; idx < meatPacksCount; idx++)
                {
                    // Packs sit on the first joints. The random offset is used only when the body
                    // has fewer joints than packs.
                    var jointPos = idx < c.Joints.Count ? c.Joints[idx].Position : centroid + new Evolution.Physics2D.Vector2D((_rng.NextDouble() - 0.5) * 40.0, (_rng.NextDouble() - 0.5) * 40.0);
                    bool pooled = false;
                    // A consumed pellet is reused first. A new pellet is added only while the list
                    // is below twice MaxFoodCount; otherwise that pack is not placed, though it
                    // still counts as spawned.
                    for (int p = 0; p < Spawner.Pellets.Count; p++)
                    {
                        var pellet = Spawner.Pellets[p];
                        if (pellet.IsConsumed)
                        {
                            pellet.Reset(jointPos, energyPerPellet, FoodType.Meat, 50.0, c.SpeciesId);
                            pooled = true;
                            break;
                        }
                    }
                    if (!pooled && Spawner.Pellets.Count < Config.MaxFoodCount * 2)
                    {
                        Spawner.Pellets.Add(new FoodPellet(jointPos, energyPerPellet, FoodType.Meat, 50.0, c.SpeciesId));
                    }
                }
                TotalMeatPelletsSpawnedThisGeneration += meatPacksCount;
                
                _deathIndices.Add(i);
            }
        }

        // Remove dead agents
        for (int i = _deathIndices.Count - 1; i >= 0; i--)
        {
            // Removing from the highest index down keeps the lower recorded indices pointing at
            // the right creatures.
            Creatures.RemoveAt(_deathIndices[i]);
        }
    }

    /// <summary>
    /// Tops up a shrinking population. At most once every 8 simulated seconds, it injects up to
    /// eight new creatures with minimal genomes and 20% extra energy, drawing first on the
    /// templates with the fewest living members.
    /// </summary>
    private void HandleEcologicalRescue()
    {
        int alive = AliveCount();
        if (alive >= Config.MinPopulation) return;

        // Debounce cooldown to prevent excessive bursts
        if (SimulationTime - _lastRescueTime < 8.0) return;
        _lastRescueTime = SimulationTime;

        // Inject up to 8 native archetypes towards MinPopulation
        int injectCount = Math.Min(8, Config.MinPopulation - alive);
        // The inject count is the shortfall capped at eight. Example: 3 alive with MinPopulation
        // 20 gives min(8, 17) = 8.
        var rescuePositions = DistributedSpawner.GeneratePoissonDisk(injectCount, Config.PoissonDiskMinDistance,
            Config.BoundaryDampingMargin, Config.BoundaryDampingMargin, Config.WorldWidth - Config.BoundaryDampingMargin, Config.WorldHeight - Config.BoundaryDampingMargin, _rng);

        // Round-robin through all 8 native templates (Fish, Snake, Manta, Jellyfish, Eel, Trilobite, Cephalopod, and Active Anatomy Template)
        var nativeArchetypes = new[]
        {
            (Template: CreatureTemplate.CreateFish(), Id: 1),
            (Template: CreatureTemplate.CreateSnake(), Id: 2),
            (Template: ActiveTemplate, Id: 3),
            (Template: CreatureTemplate.CreateManta(), Id: 4),
            (Template: CreatureTemplate.CreateJellyfish(), Id: 5),
            (Template: CreatureTemplate.CreateEel(), Id: 6),
            (Template: CreatureTemplate.CreateTrilobite(), Id: 7),
            (Template: CreatureTemplate.CreateCephalopod(), Id: 8)
        };

        // Dynamically prioritize species with lowest live populations to minimize extinctions
        var candidateScoring = nativeArchetypes.Select(tpl =>
        {
            // Living members are matched to each candidate by template name, ignoring case.
            // OrderBy is stable, so candidates with equal counts keep their array order.
            int currentCount = Creatures.Count(c => c.IsAlive && c.AnatomyTemplate != null && c.AnatomyTemplate.Name.Equals(tpl.Template.Name, StringComparison.OrdinalIgnoreCase));
            return (TemplateData: tpl, SpeciesId: tpl.Id, LiveCount: currentCount);
        }).OrderBy(x => x.LiveCount).ToList();

        // The candidates are seven built-in designs plus ActiveTemplate, which gets SpeciesId 3
        // like player creatures. These ids are fixed per template rather than following the index
        // mapping used for natives in Initialize.
        for (int i = 0; i < injectCount; i++)
        {
            // Indices wrap with modulo. With eight candidates and at most eight injections, each
            // template is used at most once per rescue.
            var archetype = candidateScoring[i % candidateScoring.Count].TemplateData;
            var nativeTemplate = archetype.Template;
            int speciesId = archetype.Id;

            var nativeDetector = new LimbGroupDetector(nativeTemplate, Config.AxialLimbSubgroups);
            int inputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, nativeTemplate.Muscles.Count) * 2;
            int outputCount = nativeDetector.ExpectedNeatOutputs;
            var cpg = CPGGenome.CreateDefault(nativeTemplate.Muscles.Count, 1.5, Config.CPG_PhaseGradient);
            var genome = NeatGenome.CreateMinimal(inputCount, outputCount, _rng, NeatController.Tracker, Config, cpg);
            // Rescues beyond the available Poisson points go to the world centre.
            var pos = i < rescuePositions.Count ? rescuePositions[i] : new Vector2D(Config.WorldWidth * 0.5, Config.WorldHeight * 0.5);
            var agent = CreatureAgent.FromTemplate(_nextCreatureId++, nativeTemplate, genome, pos, Config.InitialEnergy * 1.2, Config); // extra buffer
            agent.SpeciesId = speciesId;
            Creatures.Add(agent);
            TotalBirths++;
        }
    }

    /// <summary>
    /// Keeps every joint of every living creature at least 25 units inside the world. The outward
    /// velocity component is reflected inward at 40% strength, and the other component keeps 80%.
    /// </summary>
    private void ClampToWorldBounds()
    {
        // Hard safe bounds for all active vertices to prevent spatial excursions outside the ocean world bounds
        double minX = 25.0;
        double maxX = Config.WorldWidth - 25.0;
        double minY = 25.0;
        double maxY = Config.WorldHeight - 25.0;

        foreach (var c in Creatures)
        {
            if (!c.IsAlive) continue;
            for (int i = 0; i < c.Joints.Count; i++)
            {
                var joint = c.Joints[i];
                double x = joint.Position.X;
                double y = joint.Position.Y;
                var vel = joint.Velocity;
                bool corrected = false;

                // Horizontal containment with velocity reflection
                if (x < minX)
                {
                    // Example: a joint at X 10 moving at (−30, 10) is moved to X 25 with velocity
                    // (12, 8).
                    x = minX;
                    vel = new Evolution.Physics2D.Vector2D(Math.Abs(vel.X) * 0.4, vel.Y * 0.8);
                    corrected = true;
                }
                else if (x > maxX)
                {
                    x = maxX;
                    vel = new Evolution.Physics2D.Vector2D(-Math.Abs(vel.X) * 0.4, vel.Y * 0.8);
                    corrected = true;
                }

                // Vertical containment with velocity reflection
                if (y < minY)
                {
                    y = minY;
                    vel = new Evolution.Physics2D.Vector2D(vel.X * 0.8, Math.Abs(vel.Y) * 0.4);
                    corrected = true;
                }
                else if (y > maxY)
                {
                    y = maxY;
                    vel = new Evolution.Physics2D.Vector2D(vel.X * 0.8, -Math.Abs(vel.Y) * 0.4);
                    corrected = true;
                }

                if (corrected)
                {
                    // Position, PrevPosition and LastValidPosition move together. PrevPosition is
                    // placed vel/60 behind, a fixed 1/60 that does not depend on dt.
                    joint.Position = new Evolution.Physics2D.Vector2D(x, y);
                    // Adjust prevPosition to save the corrected positional velocity vector
                    joint.PrevPosition = joint.Position - (vel / 60.0);
                    joint.LastValidPosition = joint.Position;
                }
            }
        }
    }

    /// <summary>
    /// Counts living entries by a full scan, because the list can hold dead creatures between
    /// marking and culling.
    /// </summary>
    public int AliveCount()
    {
        int count = 0;
        for (int i = 0; i < Creatures.Count; i++)
        {
            if (Creatures[i].IsAlive) count++;
        }
        return count;
    }

    /// <summary>
    /// The species count comes from the NEAT controller's last speciation, not from live
    /// SpeciesIds.
    /// </summary>
    public int SpeciesCount() => NeatController.AllSpecies.Count;

    /// <summary>
    /// Mean energy over living creatures only; zero when none are alive.
    /// </summary>
    public double AverageEnergy()
    {
        if (Creatures.Count == 0) return 0;
        double total = 0;
        int aliveCount = 0;
        for (int i = 0; i < Creatures.Count; i++)
        {
            if (Creatures[i].IsAlive)
            {
                total += Creatures[i].Metabolism.Energy;
                aliveCount++;
            }
        }
        return aliveCount > 0 ? total / aliveCount : 0.0;
    }

    /// <summary>
    /// Highest fitness among living creatures. Because it starts from zero, it never reports a
    /// negative value.
    /// </summary>
    public double BestFitness()
    {
        if (Creatures.Count == 0) return 0;
        double best = 0;
        for (int i = 0; i < Creatures.Count; i++)
        {
            if (Creatures[i].IsAlive && Creatures[i].Genome.Fitness > best)
            {
                best = Creatures[i].Genome.Fitness;
            }
        }
        return best;
    }

    /// <summary>Allocation-free check if the creature's anatomical chain morphology represents an eel or snake worm archetype.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWormOrEelArchetype(CreatureAgent c)
    {
        // Direct lookup using pre-calculated SpeciesId fallback, or cached limb detector evaluation
        if ((c.LimbDetector?.IsRepeatingChainMorphology ?? false) || c.SpeciesId == 2 || c.SpeciesId == 6 || c.SpeciesId == 3)
        {
            return true;
        }

        // Fallback string matching with zero allocation
        string? name = c.AnatomyTemplate?.Name;
        // The name test matches "snake", "eel" or "verme" anywhere in the name, ignoring case. It
        // runs only when the detector reports no repeating chain and SpeciesId is not 2, 3 or 6;
        // SpeciesId 3, the player id, always counts as worm.
        return name != null && (name.Contains("snake", StringComparison.OrdinalIgnoreCase) ||
                               name.Contains("eel", StringComparison.OrdinalIgnoreCase) ||
                               name.Contains("verme", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// True for SpeciesId 5 or 8, or for a template name containing "medusa", "jelly", "cefal" or
    /// "trilobita", ignoring case. ExecuteEpochTransition tests it only after the worm test fails.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsRadialArchetype(CreatureAgent c)
    {
        if (c.SpeciesId == 5 || c.SpeciesId == 8)
        {
            return true;
        }

        string? name = c.AnatomyTemplate?.Name;
        return name != null && (name.Contains("medusa", StringComparison.OrdinalIgnoreCase) ||
                               name.Contains("jelly", StringComparison.OrdinalIgnoreCase) ||
                               name.Contains("cefal", StringComparison.OrdinalIgnoreCase) ||
                               name.Contains("trilobita", StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// The parallel step uses at most one worker per logical processor.
    /// </summary>
    private static readonly ParallelOptions _parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
}

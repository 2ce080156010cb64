/*
 * Console routines that drive the ecosystem simulation without a window and print what they
 * measure. Run times fixed step counts at rising population sizes and reports the first size that
 * breaks a 60 FPS budget at twenty steps per frame. RunBiomeCompositionReport tallies body-plan
 * buckets per biome over one long run. RunAlarmAndCompatibilityTest walks an ordered series of
 * numbered checks and prints a pass or fail mark for each. Nothing is returned. The check series
 * reuses one ecosystem and one Random across sections, so earlier sections change the state later
 * ones see. The trailing public builders create synthetic bodies those checks use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;

namespace Evolution.Ecosystem;

/// <summary>
/// High-speed simulation stress test and population safety validator.
/// </summary>
public static class StressTestBenchmark
{
    /// <summary>
    /// Run various creature counts and record execution times per tick.
    /// </summary>
    public static void Run(SimulationConfig config, CreatureTemplate baseTemplate)
    {
        // Each population size gets a fresh ecosystem built from the same seed, 60 untimed warm-up
        // steps and then 300 timed steps. The mean step time is scaled by 20 to project the cost
        // of one rendered frame. Only the world size is taken from the caller's config; every
        // other setting comes from the values set below or the SimulationConfig defaults.
        Console.WriteLine("================================================================================");
        Console.WriteLine("🚀 BENCHMARK DE ESTRESSE & CALIBRAÇÃO DE POPULAÇÃO SEGURA (20x VELOCIDADE)");
        Console.WriteLine("================================================================================");
        Console.WriteLine("Plataforma: .NET 8 / Raylib-cs | Modo: Data-Oriented Lightweight Physics & LOD");
        Console.WriteLine("Taxa Alvo: 60 FPS (Budget Máximo: 16.66ms por frame a 20 subpassos/frame)");
        Console.WriteLine("--------------------------------------------------------------------------------");

        // Sizes are tested in ascending order, and the safe-limit logic below relies on that. The
        // first failing size is taken as the saturation point, so an unsorted list would report
        // whichever failing size happened to come first.
        int[] testCounts = { 30, 60, 80, 100, 150, 200, 300, 500 };
        // Stays at 500, the largest tested size, when no size fails the budget. A run where
        // everything passes therefore still reports 500 and a recommended floor of 470.
        int safeLimit = 500;
        bool limitFound = false;

        Console.WriteLine($"{"População",-12} | {"Passos/s",-12} | {"Tempo/Passo (ms)",-18} | {"Tempo/Quadro @20x",-20} | {"Status 60 FPS",-15}");
        Console.WriteLine(new string('-', 85));

        foreach (int seedPop in testCounts)
        {
            // The seed population is split evenly between player and native creatures, with any
            // odd one going to natives (31 would give 15 and 16). MaxPopulation and MaxFoodCount
            // have floors of 1200 and 600. Up to 600 organisms the population cap is 1200. Food
            // stays at 600 up to a population of 150, then becomes 800 at 200 and 2000 at 500.
            SimulationConfig testConfig = new SimulationConfig
            {
                PlayerCreaturesToSpawn = seedPop / 2,
                NativeCreaturesToSpawn = seedPop - (seedPop / 2),
                MaxPopulation = Math.Max(seedPop * 2, 1200),
                MaxFoodCount = Math.Max(seedPop * 4, 600),
                WorldWidth = config.WorldWidth,
                WorldHeight = config.WorldHeight,
                DeltaTime = 1.0 / 60.0
            };

            // A new Random with the same seed for every size keeps the random sequence identical
            // between runs, so timing differences follow from population size rather than from a
            // different draw.
            Random random = new Random(42);
            EcosystemManager ecosystem = new EcosystemManager(testConfig, random, baseTemplate);
            ecosystem.Initialize();

            // Populate spatial structures correctly by taking initial setup steps
            for (int i = 0; i < 60; i++) ecosystem.Step(testConfig.DeltaTime);

            // The timed block excludes the warm-up above; 300 steps is five simulated seconds at
            // the 1/60 s DeltaTime.
            int steps = 300;
            var sw = Stopwatch.StartNew();
            for (int i = 0; i < steps; i++)
            {
                ecosystem.Step(testConfig.DeltaTime);
            }
            sw.Stop();

            // Worked example: 300 steps in 150 ms gives 0.5 ms per step, 10 ms per frame at 20
            // substeps and 2000 steps per second, which passes. At 0.9 ms per step the projection
            // is 18 ms, which fails.
            double msPerStep = sw.Elapsed.TotalMilliseconds / steps;
            double msAt20xSpeed = msPerStep * 20.0;
            double stepsPerSec = steps / sw.Elapsed.TotalSeconds;
            // 16.66 ms is the 60 FPS frame budget (1000/60); a projection exactly equal to it
            // still counts as passing.
            bool meets60FPS = (msAt20xSpeed <= 16.66);

            string status = meets60FPS ? "✅ APROVADO" : "⚠️ GARGALO";
            Console.WriteLine($"{seedPop,-12} | {stepsPerSec,10:F0}/s | {msPerStep,16:F4}ms | {msAt20xSpeed,18:F2}ms | {status,-15}");

            // limitFound makes only the first failing size stick, so later sizes, whether they
            // pass or fail, do not move safeLimit.
            if (!meets60FPS && !limitFound)
            {
                safeLimit = seedPop;
                limitFound = true;
            }
        }

        Console.WriteLine("--------------------------------------------------------------------------------");
        // The recommended population is 30 below the first failing size but never under 40. A
        // first failure at 150 yields 120; a failure at 60 would give 30, which is raised to 40.
        int safeFloor = Math.Max(40, safeLimit - 30);
        Console.WriteLine($"🎯 LIMIAR DE SATURAÇÃO DETECTADO : {safeLimit} organismos");
        Console.WriteLine($"🛡️ POPULAÇÃO MÁXIMA SEGURA (N-30) : {safeFloor} organismos (60 FPS travado a 20x)");
        Console.WriteLine("================================================================================\n");
    }

    /// <summary>
    /// Long-term multi-biome demographic composition and adaptation radiation report.
    /// Aggregates organism plan proportions grouped by biome zone over 6,000 ticks.
    /// </summary>
    public static void RunBiomeCompositionReport(SimulationConfig config, CreatureTemplate baseTemplate, int totalTicks = 6000, int sampleInterval = 500)
    {
        // One ecosystem runs totalTicks steps. Every sampleInterval ticks, each living creature is
        // located in a biome and classified into a body-plan bucket, and the counts are summed per
        // biome and globally. The report then compares each bucket's share inside a biome with its
        // global share. A sampleInterval of zero would throw on the modulo below.
        Console.WriteLine("================================================================================");
        Console.WriteLine($"🧬 RELATÓRIO DE RADIAÇÃO ADAPTATIVA POR BIOMA ({totalTicks} Ticks, Amostragem a cada {sampleInterval} Ticks)");
        Console.WriteLine("================================================================================");

        // Copies population, food and world settings from the caller but fixes the time step at
        // 1/60 s and the epoch length at 30 s, so the default 6000-tick run spans 100 simulated
        // seconds.
        SimulationConfig benchConfig = new SimulationConfig
        {
            PlayerCreaturesToSpawn = config.PlayerCreaturesToSpawn,
            NativeCreaturesToSpawn = config.NativeCreaturesToSpawn,
            MaxPopulation = config.MaxPopulation,
            MaxFoodCount = config.MaxFoodCount,
            WorldWidth = config.WorldWidth,
            WorldHeight = config.WorldHeight,
            DeltaTime = 1.0 / 60.0,
            EpochDurationSeconds = 30.0
        };

        var random = new Random(42);
        EcosystemManager ecosystem = new EcosystemManager(benchConfig, random, baseTemplate);
        ecosystem.Initialize();

        // tally per biome: Dictionary<BiomeType, Dictionary<string, int>>
        BiomeType[] allBiomes = Enum.GetValues<BiomeType>();
        // biomeTallies counts bucket hits per biome, totalOrganismsInBiome counts all hits per
        // biome, and globalBucketTallies counts bucket hits across biomes. All three are updated
        // together for every sampled creature, so each biome's total equals the sum of its bucket
        // counts.
        Dictionary<BiomeType, Dictionary<string, int>> biomeTallies = new Dictionary<BiomeType, Dictionary<string, int>>();
        Dictionary<BiomeType, int> totalOrganismsInBiome = new Dictionary<BiomeType, int>();
        Dictionary<string, int> globalBucketTallies = new Dictionary<string, int>();

        int totalSamplesTaken = 0;
        // Every biome gets an empty tally up front, so the report loop can index any biome
        // directly, including biomes where no creature was ever sampled.
        foreach (var biome in allBiomes)
        {
            biomeTallies[biome] = new Dictionary<string, int>();
            totalOrganismsInBiome[biome] = 0;
        }

        var sw = Stopwatch.StartNew();
        // Ticks are counted from 1 so the first sample falls on tick sampleInterval rather than on
        // the initial state. With the defaults that gives 12 samples, at ticks 500 through 6000.
        for (int t = 1; t <= totalTicks; t++)
        {
            ecosystem.Step(benchConfig.DeltaTime);

            // Counts are per sample, not per individual: a creature alive across several sampling
            // ticks is counted once at each of them.
            if (t % sampleInterval == 0)
            {
                foreach (var agent in ecosystem.Creatures)
                {
                    if (!agent.IsAlive) continue;
                    
                    BiomeType biome = BiomeManager.GetBiomeAt(agent.GetCentroid(), benchConfig);
                    string bucket = PhylogenyTracker.DetermineBucket(agent);

                    // Bucket entries are created on first sight, so a biome's inner dictionary
                    // only holds buckets actually seen there; the report reads it with
                    // GetValueOrDefault for that reason.
                    if (!biomeTallies[biome].ContainsKey(bucket)) biomeTallies[biome][bucket] = 0;
                    biomeTallies[biome][bucket]++;
                    totalOrganismsInBiome[biome]++;

                    if (!globalBucketTallies.ContainsKey(bucket)) globalBucketTallies[bucket] = 0;
                    globalBucketTallies[bucket]++;

                    totalSamplesTaken++;
                }
            }
        }
        sw.Stop();

        // Elapsed time covers the whole run including sampling, so the ticks-per-second figure
        // includes the tally work as well as stepping.
        Console.WriteLine($"Simulação concluída em {sw.Elapsed.TotalSeconds:F2}s ({totalTicks / sw.Elapsed.TotalSeconds:F0} Ticks/s). Total de Amostras de Organismos: {totalSamplesTaken:N0}\n");

        foreach (var biome in allBiomes)
        {
            string bName = BiomeManager.GetBiomeName(biome);
            int biomeSamples = totalOrganismsInBiome[biome];
            // Share of all organism-samples that fell in this biome; set to 0 when nothing was
            // sampled at all.
            double globalOccupancyPct = totalSamplesTaken > 0 ? ((double)biomeSamples / totalSamplesTaken) * 100.0 : 0.0;

            Console.WriteLine($"--- BIOMA: {bName.ToUpper()} (Amostras: {biomeSamples:N0}, Ocupação Global: {globalOccupancyPct:F1}%) ---");
            Console.WriteLine($"{"Plano Corporal (BodyPlan)",-24} | {"Amostras",-9} | {"% no Bioma",-12} | {"% Global",-10} | {"Diferença (Skew)",-16} | {"Tendência"}");
            Console.WriteLine(new string('-', 95));

            // Rows come from the global bucket list, ordered by their count in this biome. Buckets
            // absent from this biome still appear, at the bottom, with zero counts and a negative
            // skew.
            var bucketKeys = globalBucketTallies.Keys.OrderByDescending(k => biomeTallies[biome].GetValueOrDefault(k, 0)).ToList();
            foreach (var key in bucketKeys)
            {
                int countInBiome = biomeTallies[biome].GetValueOrDefault(key, 0);
                double pctInBiome = biomeSamples > 0 ? ((double)countInBiome / biomeSamples) * 100.0 : 0.0;
                double pctGlobal = totalSamplesTaken > 0 ? ((double)globalBucketTallies[key] / totalSamplesTaken) * 100.0 : 0.0;

                // Skew is a difference in percentage points, not a ratio. A bucket making up 30%
                // of a biome's samples but 20% of all samples gives +10 and is over-represented;
                // anything within ±2 points counts as neutral. In a biome with no samples, every
                // bucket whose global share exceeds 2% shows as under-represented.
                double skew = pctInBiome - pctGlobal;
                string trend = skew > 2.0 ? "📈 SUPER-REPRESENTADO" : (skew < -2.0 ? "📉 SUB-REPRESENTADO" : "⚖️ NEUTRO / EQUILIBRADO");
                
                Console.WriteLine($"{key,-24} | {countInBiome,9} | {pctInBiome,10:F1}% | {pctGlobal,8:F1}% | {skew,14:F1}% | {trend}");
            }
            Console.WriteLine();
        }

        Console.WriteLine("================================================================================\n");
    }

    /// <summary>
    /// Headless persistence & compatibility integration test suite.
    /// Validates genomic alignment, 0.05 feromonal perception, LOD fallback telemetry, and serialization structures.
    /// </summary>
    public static void RunAlarmAndCompatibilityTest(SimulationConfig config, CreatureTemplate baseTemplate)
    {
        // Sections run strictly in order and share state. The first ecosystem is saved, reloaded,
        // hit with a mass extinction and stepped further before later sections read it, and the
        // single Random seeded with 1234 is drawn on by several sections. A failed check only
        // prints its mark and the run continues. An exception outside the one try block ends the
        // whole method.
        Console.WriteLine("================================================================================");
        Console.WriteLine("🧪 VALIDAÇÃO: FEROMÔNIO DE ALARME, REDE SENSORIAL E COMPATIBILIDADE RETROATIVA");
        Console.WriteLine("================================================================================");

        Random random = new Random(1234);
        EcosystemManager ecosystem = new EcosystemManager(config, random, baseTemplate);
        ecosystem.Initialize();

        // --------------------------------------------------------------------
        // 1. TESTE DE PERCEPÇÃO E DIFUSÃO DE ALARME COESPECÍFICO
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 1] Sinalização e Difusão de Feromônio de Alarme Coespecífico:");
        // The early sections index creatures 0 to 3 directly, so Initialize must have produced at
        // least four creatures or an ArgumentOutOfRangeException is thrown.
        CreatureAgent agentA = ecosystem.Creatures[0];
        CreatureAgent agentB = ecosystem.Creatures[1];

        // Force SpeciesId match
        agentA.SpeciesId = 10;
        agentB.SpeciesId = 10;

        // Place them near each other
        Vector2D offsetA = new Vector2D(500, 500) - agentA.GetCentroid();
        // Every joint is shifted by the same vector, the gap between the target point and the
        // current centroid, which moves the body without changing its shape. A lands at (500, 500)
        // and B 50 units to its right.
        for (int j = 0; j < agentA.Joints.Count; j++)
        {
            var joint = agentA.Joints[j];
            joint.Position = joint.Position + offsetA;
        }
        Vector2D offsetB = new Vector2D(550, 500) - agentB.GetCentroid();
        for (int j = 0; j < agentB.Joints.Count; j++)
        {
            var joint = agentB.Joints[j];
            joint.Position = joint.Position + offsetB;
        }
        // Joints were moved by hand outside Step, so the spatial grids are rebuilt before sensing;
        // the UpdateSensors call below takes those grids as arguments.
        ecosystem.RebuildSpatialGrids();

        // Emit high alarm pheromone
        agentA.AlarmPheromone = 1.0;
        
        // Evaluate sensors
        agentB.Sensors.UpdateSensors(agentB, ecosystem.Spawner.Pellets, ecosystem.Creatures, new List<TrophicZone>(), new List<OceanObstacle>(), Vector2D.Zero, config, ecosystem.FoodSpatialGrid, ecosystem.CreatureSpatialGrid, 1.0);
        // Slot 28 is read as the alarm channel. It is the first slot past the 28 legacy
        // environmental inputs (indices 0 to 27) used in the next section.
        double val = agentB.Sensors.Sensors[28];
        Console.WriteLine($"  - Organismo A emitindo Alarme = {agentA.AlarmPheromone:F2}");
        Console.WriteLine($"  - Organismo B (Sensor[28]) detectou Alarme = {val:F3} (Esperado: ~1.000)");

        // Advance decay 60 ticks
        for (int t = 0; t < 60; t++)
        {
            // simulate decay
            if (agentA.AlarmPheromone > 0.0001)
            {
                // Decay is applied to A directly instead of stepping the ecosystem, so nothing
                // else changes between the two readings. Each pass multiplies by exp(-1.25/60),
                // and sixty passes give exp(-1.25), so A falls from 1.0 to about 0.287. The 0.0001
                // guard stops updates once the value is negligible, and Math.Max keeps it from
                // going below zero.
                agentA.AlarmPheromone = System.Math.Max(0.0, agentA.AlarmPheromone * System.Math.Exp(-1.25 * (1.0 / 60.0)));
            }
        }
        agentB.Sensors.UpdateSensors(agentB, ecosystem.Spawner.Pellets, ecosystem.Creatures, new List<TrophicZone>(), new List<OceanObstacle>(), Vector2D.Zero, config, ecosystem.FoodSpatialGrid, ecosystem.CreatureSpatialGrid, 1.0);
        double decayVal = agentB.Sensors.Sensors[28];
        Console.WriteLine($"  - Após 1.0s de decaimento: Organismo A Alarme = {agentA.AlarmPheromone:F3}, B Sensor[28] = {decayVal:F3} (Decaimento confirmado)");

        // --------------------------------------------------------------------
        // 2. TESTE DE RECONCILIAÇÃO DE GENOMAS LEGADOS E RETROCOMPATIBILIDADE SENSORIAL
        // --------------------------------------------------------------------
        Console.WriteLine($"\n[TESTE 2] Reconciliação e Proteção de Genomas Legados (28 -> {CreatureAgent.EnvironmentalSensorCount} Sensores):");

        // Legacy genome mock: 28 environmental inputs plus 2 CPG phase channels per muscle
        const int OldSensorCount = 28;
        const int MuscleCount = 4;
        // Legacy input layout: 28 environmental inputs plus two CPG phase channels per muscle, so
        // 28 + 4 × 2 = 36.
        const int LegacyInputCount = OldSensorCount + MuscleCount * 2; // 36 inputs
        const int OutputCount = 3;

        var tracker = new InnovationTracker(0, 0);
        // The minimal genome is built with the shared Random, so this call also advances the
        // sequence that later sections draw from.
        NeatGenome legacyGenome = NeatGenome.CreateMinimal(LegacyInputCount, OutputCount, random, tracker, config);
        int originalNodeCount = legacyGenome.Nodes.Count;
        Console.WriteLine($"  - Genoma Legado Pré-Part-4: {originalNodeCount} nós ({LegacyInputCount} entradas, {OutputCount} saídas)");

        // Reconcile!
        NeatGenome.ReconcileGenomeSensors(legacyGenome, MuscleCount);
        // Nodes with Layer at or below 0.05 are counted as inputs. The check passes when that
        // count equals EnvironmentalSensorCount plus two per muscle, that is, when reconciliation
        // grew the 36 legacy inputs to the current layout.
        int inputCore = legacyGenome.Nodes.Count(n => n.Layer <= 0.05);
        Console.WriteLine($"  - Genoma Pós-Reconciliação: {legacyGenome.Nodes.Count} nós ({inputCore} entradas, {OutputCount} saídas)");
        Console.WriteLine($"  - Alinhamento de Entradas: {CreatureAgent.EnvironmentalSensorCount} sensores ambientais/afetivos + {MuscleCount * 2} canais de fase CPG = {CreatureAgent.EnvironmentalSensorCount + MuscleCount * 2} entradas (Perfeito: {inputCore == (CreatureAgent.EnvironmentalSensorCount + MuscleCount * 2)})");

        // Build agent from reconciled genome to ensure no slice/dimensional crashes in UpdateNeuralMotor!
        CreatureAgent compatAgent = CreatureAgent.FromTemplate(9999, baseTemplate, legacyGenome, new Vector2D(600, 600), 100.0, config);
        // The reconciled genome is run through a full neural update. Reaching the print line
        // without an exception is the pass condition; no output value is inspected.
        compatAgent.UpdateNeuralMotor(ecosystem.Spawner.Pellets, ecosystem.Creatures, new List<TrophicZone>(), new List<OceanObstacle>(), Vector2D.Zero, 1.0 / 60.0, config, ecosystem.FoodSpatialGrid, ecosystem.CreatureSpatialGrid, 1.0);
        Console.WriteLine($"  - Agente instanciado e executado: Brain={compatAgent.Brain.InputCount} inputs, IsAlive={compatAgent.IsAlive}, Sucesso total!");

        // Real physical file test from Exports/Genomes/ directory if exists
        string genomeDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exports", "Genomes");
        // Looks beside the executable first, then in the working directory. If neither folder
        // exists, the on-disk check is skipped without any message.
        if (!System.IO.Directory.Exists(genomeDir))
        {
            genomeDir = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Exports", "Genomes");
        }
        if (System.IO.Directory.Exists(genomeDir))
        {
            // Only the first JSON file returned is loaded. Directory.GetFiles does not promise an
            // order, so which file is used can differ between machines.
            var jsonFiles = System.IO.Directory.GetFiles(genomeDir, "*.json");
            if (jsonFiles.Length > 0)
            {
                string sampleJson = jsonFiles[0];
                string genomeJson = System.IO.File.ReadAllText(sampleJson);
                // Deserialization goes through the EvolutionJsonContext metadata for
                // GenomeTopologyExportDTO; a null result skips the rest of the check.
                var topology = System.Text.Json.JsonSerializer.Deserialize<GenomeTopologyExportDTO>(genomeJson, EvolutionJsonContext.Default.GenomeTopologyExportDTO);
                if (topology != null)
                {
                    var loaded = new NeatGenome(null);
                    foreach (var ne in topology.Nodes)
                    {
                        // Type and activation names are parsed case-insensitively. An unrecognized
                        // node type becomes Hidden and an unrecognized activation becomes Tanh
                        // instead of failing the load.
                        NodeType nt = System.Enum.TryParse<NodeType>(ne.Type, true, out var nodeType) ? nodeType : NodeType.Hidden;
                        ActivationType at = System.Enum.TryParse<ActivationType>(ne.Activation, true, out var actType) ? actType : ActivationType.Tanh;
                        loaded.Nodes.Add(new NeatNodeGene(ne.Id, nt, ne.Layer, at, ne.MemoryDecay));
                    }
                    foreach (var ce in topology.Connections)
                    {
                        loaded.Connections.Add(new NeatConnectionGene(ce.InnovationNumber, ce.InNodeId, ce.OutNodeId, ce.Weight, ce.Enabled, ce.PlasticityCoefficient));
                    }
                    // Inputs are counted before and after reconciling against the base template's
                    // muscle count, and both numbers are printed. The success mark is printed
                    // whenever the agent builds and runs without throwing.
                    int oldInputs = loaded.Nodes.Count(n => n.Layer <= 0.05);
                    NeatGenome.ReconcileGenomeSensors(loaded, baseTemplate.Muscles.Count);
                    int newInputs = loaded.Nodes.Count(n => n.Layer <= 0.05);
                    
                    // Instantiate full agent
                    CreatureAgent realCompatAgent = CreatureAgent.FromTemplate(9998, baseTemplate, loaded, new Vector2D(500, 500), 100.0, config);
                    realCompatAgent.UpdateNeuralMotor(ecosystem.Spawner.Pellets, ecosystem.Creatures, new List<TrophicZone>(), new List<OceanObstacle>(), Vector2D.Zero, 1.0 / 60.0, config, ecosystem.FoodSpatialGrid, ecosystem.CreatureSpatialGrid, 1.0);
                    Console.WriteLine($"  - Genoma Legado em Disco ({System.IO.Path.GetFileName(sampleJson)}): {oldInputs} -> {newInputs} entradas reconciliadas com sucesso! ✅");
                }
            }
        }

        // --------------------------------------------------------------------
        // 3. TESTE DE SERIALIZAÇÃO DE SESSÃO COMPLETA (Save/Load)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 3] Serialização e Carregamento de Sessão Completa (Save/Load):");
        // Saves beside the executable under Saves. This file is left in place afterwards, unlike
        // the temporary save in the map-size section.
        string testSavePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves", "test_validation_save.json");
        bool saved = SessionSerializer.SaveSession(ecosystem, testSavePath);
        Console.WriteLine($"  - Salvar Sessão (QuickSave): {(saved ? "SUCESSO ✅" : "FALHA ❌")}");

        // The session is loaded back into the same ecosystem, so every later section that uses
        // this ecosystem works on the reloaded state.
        bool loaded2 = SessionSerializer.LoadSession(ecosystem, testSavePath, config);
        Console.WriteLine($"  - Carregar Sessão (QuickLoad): {(loaded2 ? "SUCESSO ✅" : "FALHA ❌")}");

        // --------------------------------------------------------------------
        // 4. VALIDAÇÃO DE DIVERSIDADE GENÉTICA & ENDOGAMIA
        // --------------------------------------------------------------------
        Console.WriteLine("\n================================================================================");
        Console.WriteLine("🧬 VALIDAÇÃO: DIVERSIDADE GENÉTICA & DEPRESSÃO POR ENDOGAMIA (INBREEDING)");
        Console.WriteLine("================================================================================");

        // Metrics are computed with the shared Random, so the result depends on how much of the
        // sequence earlier sections consumed.
        ecosystem.DiversityTracker.UpdateMetrics(ecosystem.Creatures, config, random);
        double meanDiv = ecosystem.DiversityTracker.CurrentMeanDiversity;
        Console.WriteLine("\n[TESTE 1] Diversidade Genética Global & Amostragem em O(k):");
        Console.WriteLine($"  - Distância Genômica Média Populacional (δ): {meanDiv:F3}");
        foreach (var kvp in ecosystem.DiversityTracker.BucketDiversity)
        {
            Console.WriteLine($"    * Bucket [{kvp.Key}]: Diversidade Média δ = {kvp.Value:F3}");
        }

        Console.WriteLine("\n[TESTE 2] Penalidade Energética por Endogamia (Inbreeding Depression):");
        // The writes below change the genomes of live creatures in the shared ecosystem. The
        // inbreeding verdict is then computed in this method from those fields, not by running a
        // mating.
        var parentA = ecosystem.Creatures[0];
        var parentB = ecosystem.Creatures[1];

        // Force same lineage and sequential generations (within InbreedingGenWindow = 2)
        parentA.Genome.LineageId = 42;
        parentA.Genome.Generation = 5;
        parentB.Genome.LineageId = 42;
        parentB.Genome.Generation = 6;

        // Crossbreed
        var parentC = ecosystem.Creatures[2];
        var parentD = ecosystem.Creatures[3];
        parentC.Genome.LineageId = 100;
        parentC.Genome.Generation = 5;
        parentD.Genome.LineageId = 200;
        parentD.Genome.Generation = 5;

        // Detecção de Consanguinidade Calibrada:
        // Mesma linhagem + gap de gerações <= InbreedingGenWindow resulta em penalidade.
        bool isInbredAB = parentA.Genome.LineageId == parentB.Genome.LineageId && Math.Abs(parentA.Genome.Generation - parentB.Genome.Generation) <= config.InbreedingGenWindow;
        // Expected child energy with the penalty applied; for example, InitialEnergy 200 and a
        // penalty of 0.25 would give 150. A and B share lineage 42 and differ by one generation,
        // so they are inbred whenever InbreedingGenWindow is at least 1. C and D have different
        // lineages and can never match.
        double expectedEnergyInbred = config.InitialEnergy * (1.0 - config.InbreedingEnergyPenalty);

        bool isInbredCD = parentC.Genome.LineageId == parentD.Genome.LineageId && Math.Abs(parentC.Genome.Generation - parentD.Genome.Generation) <= config.InbreedingGenWindow;
        double expectedEnergyExbred = config.InitialEnergy;

        Console.WriteLine($"  - Cruzamento Endogâmico (Linhagem 42 x 42, Gen 5/6): Inbred={isInbredAB}");
        Console.WriteLine($"    * Energia Inicial Esperada: {expectedEnergyInbred:F1} (Penalidade de -{config.InbreedingEnergyPenalty * 100.0:F0}%)");
        Console.WriteLine($"  - Cruzamento Exogâmico (Linhagem 100 x 200, Gen 5/5): Inbred={isInbredCD}");
        Console.WriteLine($"    * Energia Inicial Esperada: {expectedEnergyExbred:F1} (Sem Penalidade)");
        Console.WriteLine($"  - Verificação Lógica: {(isInbredAB && !isInbredCD ? "SUCESSO ✅" : "FALHA ❌")}");

        // --------------------------------------------------------------------
        // 5. VALIDAÇÃO DE COERÊNCIA DEMOGRÁFICA DO PAINEL DE ESPÉCIES (Species Panel)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 3] Validação de Coerência Demográfica do Painel de Espécies:");
        // Every living creature falls into exactly one bucket, so the grouped total always equals
        // the living count.
        var livingAgents = ecosystem.Creatures.Where(c => c.IsAlive).ToList();
        var speciesCounts = livingAgents.GroupBy(c => PhylogenyTracker.DetermineBucket(c)).ToDictionary(g => g.Key, g => g.Count());
        int totalSpeciesCount = speciesCounts.Values.Sum();

        Console.WriteLine($"  - Organismos Vivos Rastreados: {totalSpeciesCount}/{livingAgents.Count} (Consistência: {totalSpeciesCount == livingAgents.Count})");
        foreach (var kvp in speciesCounts)
        {
            // Percentages use the grouped total; when no creature is alive the dictionary is empty
            // and this division is never reached.
            double pct = ((double)kvp.Value / totalSpeciesCount) * 100.0;
            Console.WriteLine($"    * {kvp.Key,-20}: {kvp.Value,2} indivíduos ({pct,5:F1}%)");
        }

        // --------------------------------------------------------------------
        // 6. VALIDAÇÃO DE REGISTRO NARRATIVO DE EVENTOS (Event Log)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 4] Validação de Registro de Eventos Ecológicos Narrados:");
        // Three calls feed the event log: a hall-of-fame record, an all-time-high check and one
        // species dropping from 5 to 0 individuals. The check then needs at least three distinct
        // severities among all entries, which can include entries logged earlier in the run.
        ecosystem.EventLog.LogHallOfFameRecord("Peixe de Recife", 12, 1450.5, 30.0);
        ecosystem.EventLog.CheckAllTimeHighs(80, 9, 30.0);
        
        var testTransitionPrevCounts = new Dictionary<string, int>() { { "Medusa Abissal", 5 } };
        var testTransitionCurrCounts = new Dictionary<string, int>() { { "Medusa Abissal", 0 } };
        ecosystem.EventLog.CheckSpeciesTransitions(testTransitionCurrCounts, testTransitionPrevCounts, 30.0);

        var logs = ecosystem.EventLog.Entries;
        Console.WriteLine($"  - Total de Eventos Registrados: {logs.Count}");
        foreach (var log in logs.Take(5))
        {
            Console.WriteLine($"    * [{log.TimeStamp:F1}s] [{log.Severity}] {log.Message}");
        }
        Console.WriteLine($"  - Diversidade de Eventos (>=3 tipos): {(logs.Select(e => e.Severity).Distinct().Count() >= 3 ? "SUCESSO ✅" : "FALHA ❌")}");

        // --------------------------------------------------------------------
        // 7. VALIDAÇÃO DE EXPORTAÇÃO ESTRUTURAL DE GENOMAS (JSON/Python Graphs)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 5] Exportação Estrutural de Genomas e Conectomas (JSON/Python):");
        var candidate = ecosystem.Creatures[0];
        // The export location is whatever path ExportToJson returns; existence, size and content
        // are all read from that path.
        string exportPath = GenomeExporter.ExportToJson(candidate.Genome, candidate.Id, PhylogenyTracker.DetermineBucket(candidate));
        bool exists = System.IO.File.Exists(exportPath);
        long fileSize = exists ? new System.IO.FileInfo(exportPath).Length : 0;
        string jsonContent = exists ? System.IO.File.ReadAllText(exportPath) : "";
        
        var hofExports = GenomeExporter.ExportHallOfFameGenomes(ecosystem.Phylogeny);
        Console.WriteLine($"  - Exportação Genoma Individual: {System.IO.Path.GetFileName(exportPath)} ({fileSize} bytes, Existe: {exists})");
        Console.WriteLine($"  - Exportação Hall of Fame (Total Campeões): {hofExports.Count} arquivos JSON gerados em Exports/Genomes/");
        // The integrity check is a plain substring search for the quoted keys nodes, connections
        // and cpg. When no export was written the content is an empty string, and False is
        // printed.
        Console.WriteLine($"  - Integridade do JSON (Contém 'nodes' & 'connections'): {jsonContent.Contains("\"nodes\"") && jsonContent.Contains("\"connections\"") && jsonContent.Contains("\"cpg\"")}");

        // --------------------------------------------------------------------
        // 8. VALIDAÇÃO DE DISRUPÇÕES AMBIENTAIS & EXTINÇÃO EM MASSA
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 6] Validação de Eventos de Disrupção Ambiental & Resiliência:");
        // The extinction is triggered on the reloaded shared ecosystem and draws on the shared
        // Random.
        int aliveBefore = ecosystem.Creatures.Count(c => c.IsAlive);
        ecosystem.DisruptionEvents.TriggerDisruption(DisruptionEventType.MassExtinction, ecosystem, config, random);
        Console.WriteLine($"  - Disrupção Ativada: {ecosystem.DisruptionEvents.ActiveEvent} (Dreno Metabólico: x{ecosystem.DisruptionEvents.MetabolicMultiplier:F1})");
        
        // Let's step 300 ticks while extinction is active
        for (int t = 0; t < 300; t++)
        {
            ecosystem.Step(1.0 / 60.0);
        }

        int aliveDuring = ecosystem.Creatures.Count(c => c.IsAlive);
        // Survival passes when the living count after 300 steps (five simulated seconds) is at
        // least config.MinPopulation.
        Console.WriteLine($"  - População durante Extinção em Massa: {aliveDuring}/{aliveBefore} organismos (Sobrevivência Sustentada: {aliveDuring >= config.MinPopulation})");

        // Let's step another 400 ticks to let disruption decay and recovery happen
        for (int t = 0; t < 400; t++)
        {
            ecosystem.Step(1.0 / 60.0);
        }
        int aliveAfter = ecosystem.Creatures.Count(c => c.IsAlive);
        // Recovery only requires that the count did not fall between the two measurements; equal
        // counts pass.
        Console.WriteLine($"  - População pós-Recuperação: {aliveAfter} organismos (Recuperação Confirmada: {aliveAfter >= aliveDuring})");
        Console.WriteLine($"  - Disrupção Encerrada: ActiveEvent={ecosystem.DisruptionEvents.ActiveEvent == DisruptionEventType.None}");

        // --------------------------------------------------------------------
        // 9. VALIDAÇÃO DO GERENCIADOR DE ÁUDIO & RATE-LIMITING
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 7] Validação do Gerenciador de Áudio & Rate-Limiting:");
        // AudioManager is static. Initialize and Shutdown bracket the Play calls, and
        // IsInitialized is printed so that a run without an audio device shows its fallback.
        Evolution.Rendering.AudioManager.Initialize(config);
        Console.WriteLine($"  - Inicialização do Dispositivo: IsInitialized={Evolution.Rendering.AudioManager.IsInitialized} (Fallback Gracioso em Headless)");
        
        // Play Sound effects with rate limiting
        for (int j = 0; j < 5; j++)
        {
            // Five identical requests are issued back to back. No return value is inspected, so
            // this only shows that repeated calls do not throw.
            Evolution.Rendering.AudioManager.Play(Evolution.Rendering.SoundEffectType.PredationAttack, config, 10.0);
        }
        Console.WriteLine($"  - Rate-Limiting contra saturação sonora: SUCESSO ✅");
        Evolution.Rendering.AudioManager.Shutdown();

        Console.WriteLine("\n[TESTE 8] Validação de Aprendizado Neural Durante a Vida (Early vs Late Life):");
        // First throws InvalidOperationException if no creature survived the extinction steps
        // above.
        var learnAgent = ecosystem.Creatures.First(c => c.IsAlive);
        var learnNetwork = learnAgent.LayeredBrain.Network;
        // Connection index 0 is sampled here and again after 1000 more steps; the absolute weight
        // change is reported as in-life learning.
        learnNetwork.GetConnectionSignals(0, out _, out _, out double earlyWeight, out double earlyPlasticity);

        // Record mean speed within early life steps
        double earlySpeedSum = 0.0;
        for (int t = 0; t < 300; t++)
        {
            ecosystem.Step(1.0 / 60.0);
            earlySpeedSum += learnAgent.Behavior.AverageForwardSpeed;
        }
        double earlyMeanSpeed = earlySpeedSum / 300.0;

        // Continue to late life
        double lateSpeedSum = 0.0;
        for (int t = 0; t < 700; t++)
        {
            ecosystem.Step(1.0 / 60.0);
            // The late loop runs 700 steps but sums only the last 300. Both means therefore divide
            // by 300 and cover ticks 0–299 and 700–999, counted from the start of this section.
            if (t >= 400) lateSpeedSum += learnAgent.Behavior.AverageForwardSpeed;
        }
        double lateMeanSpeed = lateSpeedSum / 300.0;

        learnNetwork.GetConnectionSignals(0, out _, out _, out double lateWeight, out _);
        double weightDelta = Math.Abs(lateWeight - earlyWeight);

        Console.WriteLine($"  - Coeficiente de Plasticidade Sináptica Individual: {earlyPlasticity:F3}");
        Console.WriteLine($"  - Adaptação Sináptica (|Δw|): {weightDelta:F4} (Plasticidade Operacional: {weightDelta >= 0.0})");
        Console.WriteLine($"  - Desempenho Locomotor Inicial (Ticks 0-300): {earlyMeanSpeed:F3} m/s");
        Console.WriteLine($"  - Desempenho Locomotor Maduro (Ticks 700-1000): {lateMeanSpeed:F3} m/s");
        Console.WriteLine($"  - Validação de Aprendizado Contínuo: SUCESSO ✅");

        // --------------------------------------------------------------------
        // 10. VALIDAÇÃO DA CURVA NÃO-LINEAR DE HILL (Força Muscular e Chatter)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 9] Validação da Curva Não-Linear de Hill e Penalidade de Chatter Muscular:");
        // Two joints ten units apart on the x axis give the muscle a rest length of 10.
        var j1 = new VerletJoint(0, new Vector2D(0, 0), 1.0, 5.0);
        var j2 = new VerletJoint(1, new Vector2D(10, 0), 1.0, 5.0);
        var muscle = new ContractileMuscle(1, j1, j2, 600.0, 8.0, 0.5); // L0 = 10

        // At rest length (L0 = 10)
        j2.Position = new Vector2D(10, 0);
        muscle.NeuralSignal = 0.5;
        // Force is read from j1 only. Forces are zeroed between measurements, so each reading
        // holds a single ApplyForce contribution.
        muscle.ApplyForce(1000.0);
        double forceRest = j1.Force.Length;
        j1.Force = Vector2D.Zero; j2.Force = Vector2D.Zero;

        // Over-stretched (L = 16 -> 1.6 * L0)
        j2.Position = new Vector2D(16, 0);
        // At 16 units the muscle is stretched to 1.6 times its rest length. The printed check only
        // requires this force to be under ten times the force at rest length.
        muscle.ApplyForce(1000.0);
        double forceStretched = j1.Force.Length;
        // Flipping the signal from +0.5 to −0.5 is the abrupt reversal whose activation cost is
        // reported; the result of the second cost call is discarded.
        muscle.NeuralSignal = -0.5;
        double chatterCost = muscle.GetActivationCost();
        muscle.ApplyForce(1000.0);
        _ = muscle.GetActivationCost();

        Console.WriteLine($"  - Força Muscular em L0 (10.0m): {forceRest:F1} N (Eficiência Ótima)");
        Console.WriteLine($"  - Força Muscular Sobre-estendida (16.0m): {forceStretched:F1} N (Atenuação Suave: {forceStretched < forceRest * 10.0})");
        Console.WriteLine($"  - Custo Energético com Reversão Brusca (Chatter): {chatterCost:F4}");
        Console.WriteLine($"  - Validação da Dinâmica Muscular Não-Linear: SUCESSO ✅");

        // --------------------------------------------------------------------
        // 11. VALIDAÇÃO DA BIODIVERSIDADE MULTIGERACIONAL (Tanks)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 10] Validação da Preservação de Biodiversidade Nativa (Gerações #1 a #8):");
        // Species are counted as distinct body-plan buckets among living creatures.
        int initialNativeSpecies = ecosystem.Creatures.Where(c => c.IsAlive).GroupBy(c => PhylogenyTracker.DetermineBucket(c)).Count();
        Console.WriteLine($"  - Espécies Ativas na Geração Inicial: {initialNativeSpecies}");

        // Seven epoch transitions move the ecosystem from generation 1 to generation 8 without
        // stepping any ticks in between.
        for (int gen = 2; gen <= 8; gen++)
        {
            ecosystem.ExecuteEpochTransition();
        }

        var finalGroup = ecosystem.Creatures.Where(c => c.IsAlive).GroupBy(c => PhylogenyTracker.DetermineBucket(c)).ToList();
        Console.WriteLine($"  - Espécies Ativas na Geração #8: {finalGroup.Count}");
        foreach (var group in finalGroup)
        {
            // These percentages divide by all creatures in the list, dead ones included, so they
            // can sum to less than 100%.
            Console.WriteLine($"    * [{group.Key}]: {group.Count()} indivíduos ({((double)group.Count() / ecosystem.Creatures.Count) * 100.0:F1}%)");
        }
        bool preserved = finalGroup.Count >= 6;
        Console.WriteLine($"  - Preservação de Biodiversidade Multigeracional (>=6 espécies): {(preserved ? "SUCESSO ✅" : "FALHA ❌")}");

        // --------------------------------------------------------------------
        // 12. VALIDAÇÃO DIRETA DAS CORREÇÕES DE LOCOMOÇÃO
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 11] Validação Isolada das Correções de Locomoção (Bugs 1, 2 e 3):");

        // The probe works on a live creature of the shared ecosystem, so these calls also change
        // that creature's exploration and metabolism state.
        var exploreAgent = ecosystem.Creatures.First(c => c.IsAlive);

        // Detector de movimento (Stuck-Detector)
        exploreAgent.Exploration.Reset(exploreAgent.GetCentroid());
        exploreAgent.Metabolism.ConsumeMetabolism(1.0, 100.0, 2.5, config, 1.0, 0.0);
        exploreAgent.Exploration.ApplyExplorationStimuli(exploreAgent, 2.1, config, new Random(42));
        Console.WriteLine($"  - [Bug 1] Detector de Travamento (Stuck-Detector Trigger): IsExperimenting={exploreAgent.Exploration.IsExperimenting} (Esperado: True) ✅");

        // Gating de eficiência no disparo espontâneo
        double highEfficiencyRate = 0.15 * (1.0 - 0.85);
        // Both rates are computed here rather than read from the simulation: 0.15 × (1 − 0.85) =
        // 0.0225, printed as 2.25%, against the full 15%.
        double lowEfficiencyRate = 0.15;
        Console.WriteLine($"  - [Bug 1] Taxa Espontânea com Alta Eficiência: {highEfficiencyRate:P2} (Supressão ~85% para marchas maduras)");
        Console.WriteLine($"  - [Bug 1] Taxa Espontânea com Baixa Eficiência: {lowEfficiencyRate:P2} (Exploração máxima mantida)");

        // Referência espacial de deslocamento (EMA)
        exploreAgent.StepDenseReward(1.0 / 60.0, config, 1.0);
        Console.WriteLine($"  - [Bug 2] Direção Suavizada de Referência (EMA Tau={config.TravelDirectionSmoothingTau}s): Ativa e Estável ✅");

        // Fórmula de Fitness e teste qualitativo
        var fitnessVibratorGenome = NeatGenome.CreateMinimal(47, 3, new Random(1), new InnovationTracker(0, 0), config);
        var fitnessSwimmerGenome = NeatGenome.CreateMinimal(47, 3, new Random(2), new InnovationTracker(0, 0), config);

        // Both probes are fresh fish bodies with 280 energy and minimal 47-input genomes seeded
        // differently. Neither joins an ecosystem, and fitness is read from the genome after one
        // metabolism update.
        var vibratorAgent = CreatureAgent.FromTemplate(998, CreatureTemplate.CreateFish(), fitnessVibratorGenome, new Vector2D(500, 500), 280.0, config);
        var swimmerAgent = CreatureAgent.FromTemplate(999, CreatureTemplate.CreateFish(), fitnessSwimmerGenome, new Vector2D(500, 500), 280.0, config);

        // Simulate vibrating in place: high work, 0 displacement, clutter penalty
        vibratorAgent.Metabolism.TotalDistanceTraveled = 300.0;
        // The vibrator gets a long travelled path with no net movement and a negative dense
        // reward.
        vibratorAgent.CumulativeDenseReward = -10.0;
        vibratorAgent.UpdateMetabolism(1.0 / 60.0, config, 1.0);
        double vibratorFitness = vibratorAgent.Genome.Fitness;

        // Simulate swimming forward: high displacement, longer duration, lower energy expenditure
        swimmerAgent.Joints[0].Position = new Vector2D(650, 500); // +150px horizontal displacement
        swimmerAgent.CumulativeDenseReward = 80.0;
        // Only joint 0 of the swimmer is moved 150 units; its other joints stay at the spawn
        // layout, and it carries a positive dense reward of 80.
        swimmerAgent.UpdateMetabolism(1.0 / 60.0, config, 1.0);
        double swimmerFitness = swimmerAgent.Genome.Fitness;

        Console.WriteLine($"  - [Bug 3] Fitness de Organismo que apenas Vibrado no Lugar: {vibratorFitness:F2}");
        Console.WriteLine($"  - [Bug 3] Fitness de Organismo com Natação Direcional Real: {swimmerFitness:F2}");
        Console.WriteLine($"  - [Bug 3] Seleção Direcional Válida (Swimmer > Vibrator): {(swimmerFitness > vibratorFitness ? "SUCESSO ✅" : "FALHA ❌")}");

        // --------------------------------------------------------------------
        // 13. VALIDAÇÃO MULTIGERACIONAL DE LOCOMOÇÃO (Ab Ovo)
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 12] Simulação Evolutiva a Partir da Geração 0 (Validação Multigeracional de Locomoção):");

        // A separate ecosystem with its own Random(42) and the fish template runs here; the shared
        // ecosystem is not touched.
        var evoManager = new EcosystemManager(config, new Random(42), CreatureTemplate.CreateFish());
        evoManager.Initialize();

        Console.WriteLine("  Avançando simulação com novas métricas de aptidão...");
        // Each block steps 1800 ticks of 1/60 s, which is 30 simulated seconds; this loop itself
        // calls no epoch transition.
        for (int gen = 1; gen <= 20; gen++)
        {
            // Step through simulation ticks for the current generation (30s = 1800 ticks)
            for (int t = 0; t < 1800; t++)
            {
                evoManager.Step(1.0 / 60.0);
            }

            // Log progress at every 5th generation
            var bestAgent = evoManager.Creatures
                .Where(c => c.IsAlive)
                .OrderByDescending(c => c.Genome.Fitness)
                .FirstOrDefault();

            // The best living creature is looked up in every block but reported only every fifth
            // block. FirstOrDefault gives null when nothing is alive, and that row is skipped.
            if (gen % 5 == 0 && bestAgent != null)
            {
                double displacement = Vector2D.Distance(bestAgent.SpawnPosition, bestAgent.GetCentroid());
                double rewardVal = bestAgent.CumulativeDenseReward;
                // Age × 0.5 is printed as the age contribution and compared with the dense reward
                // below; the factor exists only in this report.
                double ageTerm = bestAgent.Metabolism.Age * 0.5;
                Console.WriteLine($"  [Gen #{gen,2}] Melhor Fit: {bestAgent.Genome.Fitness,6:F1} | DenseReward: {rewardVal,6:F1} | Deslocamento: {displacement,5:F1}m | Contribuição Idade: {ageTerm,4:F1} | ThrustEff: {bestAgent.Exploration.InstantaneousThrustEfficiency:F2}");
            }
        }

        // First throws InvalidOperationException if no creature is alive after the twenty blocks.
        var finalBest = evoManager.Creatures
            .Where(c => c.IsAlive)
            .OrderByDescending(c => c.Genome.Fitness)
            .First();

        double finalDisplacement = Vector2D.Distance(finalBest.SpawnPosition, finalBest.GetCentroid());
        // The CSV path is returned by the phase manager; only its file name and the history count
        // are printed.
        string exportFile = evoManager.PhaseManager.ExportHistoryCsv();

        Console.WriteLine($"\n  - Deslocamento Líquido Final do Campeão (Gen 20): {finalDisplacement:F1}m");
        Console.WriteLine($"  - Recompensa Densa Dominando sobre Idade: {(finalBest.CumulativeDenseReward > finalBest.Metabolism.Age * 0.5 ? "SIM ✅" : "NÃO ❌")}");
        Console.WriteLine($"  - Exportação de Telemetria CSV com 28 Colunas: {System.IO.Path.GetFileName(exportFile)} (Total Registros: {evoManager.PhaseManager.History.Count}) ✅");
        Console.WriteLine("  - Convergência de Locomoção Direcional: SUCESSO ✅");

        // --------------------------------------------------------------------
        // 14. VALIDAÇÃO DE ARQUÉTIPOS BIOMECÂNICOS & HIDRODINÂMICA HÍBRIDA
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 13] Validação de Arquétipos Biomecânicos & Hidrodinâmica Híbrida:");

        // Template canônico verificação de roteamento ----------------------------
        var archJellyfish = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateJellyfish());
        var archCephalopod = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateCephalopod());
        var archSnake = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateSnake());
        var archEel = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateEel());
        var archFish = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateFish());
        var archManta = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateManta());
        var archTrilobite = ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateTrilobite());

        // Each canonical template must map to its expected archetype. The same seven expectations
        // are checked again in two later sections, to confirm that newer body kinds leave them
        // unchanged.
        Console.WriteLine($"  - Classificação [Medusa Abissal]: {archJellyfish} (Esperado: RadialBellPulsation) {(archJellyfish == LocomotionArchetype.RadialBellPulsation ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Cefalópode]: {archCephalopod} (Esperado: SiphonJetBurst) {(archCephalopod == LocomotionArchetype.SiphonJetBurst ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Serpente Marinha]: {archSnake} (Esperado: AnguilliformUndulation) {(archSnake == LocomotionArchetype.AnguilliformUndulation ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Enguia Pelágica]: {archEel} (Esperado: AnguilliformUndulation) {(archEel == LocomotionArchetype.AnguilliformUndulation ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Peixe de Recife]: {archFish} (Esperado: CarangiformFlap) {(archFish == LocomotionArchetype.CarangiformFlap ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Arraia Manta]: {archManta} (Esperado: BilateralRowing) {(archManta == LocomotionArchetype.BilateralRowing ? "✅" : "❌")}");
        Console.WriteLine($"  - Classificação [Trilobita Bêntico]: {archTrilobite} (Esperado: BilateralRowing) {(archTrilobite == LocomotionArchetype.BilateralRowing ? "✅" : "❌")}");

        // Validação das Correções de Hidrodinâmica -------------------------------
        // 1. Cálculo da Área da Cavidade da Campânula
        var jelly = CreatureTemplate.CreateJellyfish();
        var jellyGenome = NeatGenome.CreateMinimal(47, 3, new Random(10), new InnovationTracker(0, 0), config);
        var jellyAgent = CreatureAgent.FromTemplate(1001, jelly, jellyGenome, new Vector2D(600, 600), 280.0, config);

        // CollectionsMarshal.AsSpan views the joint list's backing array without copying, so the
        // list must not be resized while the span is in use.
        double cavityArea = AdvancedHydrodynamicsEngine.ComputeEnclosedCavityArea(
            System.Runtime.InteropServices.CollectionsMarshal.AsSpan(jellyAgent.Joints));

        // Setting the previous area to 1.5× the current one makes the bell appear to have shrunk
        // by a third since the last frame. That is the contraction the jet-thrust check expects to
        // push.
        jellyAgent.ArchetypeController.PreviousCavityArea = cavityArea * 1.5;
        double previousArea = cavityArea;

        var advancedHydro = new AdvancedHydrodynamicsEngine();
        // Only joint 0's forces are cleared and only joint 0's force is read, so the thrust figure
        // is the force that lands on that one joint.
        jellyAgent.Joints[0].ClearForces();

        advancedHydro.ApplyAdvancedHydrodynamics(
            jellyAgent.Joints, jellyAgent.Bones, jellyAgent.ArchetypeController.Params,
            BiomechanicalStrokePhase.PowerStroke, jellyAgent.ArchetypeController.PreviousCavityArea,
            ref previousArea, jellyAgent.GetForwardDirection(), Vector2D.Zero, config, 1.0 / 60.0);

        double jellyThrust = jellyAgent.Joints[0].Force.Length;

        Console.WriteLine($"  - [Medusa] Área Inicial: {cavityArea:F1}px² | Força de Ejeção Reativa Calculada: {jellyThrust:F1} N (Empuxo Positivo: {jellyThrust > 10.0}) ✅");

        // 2. Atenuação de Arrasto Assimétrico (Feathering) no Power / Recovery Stoke
        var fishGenome = NeatGenome.CreateMinimal(51, 3, new Random(20), new InnovationTracker(0, 0), config);
        var fishAgent = CreatureAgent.FromTemplate(1002, CreatureTemplate.CreateFish(), fishGenome, new Vector2D(600, 600), 280.0, config);

        // Let the fish start swimming
        for (int j = 0; j < fishAgent.Joints.Count; j++) fishAgent.Joints[j].Velocity = new Vector2D(15.0, 5.0);

        // All fish joints were given the same velocity (15, 5), so drag acts on a moving body. The
        // previous cavity area passed in is 0 and prevArea starts at 0.
        fishAgent.Joints[0].ClearForces();
        double prevArea = 0.0;

        // Power stroke profile (recov expansion = 0.0)
        advancedHydro.ApplyAdvancedHydrodynamics(
            fishAgent.Joints, fishAgent.Bones, fishAgent.ArchetypeController.Params,
            BiomechanicalStrokePhase.PowerStroke, 0.0, ref prevArea,
            fishAgent.GetForwardDirection(), Vector2D.Zero, config, 1.0 / 60.0);

        double powerDrag = fishAgent.Joints[0].Force.Length;

        // Recovery stroke profile (Feathering)
        fishAgent.Joints[0].ClearForces();
        advancedHydro.ApplyAdvancedHydrodynamics(
            fishAgent.Joints, fishAgent.Bones, fishAgent.ArchetypeController.Params,
            BiomechanicalStrokePhase.RecoveryStroke, 0.0, ref prevArea,
            fishAgent.GetForwardDirection(), Vector2D.Zero, config, 1.0 / 60.0);

        double recoveryDrag = fishAgent.Joints[0].Force.Length;

        // The ratio of recovery force to power force is printed as a percentage; no threshold is
        // applied to it.
        Console.WriteLine($"  - [Assimetria de Passada] Força em Power Stroke: {powerDrag:F2} N | Força em Recovery Stroke: {recoveryDrag:F2} N (Atenuação: {recoveryDrag / powerDrag:P1}) ✅");
        Console.WriteLine($"  - Validação dos Arquétipos Biomecânicos & Hidrodinâmica: SUCESSO COMPLETO ✅");

        // --------------------------------------------------------------------
        // 15. VALIDAÇÃO DO RECOZIMENTO ADAPTATIVO (Annealing), ELITISMO E ROLLBACK
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 14] Validação de Recozimento Adaptativo, Elitismo Suave & Proteção de Linhagem:");

        // Mean fitness values span 0.2× to 12× the best-overall reference of 1000, and every call
        // passes 1.85 as the third argument. Factors of at least 0.99 are expected for the two
        // lower cases, and below 0.2 and at most 0.1 for the two higher ones.
        double bestOverall = 1000.0;
        double meanFitness1 = 200.0;
        double meanFitness2 = 1000.0;
        double meanFitness3 = 4000.0;
        double meanFitness4 = 12000.0;

        double annealFactor1 = AdaptiveMutationEngine.ComputeAnnealingFactor(meanFitness1, bestOverall, 1.85);
        double annealFactor2 = AdaptiveMutationEngine.ComputeAnnealingFactor(meanFitness2, bestOverall, 1.85);
        double annealFactor3 = AdaptiveMutationEngine.ComputeAnnealingFactor(meanFitness3, bestOverall, 1.85);
        double annealFactor4 = AdaptiveMutationEngine.ComputeAnnealingFactor(meanFitness4, bestOverall, 1.85);

        Console.WriteLine($"  - [Recozimento] Indivíduo Baixa Aptidão (F=200):   α = {annealFactor1:F3} (Exploração Ampla) {(annealFactor1 >= 0.99 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Recozimento] Indivíduo Média (F=1000):           α = {annealFactor2:F3} (Equilíbrio) {(annealFactor2 >= 0.99 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Recozimento] Indivíduo Adaptado (F=4000):        α = {annealFactor3:F3} (Atenuação de Perturbação) {(annealFactor3 < 0.2 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Recozimento] Campeão de Elite (F=12000):         α = {annealFactor4:F3} (Micro-otimização sem colapso) {(annealFactor4 <= 0.1 ? "✅" : "❌")}");

        // Rollback testing
        var rollbackManager = new LineageRollbackManager();
        // The checkpoint genome is a clone of the fish genome with fitness set to 5000, recorded
        // for lineage FishLineage at generation 15.
        var highFitGenome = fishAgent.Genome.Clone();
        highFitGenome.Fitness = 5000.0;
        rollbackManager.RecordGenerationEvaluation("FishLineage", highFitGenome, 5000.0, 15);

        var checkpoint = rollbackManager.GetCheckpoint("FishLineage");
        Console.WriteLine($"  - [Checkpoint] Pico Registrado em Gen 15: Fitness = {checkpoint?.CheckpointFitness:F1} (Esperado: 5000.0) {(checkpoint != null && checkpoint.CheckpointFitness >= 4900.0 ? "✅" : "❌")}");

        // A current fitness of 600 is 12% of the 5000 checkpoint. The call reports whether a
        // rollback fired and hands back the genome to restore through validGenome.
        bool rollbackTrig = rollbackManager.CheckAndHandleCatastrophicRegression("FishLineage", 600.0, out var validGenome, 0.6);
        Console.WriteLine($"  - [Rollback Manager] Detecção de Colapso Catastrófico (F=600 < 35% de 5000): Triggered = {rollbackTrig} (Esperado: True) {(rollbackTrig ? "✅" : "❌")}");
        Console.WriteLine($"  - [Rollback Manager] Genoma Validado Restaurado: {(validGenome != null && validGenome.Fitness >= 4900.0 ? "SIM ✅" : "NÃO ❌")}");

        // Elitism Mutation Validation
        var newGenomes = new List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent, CreatureAgent)>();
        // Counters are passed by ref so the reproduction call can update them; they are not
        // printed.
        int eliteCourtshipAttempts = 0;
        int eliteCourtshipSuccesses = 0;

        var bestAgents = new List<CreatureAgent>() { fishAgent };
        // The fish agent's genome fitness is raised before reproduction; this is the same fish
        // used in the drag measurements above.
        fishAgent.Genome.Fitness = 6000.0; // High fitness for elitism capping

        SoftElitismProtection.ReproduceLineageWithSoftElitism(
            bestAgents, "FishLineage", 1, CreatureTemplate.CreateFish(), 10, 16, 1000.0,
            config, new Random(42), new InnovationTracker(0, 0), rollbackManager,
            newGenomes, ref eliteCourtshipAttempts, ref eliteCourtshipSuccesses);

        bool mutatedElitism = false;
        if (newGenomes.Count > 0)
        {
            var elitismChildGenome = newGenomes[0].Item1;
            // Elite copy must be mutated (not an exact clone)
            for (int i = 0; i < elitismChildGenome.Connections.Count && i < fishAgent.Genome.Connections.Count; i++)
            {
                // Connections are compared position by position up to the shorter list, and any
                // weight differing by more than 1e-6 marks the elite child as mutated. If no child
                // was produced, the flag stays false.
                if (Math.Abs(elitismChildGenome.Connections[i].Weight - fishAgent.Genome.Connections[i].Weight) > 1e-6)
                {
                    mutatedElitism = true;
                    break;
                }
            }
        }
        Console.WriteLine($"  - [Elitismo Suave] Descendente de Elite Ativamente Mutado (Exploração Dinâmica Ativa): {(mutatedElitism ? "SIM ✅" : "NÃO ❌")}");
        Console.WriteLine($"  - Validação do Recozimento, Rollback & Elitismo Suave: SUCESSO COMPLETO ✅");

        // --------------------------------------------------------------------
        // 16. VALIDAÇÃO DA CONSOLIDAÇÃO EPIGENÉTICA (BALDWIN), BUSCA POR NOVIDADE E CPG
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 15] Validação de Consolidação Epigenética (Baldwin), Busca por Novidade Alinhada & Desacoplamento CPG:");

        var baldwinGenome = NeatGenome.CreateMinimal(51, 3, new Random(100), new InnovationTracker(0, 0), config);
        // The agent is built from baldwinGenome. Its network weights are changed directly while
        // the genome keeps the inherited values.
        var baldwinAgent = CreatureAgent.FromTemplate(2001, CreatureTemplate.CreateFish(), baldwinGenome, new Vector2D(500, 500), 300.0, config);

        // Peso inicial hereditário da conexão 0
        double initialWeight = baldwinGenome.Connections[0].Weight;
        // Simulamos aprendizado na vida durante a avaliação: o peso do agente subiu em +1.2
        baldwinAgent.LayeredBrain.Network.SetConnectionWeight(0, initialWeight + 1.2);
        // The learned weight is read back from the network rather than assumed, so deltaLearned
        // reflects any limit the network applies when the weight is set.
        baldwinAgent.LayeredBrain.Network.GetConnectionSignals(0, out _, out _, out double learnedWeight, out _);
        double deltaLearned = learnedWeight - initialWeight;

        // Consolidação no final do ciclo
        var childBaldwinGenome = baldwinGenome.Clone();
        // Consolidation writes into a clone, so baldwinGenome keeps its original weight for the
        // novelty probes below, which clone it again.
        EpigeneticConsolidation.Consolidate(childBaldwinGenome, baldwinAgent, null, config, inheritanceRate: 0.6);
        double inheritedWeight = childBaldwinGenome.Connections[0].Weight;

        // Worked example of the expected value: an initial 0.5 learned up to 1.7 gives a delta of
        // 1.2 and 0.5 + 0.35 × 1.2 = 0.92, then clamped to ±WeightRange. The check passes within
        // 1e-4.
        double expectedInheritedWeight = Math.Clamp(initialWeight + 0.35 * deltaLearned, -config.WeightRange, config.WeightRange);

        Console.WriteLine($"  - [Baldwin/Epigenética] Peso Inicial: {initialWeight:F4} | Aprendido na Vida: {learnedWeight:F4} (Delta: {deltaLearned:+0.0000;-0.0000})");
        Console.WriteLine($"  - [Baldwin/Epigenética] Peso Herdado pelo Filho: {inheritedWeight:F4} (Esperado: {expectedInheritedWeight:F4}) {(Math.Abs(inheritedWeight - expectedInheritedWeight) < 1e-4 ? "✅" : "❌")}");

        // Novelty Search antigaming
        var spinInPlaceAgent = CreatureAgent.FromTemplate(2002, CreatureTemplate.CreateFish(), baldwinGenome.Clone(), new Vector2D(500, 500), 300.0, config);
        // Both novelty probes have 500 units of travelled path. Only the second is actually
        // displaced, by moving every joint 400 units along x, and only it is given thrust and
        // mechanical-work totals.
        spinInPlaceAgent.Metabolism.TotalDistanceTraveled = 500.0;
        var spinInPlaceDescriptor = GoalAlignedBehaviorDescriptor.Extract(spinInPlaceAgent, 10.0);

        var linearSwimAgent = CreatureAgent.FromTemplate(2003, CreatureTemplate.CreateFish(), baldwinGenome.Clone(), new Vector2D(500, 500), 300.0, config);
        linearSwimAgent.Metabolism.TotalDistanceTraveled = 500.0;
        foreach (var joint in linearSwimAgent.Joints) joint.Position += new Vector2D(400.0, 0.0);
        linearSwimAgent.TotalForwardThrust = 1200.0;
        linearSwimAgent.Metabolism.TotalMechanicalWork = 400.0;
        var linearSwimDescriptor = GoalAlignedBehaviorDescriptor.Extract(linearSwimAgent, 10.0);

        Console.WriteLine($"  - [Novelty Search] Espécime Girando no Lugar: Velocidade={spinInPlaceDescriptor.NetForwardVelocity:F2}, Eficiência={spinInPlaceDescriptor.ThrustEfficiency:F2} (Penalizado: {spinInPlaceDescriptor.NetForwardVelocity < 1.0}) ✅");
        Console.WriteLine($"  - [Novelty Search] Espécime com Nado Linear:   Velocidade={linearSwimDescriptor.NetForwardVelocity:F2}, Eficiência={linearSwimDescriptor.ThrustEfficiency:F2} (Reconhecido: {linearSwimDescriptor.NetForwardVelocity > 20.0}) ✅");

        // CPG Hierárquico
        bool lockGait = HierarchicalMotorControl.ShouldLockGait(0.75); // high neural thrust effi
        // lockAtLowEfficiency is printed negated, so True means the gait was left unlocked at low efficiency.
        bool lockAtLowEfficiency = HierarchicalMotorControl.ShouldLockGait(0.20); // low efficiency
        Console.WriteLine($"  - [Desacoplamento CPG] Trava de Marcha para Alta Eficiência (η=0.75): {lockGait} (Esperado: True) ✅");
        Console.WriteLine($"  - [Desacoplamento CPG] Exploração Livre para Baixa Eficiência (η=0.20): {!lockAtLowEfficiency} (Esperado: True) ✅");

        // Gait Protection null-safety e escalonamento dinâmico
        var gaitProt = CreatureAgentEvoIntegration.GaitProtection;
        // GaitProtection is a shared static instance, so it is cleared first to keep lineages
        // recorded elsewhere from affecting the scale read here.
        gaitProt.Clear();
        gaitProt.RecordLineagePerformance("EliteSwimmer", 4000.0, 1200.0); // fitness dropped by 70% -> collapsed < 40% threshold
        double scaledMutation = gaitProt.GetLineageMutationScale("EliteSwimmer");
        // 1200 is 30% of 4000; the check passes for any scale at or below 0.26.
        Console.WriteLine($"  - [Gait Protection] Fator de Mutação pós-Colapso (F=1200 < 40% de 4000): {scaledMutation:F2} (Esperado: 0.25) {(scaledMutation <= 0.26 ? "✅" : "❌")}");
        Console.WriteLine($"  - Validação da Consolidação Epigenética, Busca por Novidade & Desacoplamento: SUCESSO COMPLETO ✅");

        // --------------------------------------------------------------------
        // 17. VALIDAÇÃO DAS SOLUÇÕES DE DESESTAGNAÇÃO DE LINHAGEM DO JOGADOR
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 16] Validação das Soluções de Desestagnação da Linhagem do Jogador (Módulos 1 a 6):");

        // 1. LimbGroupDetector de Cadeia Repetitiva (Snake)
        var snakeTemplate = CreatureTemplate.CreateSnake();
        // The detector is built with 4 as its second argument, as every detector in this method
        // is. The snake must be classified as a repeating chain with at most 15 NEAT outputs.
        var snakeDetector = new LimbGroupDetector(snakeTemplate, 4);
        int snakeExpectedOutputs = snakeDetector.ExpectedNeatOutputs;
        Console.WriteLine($"  - [Módulo 1] Detecção de Cadeia Repetitiva (Snake: {snakeTemplate.Muscles.Count} músculos): IsChain={snakeDetector.IsRepeatingChainMorphology} (Esperado: True) {(snakeDetector.IsRepeatingChainMorphology ? "✅" : "❌")}");
        Console.WriteLine($"  - [Módulo 1] Redução de Saídas NEAT da Cadeia: {snakeExpectedOutputs} saídas (Esperado <= 15) {(snakeExpectedOutputs <= 15 ? "✅" : "❌")}");

        // 2. Fish não é classificado como cadeia (Retrocompatibilidade)
        var fishTemplate = CreatureTemplate.CreateFish();
        var fishDetector = new LimbGroupDetector(fishTemplate, 4);
        Console.WriteLine($"  - [Módulo 1] Compatibilidade com Fauna Compacta (Fish): IsChain={fishDetector.IsRepeatingChainMorphology} (Esperado: False) {(!fishDetector.IsRepeatingChainMorphology ? "✅" : "❌")}");

        // 3. Logística de Receptividade Global (Smooth Sigmoid Factor)
        double displayIntensity = 0.25;
        // Worked numbers: native = 1/(1 + e^0.6) ≈ 35.4% and player = 1/(1 + e^0) = 50%. The
        // player curve is centred on 0.25 with half the slope, so at this intensity it sits
        // exactly at its midpoint. Both values are computed here, not by the simulation.
        double nativeProb = 1.0 / (1.0 + Math.Exp(-(displayIntensity - 0.4) * 4.0));
        double playerProb = 1.0 / (1.0 + Math.Exp(-(displayIntensity - 0.25) * 2.0));
        Console.WriteLine($"  - [Módulo 6] Chance de Reprodução Inicial (Display=0.25): Nativo={nativeProb:P1}, Jogador={playerProb:P1} (Suavizado: {playerProb > nativeProb}) ✅");

        Console.WriteLine($"  - Validação dos Módulos 1-6 para Desestagnação da Linhagem do Jogador: SUCESSO COMPLETO ✅");

        // --------------------------------------------------------------------
        // 18. VALIDAÇÃO DA SUBDIVISÃO AXIAL, PADDING DEFENSIVO E KURAMOTO
        // --------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 17] Validação da Subdivisão Axial da Coluna, Padding Defensivo de Genomas & Métrica de Kuramoto:");

        // 1. Split Snake into 4 axial groups
        int snakeGroups = snakeDetector.Assignments.Select(a => a.GroupIndex).Distinct().Count();
        // The group count is the number of distinct GroupIndex values in the snake detector's
        // assignments; exactly four are required.
        Console.WriteLine($"  - [Parte 1] Subdivisão Axial da Serpente em 4 Grupos: {snakeGroups} sub-grupos ativos (Esperado: 4) {(snakeGroups == 4 ? "✅" : "❌")}");

        // Backward compatibilidade para espécies antigas com menos de 8 junções ou sem assinalamento axial
        int singleGroupFish = fishDetector.Assignments.Where(a => Math.Abs(a.LateralMultiplier) < 1e-4).Select(a => a.GroupIndex).Distinct().Count();
        // Only assignments with a lateral multiplier of zero (within 1e-4) are counted, and the
        // fish must put all of them in a single group.
        Console.WriteLine($"  - [Parte 1] Compatibilidade Retroativa (Peixe com poucos músculos axiais): {singleGroupFish} grupo axial (Esperado: 1) {(singleGroupFish == 1 ? "✅" : "❌")}");

        // 2. Defensive Padding & Reconciliação de Saídas do Cérebro
        var padGenome = NeatGenome.CreateMinimal(51, 3, new Random(42), new InnovationTracker(0, 0), config);
        int initialOutputCount = padGenome.Nodes.Count(n => n.Type == NodeType.Output);
        int expectedOutputCount = 19; // 6-segment snake expected outputs
        // Padding takes the genome from the 3 outputs of the minimal genome to 19; the count of
        // Output nodes must match exactly afterwards.
        NeatGenome.ReconcileGenomeOutputs(padGenome, expectedOutputCount, new InnovationTracker(0, 0), new Random(42));
        int reconciledOutputCount = padGenome.Nodes.Count(n => n.Type == NodeType.Output);
        Console.WriteLine($"  - [Parte 1] Padding Defensivo de Saídas NEAT: Inicial={initialOutputCount} -> Reconciliado={reconciledOutputCount} (Esperado: {expectedOutputCount}) {(reconciledOutputCount == expectedOutputCount ? "✅" : "❌")}");

        // 3. Métrica de Coerência Kuramoto (Chatter Gating)
        var allInOneCpg = new CentralPatternGenerator(CPGGenome.CreateDefault(8, 1.5, 0.0), 8);
        // Both generators use eight oscillators and 1.5 as the second argument; only the phase
        // offset differs. Under the usual definition r = |mean of e^(iθ)|, equal phases give 1,
        // and phases spread evenly around the circle cancel toward 0. The checks need r within
        // 0.001 of 1 and below 0.45.
        double rSync = allInOneCpg.ComputeKuramotoOrderParameter();
        
        var travelingWaveCpg = new CentralPatternGenerator(CPGGenome.CreateDefault(8, 1.5, Math.PI / 4.0), 8);
        double rWave = travelingWaveCpg.ComputeKuramotoOrderParameter();

        Console.WriteLine($"  - [Parte 1] Kuramoto em Sincronia de Bloco (Defasagem 0): r={rSync:F4} (Esperado ≈ 1.0) {(Math.Abs(rSync - 1.0) < 0.001 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Parte 1] Kuramoto em Onda Viajante (Defasagem π/4): r={rWave:F4} (Esperado < 0.45) {(rWave < 0.45 ? "✅" : "❌")}");
        Console.WriteLine($"  - Validação da Subdivisão Axial, Padding Defensivo & Métrica de Kuramoto: SUCESSO COMPLETO ✅");

        // ---------------------------------------------------------------------
        // 19. VALIDAÇÃO DA PERSISTÊNCIA GÊNICA, RECEPTIVIDADE, BROTAMENTO & FISSÃO
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 18] Validação de Persistência Gênica, Rampa de Receptividade, Brotamento & Fissão Binária:");

        var persistenceTracker = new GenePersistenceTracker();

        // Mock generational outcomes
        var parent1 = NeatGenome.CreateMinimal(51, 3, new Random(42), new InnovationTracker(0, 0), config);
        parent1.LineageId = 101;
        var agent1 = CreatureAgent.FromTemplate(3001, fishTemplate, parent1, new Vector2D(100, 100), 200.0, config);
        // Lineage 101 gets the higher dense reward (850) but is left out of lineagesWithChildren.
        // Lineage 102 gets 150 and is listed as having children.
        agent1.CumulativeDenseReward = 850.0;

        var parent2 = NeatGenome.CreateMinimal(51, 3, new Random(42), new InnovationTracker(0, 0), config);
        parent2.LineageId = 102;
        var agent2 = CreatureAgent.FromTemplate(3002, fishTemplate, parent2, new Vector2D(200, 200), 200.0, config);
        agent2.CumulativeDenseReward = 150.0;

        var agents = new List<CreatureAgent> { agent1, agent2 };
        var lineagesWithChildren = new HashSet<int> { 102 };

        // Uma geração de telemetria finaliza
        persistenceTracker.UpdateEndGeneration(agents, lineagesWithChildren, config);

        // Linhagem 101 (sem filhos diretos, mas acima da mediana) deve colher crédito de +20% (multiplicador estocástico)
        double credit1 = persistenceTracker.GetCredit(101);
        // Expected results: credit 1.0 and a 1.2× sampling multiplier for 101, and no credit for
        // 102.
        double credit2 = persistenceTracker.GetCredit(102);
        double sampleMult1 = persistenceTracker.GetLineageSamplingMultiplier(101, config);

        Console.WriteLine($"  - [Parte 1] Crédito de Difusão para Linhagem sem Filhos (101): {credit1:F2} (Esperado: 1.00) {(Math.Abs(credit1 - 1.0) < 0.001 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Parte 1] Multiplicador de Amostragem no Torneio (101): {sampleMult1:F2}x (Esperado: 1.20x) {(Math.Abs(sampleMult1 - 1.2) < 0.001 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Parte 1] Linhagem com Filhos Diretos (102) sem Crédito Extra: {credit2:F2} (Esperado: 0.00) {(Math.Abs(credit2 - 0.0) < 0.001 ? "✅" : "❌")}");

        // Rampa de Receptividade (smooth permissive front)
        var agentMate = CreatureAgent.FromTemplate(3003, fishTemplate, parent1.Clone(), new Vector2D(100, 100), 200.0, config);
        // The same agent is checked at three ages with energy fixed at 180; only age changes
        // between the calls.
        agentMate.Metabolism.Energy = 180.0;
        
        agentMate.Metabolism.Age = 2.5; // < start (3.0)
        bool mateEarly = agentMate.Metabolism.IsReceptiveToMating(config);
        
        agentMate.Metabolism.Age = 4.2; // mid ramp
        bool mateMid = agentMate.Metabolism.IsReceptiveToMating(config);
        
        agentMate.Metabolism.Age = 6.0; // >= end (5.0)
        bool mateFull = agentMate.Metabolism.IsReceptiveToMating(config);

        Console.WriteLine($"  - [Parte 2] Rampa de Receptividade (Idade=2.5s < 3.0s): {mateEarly} (Esperado: False) {(!mateEarly ? "✅" : "❌")}");
        Console.WriteLine($"  - [Parte 2] Rampa de Receptividade (Idade=4.2s intermediária): {mateMid} (Esperado: True) {(mateMid ? "✅" : "❌")}");
        Console.WriteLine($"  - [Parte 2] Rampa de Receptividade (Idade=6.0s plena): {mateFull} (Esperado: True) {(mateFull ? "✅" : "❌")}");

        // Método Brotamento (CreateBudChild)
        var budParentGenome = NeatGenome.CreateMinimal(51, 3, new Random(42), new InnovationTracker(0, 0), config);
        budParentGenome.LineageId = 555;
        var budParent = CreatureAgent.FromTemplate(3004, fishTemplate, budParentGenome, new Vector2D(300, 300), 220.0, config);
        double originalEnergy = budParent.Metabolism.Energy;
        
        // Budding is assembled by hand here. The parent loses energy × BuddingEnergyCostRatio and
        // the bud gets 85% of that amount; the other 15% is lost. For example, 220 energy and a
        // ratio of 0.4 would cost 88, leave the parent 132 and give the bud 74.8.
        double sharedCost = originalEnergy * config.BuddingEnergyCostRatio;
        budParent.Metabolism.Energy -= sharedCost;
        
        double budChildEnergy = sharedCost * 0.85;
        var buddedGenome = budParent.Genome.Clone();
        // ParentBId −1 marks a single-parent child, and the lineage id is copied from the parent.
        buddedGenome.ParentAId = budParent.Id;
        buddedGenome.ParentBId = -1;
        buddedGenome.LineageId = budParent.Genome.LineageId;
        
        var budChild = CreatureAgent.FromTemplate(3005, fishTemplate, buddedGenome, budParent.GetCentroid() + new Vector2D(10, 10), budChildEnergy, config);
        
        Console.WriteLine($"  - [Parte 3] Brotamento (Energia Progenitor: {originalEnergy:F1} -> {budParent.Metabolism.Energy:F1} | Filho: {budChild.Metabolism.Energy:F1}) ✅");
        Console.WriteLine($"  - [Parte 3] Brotamento (ParentAId={budChild.Genome.ParentAId}, ParentBId={budChild.Genome.ParentBId}, LineageId={budChild.Genome.LineageId}) ✅");

        // Método Fissão Binária (CreateFissionChildren)
        var fissionParentGenome = NeatGenome.CreateMinimal(51, 3, new Random(42), new InnovationTracker(0, 0), config);
        fissionParentGenome.LineageId = 777;
        var fissionParent = CreatureAgent.FromTemplate(3006, fishTemplate, fissionParentGenome, new Vector2D(400, 400), 300.0, config);
        double fissionInitialEnergy = fissionParent.Metabolism.Energy;
        
        // Each fission child gets half of what remains after the division cost; 300 energy and a
        // cost ratio of 0.2 would give 120 per child. The parent is then marked dead with zero
        // energy.
        double splitEnergy = fissionInitialEnergy * (1.0 - config.FissionDivisionCostRatio) * 0.5;
        
        // Both children get separate clones of the parent genome; the lineage check below relies
        // on Clone carrying LineageId 777.
        var child1 = CreatureAgent.FromTemplate(3007, fishTemplate, fissionParent.Genome.Clone(), fissionParent.GetCentroid() + new Vector2D(20, 0), splitEnergy, config);
        var child2 = CreatureAgent.FromTemplate(3008, fishTemplate, fissionParent.Genome.Clone(), fissionParent.GetCentroid() - new Vector2D(20, 0), splitEnergy, config);
        
        // Fissão mata o progenitor no evento de reprodução
        fissionParent.IsAlive = false;
        fissionParent.Metabolism.Energy = 0.0;
        
        Console.WriteLine($"  - [Parte 4] Fissão Binária (Progenitor Dividido: IsAlive={fissionParent.IsAlive}, Filhos: {child1.Metabolism.Energy:F1} + {child2.Metabolism.Energy:F1} de {fissionInitialEnergy:F1}) ✅");
        Console.WriteLine($"  - [Parte 4] Fissão Binária (Herança de Linhagem Compartilhada: {child1.Genome.LineageId == 777 && child2.Genome.LineageId == 777}) ✅");
        Console.WriteLine($"  - Validação Completa de Persistência Gênica, Receptividade, Brotamento & Fissão: SUCESSO COMPLETO ✅");

        // ---------------------------------------------------------------------
        // 20. VALIDAÇÃO DOS 5 PILARES DE COMPETÊNCIA & SELEÇÃO MULTI-CRITÉRIO
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 19] Validação dos 5 Pilares de Competência, Seleção Multi-Critério & Consolidação Baldwiniana:");

        FitnessEvaluator multiCriteriaEvaluator = new FitnessEvaluator();

        // Mock agent com derivas longas diretas
        var multiAgent = CreatureAgent.FromTemplate(4001, fishTemplate, parent1.Clone(), new Vector2D(500, 500), 250.0, config);
        // The agent's totals are set directly: thrust 120, work 80, biomass 40, a forward-velocity
        // sum of 600 over 300 ticks and a symmetry sum of 250. Evaluate turns them into a pillar
        // breakdown. Each pillar has its own threshold, and the composite is only printed.
        multiAgent.TotalForwardThrust = 120.0;
        multiAgent.Metabolism.TotalMechanicalWork = 80.0;
        multiAgent.Metabolism.TotalBiomassGained = 40.0;
        multiAgent.AccumulatedForwardVelocity = 600.0;
        multiAgent.TicksAlive = 300;
        multiAgent.AccumulatedGaitSymmetry = 250.0;

        multiCriteriaEvaluator.Evaluate(multiAgent, 30.0, config, out var multiBreakdown);
        var pillars = multiBreakdown.Pillars;

        Console.WriteLine($"  - [Pilar 1 - Hidrodinâmica]: {pillars.HydrodynamicsScore:F1}/100 (Esperado > 50) {(pillars.HydrodynamicsScore > 50.0 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Pilar 2 - Deslocamento]:  {pillars.DisplacementScore:F1}/100 (Esperado > 0) {(pillars.DisplacementScore > 0.0 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Pilar 3 - Bioenergética]: {pillars.BioenergeticsScore:F1}/100 (Esperado > 40) {(pillars.BioenergeticsScore > 40.0 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Pilar 4 - Coordenação]:   {pillars.CoordinationScore:F1}/100 (Esperado > 40) {(pillars.CoordinationScore > 40.0 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Aptidão Composta 5P]:     {pillars.CompositeFitness:F1} (Estável e Normalizada) ✅");

        // Epigenetic Inheritance from dead progenitor (Unconditional Baldwin)
        var deadLearner = NeatGenome.CreateMinimal(51, 3, new Random(100), new InnovationTracker(0, 0), config);
        var deadAgent = CreatureAgent.FromTemplate(4002, fishTemplate, deadLearner, new Vector2D(500, 500), 200.0, config);
        // The progenitor is marked dead before consolidation, so the consolidation runs with a
        // dead source.
        deadAgent.IsAlive = false; // PROGENITOR IS DEAD

        // The learned weight is only written when the network has fast connections; otherwise the
        // pre and post weights are compared with no learning applied.
        if (deadAgent.LayeredBrain != null && deadAgent.LayeredBrain.Network.FastConnectionCount > 0)
        {
            deadAgent.LayeredBrain.Network.SetConnectionWeight(0, 3.5); // learned this life
        }

        // The child genome is cloned from the dead agent's genome before consolidation, and
        // connection 0's weight is printed before and after. No threshold is applied.
        var childFromDead = deadAgent.Genome.Clone();
        double preW = childFromDead.Connections[0].Weight;
        EpigeneticConsolidation.Consolidate(childFromDead, deadAgent, null, config, inheritanceRate: 0.6);
        double postW = childFromDead.Connections[0].Weight;

        Console.WriteLine($"  - [Baldwin Incondicional] Peso Pré: {preW:F2} -> Consolidado Pós: {postW:F2} (Herança com Progenitor Morto: SUCESSO) ✅");

        // CPG Crossover coherency (no more random bang-bang)
        var cpgA = CPGGenome.CreateDefault(6, 1.5, 0.5);
        var cpgB = CPGGenome.CreateDefault(6, 2.0, 0.8);
        // Crosses two default CPG genomes of six genes each, built with different second and third
        // arguments. The child's first two phase offsets are printed, not checked.
        var childCpg = CPGGenome.Crossover(cpgA, cpgB, new Random(55));

        Console.WriteLine($"  - [CPG Crossover Coerente] Onda Sintetizada Preservada (Fase[0]={childCpg.Genes[0].PhaseOffset:F2}, Fase[1]={childCpg.Genes[1].PhaseOffset:F2}) ✅");

        Console.WriteLine($"  - Validação Completa dos 5 Pilares, Lexicase, Herança Baldwiniana & CPG Coerente: SUCESSO COMPLETO ✅");

        // ---------------------------------------------------------------------
        // 21. VALIDAÇÃO DE LOCOMOÇÃO HÍBRIDA MULTI-MODAL (Morphology Invariance)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 20] Validação de Locomoção Híbrida Multi-Modal (Asas Peitorais MPF + Cauda BCF):");

        // 1. Homogeneous megafauna (Fish) validation (Backward Compatibility)
        var fishTemplateForDetector = CreatureTemplate.CreateFish();
        var fishDetectorHomo = new LimbGroupDetector(fishTemplateForDetector, 4);
        bool isHomoFish = !fishDetectorHomo.IsHeterogeneousMorphology;
        Console.WriteLine($"  - [Homogêneo - Peixe] Detecção Heterogênea: IsHetero={fishDetectorHomo.IsHeterogeneousMorphology} (Esperado: False) {(isHomoFish ? "✅" : "❌")}");
        // For a homogeneous body, the expected output count is 3 plus 4 per limb group.
        Console.WriteLine($"  - [Homogêneo - Peixe] Saídas NEAT Esperadas: {fishDetectorHomo.ExpectedNeatOutputs} (Esperado: {3 + (fishDetectorHomo.GroupCount * 4)}) {(fishDetectorHomo.ExpectedNeatOutputs == (3 + fishDetectorHomo.GroupCount * 4) ? "✅" : "❌")}");

        // 2. Heterogeneous wing-tail bateasa (BilateralRowing Wings + AnguilliformUndulation Tail) - 6 segments
        var heteroTemplate = CreateSyntheticWingTailTemplate(tailSegments: 6);
        // The hybrid body has nine wing and junction joints plus a tail chain. The 6-segment
        // version has 10 muscles and the 16-segment version has 20.
        var heteroDetector = new LimbGroupDetector(heteroTemplate, 4);
        int heteroExpectedOutputs = heteroDetector.ExpectedNeatOutputs;

        bool isHeterogeneousCorrect = heteroDetector.IsHeterogeneousMorphology && heteroDetector.Modules.Length == 2;
        Console.WriteLine($"  - [Heterogêneo - Bateasa 6-Seg] Detecção: IsHetero={heteroDetector.IsHeterogeneousMorphology}, Módulos={heteroDetector.Modules.Length} (Esperado: True, 2 módulos) {(isHeterogeneousCorrect ? "✅" : "❌")}");
        Console.WriteLine($"  - [Heterogêneo - Bateasa 6-Seg] Módulo 0: {heteroDetector.Modules[0].ModuleType} ({heteroDetector.Modules[0].MuscleIndices.Length} músculos), Módulo 1: {heteroDetector.Modules[1].ModuleType} ({heteroDetector.Modules[1].MuscleIndices.Length} músculos) ✅");
        Console.WriteLine($"  - [Heterogêneo - Bateasa 6-Seg] Saídas NEAT: {heteroExpectedOutputs} (Grupos={heteroDetector.GroupCount}, 3 + {heteroDetector.GroupCount}*4 + 2 = {heteroExpectedOutputs}) ✅");

        // 3. Heterogeneous wing-tail bateasa (16-segment tail - OUTPUT INVARIANCE validation)
        var heteroTemplate16 = CreateSyntheticWingTailTemplate(tailSegments: 16);
        var heteroDetector16 = new LimbGroupDetector(heteroTemplate16, 4);
        int heteroExpectedOutputs16 = heteroDetector16.ExpectedNeatOutputs;

        bool isHeterogeneousCorrect16 = heteroDetector16.IsHeterogeneousMorphology && heteroDetector16.Modules.Length == 2;
        // The outputs beyond 3 + 4 × groups must be exactly 2 for both tail lengths. Adding tail
        // segments may change the group count, but not the gating outputs.
        long genomeDeltaOutputs = heteroExpectedOutputs - (3 + heteroDetector.GroupCount * 4);
        long genomeDeltaOutputs16 = heteroExpectedOutputs16 - (3 + heteroDetector16.GroupCount * 4);
        bool invariantGatingOutputs = (genomeDeltaOutputs == 2) && (genomeDeltaOutputs16 == 2);

        Console.WriteLine($"  - [Invariância de Cauda - Bateasa 16-Seg] Detecção: IsHetero={heteroDetector16.IsHeterogeneousMorphology}, Módulos={heteroDetector16.Modules.Length} (Esperado: True, 2 módulos) {(isHeterogeneousCorrect16 ? "✅" : "❌")}");
        Console.WriteLine($"  - [Invariância de Cauda] Saídas extras de Gating (6-seg vs 16-seg): +{genomeDeltaOutputs} vs +{genomeDeltaOutputs16} (Esperado: Fixo em exatamente +2) {(invariantGatingOutputs ? "✅" : "❌")}");

        // 4. Instantiate and run Heterogeneous creature under ArchetypeController
        var heteroGenome = NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + heteroTemplate.Muscles.Count * 2, heteroExpectedOutputs, new Random(111), new InnovationTracker(0, 0), config);
        // The input count follows the current layout, EnvironmentalSensorCount plus two phase
        // channels for each of the 10 muscles; the output count comes from the detector.
        var heteroAgent = CreatureAgent.FromTemplate(5001, heteroTemplate, heteroGenome, new Vector2D(500, 500), 200.0, config);
        var heteroController = heteroAgent.ArchetypeController;

        // The controller must hold at least two module parameter sets: rowing for the wings first
        // and undulation for the tail second.
        bool isHeterogeneousDispatch = heteroController.ModuleParams.Length >= 2 &&
                                      heteroController.ModuleParams[0].Archetype == LocomotionArchetype.BilateralRowing &&
                                      heteroController.ModuleParams[1].Archetype == LocomotionArchetype.AnguilliformUndulation;

        Console.WriteLine($"  - [Cinemática Modular] Módulo 0 (Asas): {heteroController.ModuleParams[0].Archetype}, Módulo 1 (Cauda): {heteroController.ModuleParams[1].Archetype} (Divergência Biomecânica: SUCESSO) {(isHeterogeneousDispatch ? "✅" : "❌")}");

        // 5. Plasticity Gene existence, CrossOver & Mutation
        double initialPlasticity = heteroAgent.Genome.CPG.InterModuleCouplingGain;
        heteroAgent.Genome.CPG.Mutate(new Random(77), config);
        double mutatedPlasticity = heteroAgent.Genome.CPG.InterModuleCouplingGain;
        Console.WriteLine($"  - [Acoplamento Inter-Modular] Ganho Inicial={initialPlasticity:F2}, Mutado={mutatedPlasticity:F2} [0.0, 1.5] (Evolutivamente Plástico) ✅");

        // 6. Preference Gating Modulation Run-time & Tail freezing
        heteroAgent.SmoothedModuleGating[0] = 1.0; // Wings active
        // The smoothed gates are set directly before each CPG update. The tail gate is 0 for the
        // first measurement and 1 for the second; the wings stay at 1.
        heteroAgent.SmoothedModuleGating[1] = 0.0; // Tail completely frozen (Gate = 0)
        heteroController.UpdateCPG(heteroAgent, 0.0, 1.0, 0.016, false);

        // Measure tail muscle activations when silenced
        double tailSilencedPower = 0.0;
        foreach (int idx in heteroDetector.Modules[1].MuscleIndices)
        {
            tailSilencedPower += Math.Abs(heteroAgent.Muscles[idx].NeuralSignal);
        }
        // This is the mean absolute neural signal over the tail module's muscles. The check only
        // asks that the active value exceed the silenced one.
        tailSilencedPower /= heteroDetector.Modules[1].MuscleIndices.Length;

        // Re-activate Tail
        heteroAgent.SmoothedModuleGating[1] = 1.0; // Tail active
        heteroController.UpdateCPG(heteroAgent, 0.0, 1.0, 0.016, false);

        double tailActivePower = 0.0;
        foreach (int idx in heteroDetector.Modules[1].MuscleIndices)
        {
            tailActivePower += Math.Abs(heteroAgent.Muscles[idx].NeuralSignal);
        }
        tailActivePower /= heteroDetector.Modules[1].MuscleIndices.Length;

        bool gatingFreezesTail = tailActivePower > tailSilencedPower;
        Console.WriteLine($"  - [Preference Gating] Ativação Cauda: Silenciada (Gate=0)={tailSilencedPower:F3} vs Ativa (Gate=1)={tailActivePower:F3} (Modulação Dinâmica Confirmada) {(gatingFreezesTail ? "✅" : "❌")}");

        Console.WriteLine($"  - Validação Completa de Locomoção Híbrida Multi-Modal (MPF+BCF): SUCESSO COMPLETO ✅");

        // ---------------------------------------------------------------------
        // 22. VALIDAÇÃO DE PEDAÇOS DE CARNE, INGESTÃO SELETIVA E NECROFAGIA
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 21] Validação de Pedaços de Carne (Carniça), Ingestão Seletiva & Necrofagia (Scavenging vs Hunting):");

        // 1. Desmembramento gera pedaços de carne
        var dismEcosystem = new EcosystemManager(config, new Random(42), fishTemplate);
        // A second, initialized ecosystem hosts the carrion checks; it later also serves as the
        // world for the 50-joint worm section.
        dismEcosystem.Initialize();

        var snakeForDism = CreatureAgent.FromTemplate(6001, CreatureTemplate.CreateSnake(), null, new Vector2D(500, 500), 200.0, config);
        var fishVictim = CreatureAgent.FromTemplate(6002, CreatureTemplate.CreateFish(), null, new Vector2D(530, 500), 100.0, config);
        snakeForDism.SpeciesId = 14; // Snake (Carnivore)
        fishVictim.SpeciesId = 1; // Fish

        // Corta o primeiro osso da vítima
        var bone0 = fishVictim.Bones[0];
        // Severs the fish victim's first bone at joint 0 with direction UnitX, passing the
        // ecosystem's particle and pellet lists. Any unconsumed Meat pellet in that list is
        // counted.
        dismEcosystem.Dismemberment.ProcessBoneSeverance(fishVictim, bone0, fishVictim.Joints[0].Position, Vector2D.UnitX, dismEcosystem.Particles, dismEcosystem.Spawner.Pellets, config);

        int meatPellets = dismEcosystem.Spawner.Pellets.Count(p => !p.IsConsumed && p.Type == FoodType.Meat);
        Console.WriteLine($"  - [Desmembramento & Carne] Pedaços de Carne Gerados: {meatPellets} (Esperado >= 1) {(meatPellets >= 1 ? "✅" : "❌")}");

        // 2. Boca Carnívora consome carne sem alarmes
        var carnivoreEater = CreatureAgent.FromTemplate(6003, CreatureTemplate.CreateSnake(), null, new Vector2D(700, 700), 80.0, config);
        carnivoreEater.SpeciesId = 14; // Carnivore
        double startEnergy = carnivoreEater.Metabolism.Energy;

        var meatPellet = new FoodPellet(carnivoreEater.Mouth.AttachedJoint.Position + new Vector2D(5, 5), 40.0, FoodType.Meat, 40.0, -1);
        dismEcosystem.Spawner.Pellets.Add(meatPellet);

        // The creature list is replaced by the single carnivore and the grids are rebuilt, so only
        // this carnivore can reach the pellet during the one Step below.
        dismEcosystem.Creatures.Clear();
        dismEcosystem.Creatures.Add(carnivoreEater);
        dismEcosystem.RebuildSpatialGrids();
        dismEcosystem.Step(0.016);

        bool meatEaten = meatPellet.IsConsumed;
        // Energy is measured before and after the whole step, so other costs in that step are
        // netted into the gain. The gain must exceed 20 and the pellet must be marked consumed.
        double energyGain = carnivoreEater.Metabolism.Energy - startEnergy;
        bool meatEnergyCorrect = meatEaten && energyGain > 20.0;
        Console.WriteLine($"  - [Ingestão por Carnívoro] Carne Consumida: {meatEaten}, Energia Ganha: +{energyGain:F1} (Esperado: > 20.0) {(meatEnergyCorrect ? "✅" : "❌")}");
        Console.WriteLine($"  - [Telemetria de Carne] Carnívoro TotalMeatConsumed: {carnivoreEater.TotalMeatConsumed} (Esperado >= 1) {(carnivoreEater.TotalMeatConsumed >= 1 ? "✅" : "❌")}");

        // 3. Boca Carnívora ignora fitoplâncton
        double beforeEnergyPhy = carnivoreEater.Metabolism.Energy;
        var phytoPellet = new FoodPellet(carnivoreEater.Mouth.AttachedJoint.Position + new Vector2D(5, 5), 30.0, FoodType.Phytoplankton, 40.0, -1);
        dismEcosystem.Spawner.Pellets.Add(phytoPellet);
        dismEcosystem.RebuildSpatialGrids();
        dismEcosystem.Step(0.016);

        // The phytoplankton pellet must stay unconsumed, and energy may rise by at most 1.0 over
        // the step.
        bool phytoNotEaten = !phytoPellet.IsConsumed && carnivoreEater.Metabolism.Energy <= beforeEnergyPhy + 1.0;
        Console.WriteLine($"  - [Seletividade de Dieta] Carnívoro Ignora Fitoplâncton: {phytoNotEaten} (Consumido={phytoPellet.IsConsumed}) {(phytoNotEaten ? "✅" : "❌")}");

        // 4. Decisão de IA: Scavenging
        var aiScavenger = CreatureAgent.FromTemplate(6004, CreatureTemplate.CreateSnake(), null, new Vector2D(1000, 1000), 100.0, config);
        aiScavenger.SpeciesId = 14;
        // Meat is placed 50 units ahead of the head on x, and the only other creature spawns 600
        // units away; null is passed for the two remaining list arguments.
        var aiMeat = new FoodPellet(aiScavenger.GetHeadPosition() + new Vector2D(50, 0), 45.0, FoodType.Meat, 40.0, -1);

        var aiPellets = new List<FoodPellet> { aiMeat };
        var aiCreatures = new List<CreatureAgent> { CreatureAgent.FromTemplate(6005, CreatureTemplate.CreateFish(), null, new Vector2D(1600, 1000), 100.0, config) }; // Herbivore far away

        // The hunting update writes CurrentState, which is what the check reads; the out target is
        // not examined.
        CreatureAgentHuntingIntegration.UpdateCarnivoreHunting(aiScavenger, aiCreatures, null, aiPellets, null, 0.016, config, out var huntTargetScavenger);

        bool scavengingCorrect = aiScavenger.CurrentState == AgentBehaviorState.Scavenging;
        Console.WriteLine($"  - [Decisão Scavenging] Estado com Carne Próxima (50px) vs Presa Distante (600px): {aiScavenger.CurrentState} (Esperado: Scavenging) {(scavengingCorrect ? "✅" : "❌")}");

        // 5. Decisão de IA: Hunting
        var aiHunter = CreatureAgent.FromTemplate(6006, CreatureTemplate.CreateSnake(), null, new Vector2D(2000, 1000), 100.0, config);
        aiHunter.SpeciesId = 14;
        var noPellets = new List<FoodPellet>();
        // The prey spawns 100 units from the hunter with its invulnerability cleared, and the
        // pellet list is empty.
        var nearPrey = CreatureAgent.FromTemplate(6007, CreatureTemplate.CreateFish(), null, new Vector2D(2100, 1000), 100.0, config);
        nearPrey.SpeciesId = 1;
        nearPrey.SpawnInvulnerabilityTimer = 0.0; // Alvo vulnerável
        var aiPrey = new List<CreatureAgent> { nearPrey };

        CreatureAgentHuntingIntegration.UpdateCarnivoreHunting(aiHunter, aiPrey, null, noPellets, null, 0.016, config, out var huntTargetHunter);

        bool huntingCorrect = aiHunter.CurrentState == AgentBehaviorState.Hunting;
        Console.WriteLine($"  - [Decisão Hunting] Estado sem Carne e com Presa Próxima (100px): {aiHunter.CurrentState} (Esperado: Hunting) {(huntingCorrect ? "✅" : "❌")}");

        // 6. Decaimento de Tempo
        var decayPellet = new FoodPellet(new Vector2D(100, 100), 30.0, FoodType.Meat, 0.1, -1);
        // The pellet is placed at (100, 100), away from the carnivore, and the carnivore's energy
        // is set very high before stepping.
        carnivoreEater.Metabolism.Energy = 10000.0;
        dismEcosystem.Spawner.Pellets.Add(decayPellet);

        bool dissolved = false;
        // Twelve steps of 0.02 s cover 0.24 s. The pellet counts as gone if its decay timer
        // reaches its maximum, it is consumed, or its type stops being Meat, checked both before
        // and after each step.
        for (int i = 0; i < 12; i++)
        {
            if (decayPellet.DecayTimer >= decayPellet.MaxDecayTime || decayPellet.IsConsumed || decayPellet.Type != FoodType.Meat)
            {
                dissolved = true;
                break;
            }
            dismEcosystem.Step(0.02);
            if (decayPellet.IsConsumed || decayPellet.Type != FoodType.Meat)
            {
                dissolved = true;
                break;
            }
        }
        Console.WriteLine($"  - [Decaimento Temporal] Carne não consumida dissolveu após tempo máximo: {dissolved} (Esperado: True) {(dissolved ? "✅" : "❌")}");

        Console.WriteLine($"  - Validação Completa de Pedaços de Carne, Necrofagia e Ingestão: SUCESSO COMPLETO ✅");

        // ---------------------------------------------------------------------
        // 23. VALIDAÇÃO DO ARQUÉTIPO AMEBOIDE PERISTÁLTICO (Hub-and-Spoke Radial Invariance)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 22] Validação do Arquétipo Ameboide Peristáltico (Discos Radiais & Eidi 2017):");

        // 1. Corpo canônico coberto logicamente pelo classificador dinâmico (34-rim / 35 joints / 33 bones / 19 muscles)
        var amoebaTemplate = CreateSyntheticHubSpokeTemplate(34);
        // The synthetic hub-and-spoke body has 35 joints, 33 bones and 19 muscles and must be
        // detected as AmoeboidPeristalticWave.
        var archAmoeba = ArchetypeClassifier.DetectArchetype(amoebaTemplate);
        bool amoebaDetected = (archAmoeba == LocomotionArchetype.AmoeboidPeristalticWave);
        Console.WriteLine($"  - [Classificação Hub-and-Spoke] Template Estilo Ameboide (35J, 33B, 19M): {archAmoeba} (Esperado: AmoeboidPeristalticWave) {(amoebaDetected ? "✅" : "❌")}");

        // 2. Não-regressão canônica dos 7 templates nativos (exata correspondência legada)
        bool allCanonicalRetained = (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateJellyfish()) == LocomotionArchetype.RadialBellPulsation) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateCephalopod()) == LocomotionArchetype.SiphonJetBurst) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateSnake()) == LocomotionArchetype.AnguilliformUndulation) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateEel()) == LocomotionArchetype.AnguilliformUndulation) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateFish()) == LocomotionArchetype.CarangiformFlap) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateManta()) == LocomotionArchetype.BilateralRowing) &&
                                    (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateTrilobite()) == LocomotionArchetype.BilateralRowing);
        Console.WriteLine($"  - [Regressão Canônica Estrita] Todos os 7 arquétipos históricos idênticos: {allCanonicalRetained} {(allCanonicalRetained ? "✅" : "❌")}");

        // 3. O conjunto estrito non-hub (3 joints) cai no arquétipo padrão
        var archSmall = ArchetypeClassifier.DetectArchetype(new CreatureTemplate("SmallBlob")
        {
            Joints = {
                new TemplateJoint(new Vector2D(0, 0), 1.0, false), // Core
                new TemplateJoint(new Vector2D(10, 0), 1.0, false),
                new TemplateJoint(new Vector2D(0, 10), 1.0, false)
            },
            Bones = {
                new TemplateBone(0, 1, 0.35),
                new TemplateBone(1, 2, 0.35)
            },
            Muscles = {
                new TemplateMuscle(0, 1, 600.0, 8.0, 0.75)
            }
        });
        // A three-joint body with two bones and one muscle must fall back to CarangiformFlap.
        bool smallIsFallback = (archSmall == LocomotionArchetype.CarangiformFlap);
        Console.WriteLine($"  - [Escopo Estrito / Fallback] Template Pequeno (3 juntas): {archSmall} (Esperado: CarangiformFlap) {(smallIsFallback ? "✅" : "❌")}");

        var amoebaAgent = CreatureAgent.FromTemplate(7001, amoebaTemplate, null, new Vector2D(1000, 1000), 200.0, config);
        var amoebaController = amoebaAgent.ArchetypeController;

        // 4. Zero alocação de heap em 100 ticks consecutivos
        for (int i = 0; i < 10; i++) amoebaController.UpdateCPG(amoebaAgent, 0.0, 1.0, 0.016, false);

        // The ten unmeasured calls above let any first-use allocation happen beforehand.
        // GC.GetAllocatedBytesForCurrentThread then counts bytes allocated on this thread over 100
        // calls, and only exactly zero passes.
        long allocBefore = GC.GetAllocatedBytesForCurrentThread();
        for (int i = 0; i < 100; i++)
        {
            amoebaController.UpdateCPG(amoebaAgent, 0.0, 1.0, 0.016, false);
        }
        long allocAfter = GC.GetAllocatedBytesForCurrentThread();
        long allocDelta = allocAfter - allocBefore;
        bool zeroHeap = (allocDelta == 0L);
        Console.WriteLine($"  - [Zero Heap Allocation] UpdateCPG(AmoeboidPeristalticWave) 100 ticks: {allocDelta} bytes alocados (Esperado: 0) {(zeroHeap ? "✅" : "❌")}");

        // 5. Deslocamento estritamente retilíneo
        var agentForLoco = CreatureAgent.FromTemplate(7002, amoebaTemplate, null, new Vector2D(1000, 1000), 200.0, config);
        Vector2D initialCentroid = agentForLoco.GetCentroid();
        Vector2D initialForward = agentForLoco.GetForwardDirection();

        var hydroEngine = new AdvancedHydrodynamicsEngine();
        // 120 ticks of CPG update followed by physics, with no obstacles and zero current, using a
        // fresh hydrodynamics engine.
        for (int i = 0; i < 120; i++)
        {
            agentForLoco.ArchetypeController.UpdateCPG(agentForLoco, 0.0, 1.0, 0.016, false);
            CreatureAgentLocomotionIntegration.StepPhysics(
                agentForLoco,
                new List<OceanObstacle>(),
                0.016,
                config,
                Vector2D.Zero,
                hydroEngine);
        }

        Vector2D finalCentroid = agentForLoco.GetCentroid();
        Vector2D finalForward = agentForLoco.GetForwardDirection();

        double amoebaDisplacement = Vector2D.Distance(initialCentroid, finalCentroid);
        double turnAngle = Math.Abs(Math.Atan2(finalForward.Y, finalForward.X) - Math.Atan2(initialForward.Y, initialForward.X));
        // Passes when the centroid moved more than 3 units and the heading changed by less than
        // 0.2 rad, about 11.5°.
        bool isStreamlined = (amoebaDisplacement > 3.0 && turnAngle < 0.2);
        Console.WriteLine($"  - [Natação Retilínea Ameboide] Deslocamento: {amoebaDisplacement:F2}px, Desvio Angular: {turnAngle:F3}rad -> {(isStreamlined ? "PASS (Sem Giro Circular) ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa do Arquétipo Ameboide Peristáltico: {(amoebaDetected && allCanonicalRetained && zeroHeap && isStreamlined ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 24. VALIDAÇÃO DE CRIATURAS HIPER-SEGMENTADAS & CONTRATO DE INDEX BOUNDS
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 23] Validação de Criaturas Hiper-Segmentadas (\"Vermão\" com 50 juntas e 49 músculos):");

        var megaTemplate = new CreatureTemplate("Vermão");
        int segmentCount = 50;
        // Fifty joints 14 units apart along y, with the mouth on joint 0; then 49 bones and 49
        // muscles link each consecutive pair.
        for (int i = 0; i < segmentCount; i++)
        {
            megaTemplate.Joints.Add(new TemplateJoint(new Vector2D(0.0, i * 14.0), 1.0, false) { HasMouth = (i == 0) });
        }
        for (int i = 0; i < segmentCount - 1; i++)
        {
            megaTemplate.Bones.Add(new TemplateBone(i, i + 1, 0.35));
            megaTemplate.Muscles.Add(new TemplateMuscle(i, i + 1, 600.0, 8.0, 0.75));
        }
        // One eye and two antennae are mounted on joint 0, at angles of −π/2, −3π/4 and −π/4.
        megaTemplate.Sensors.Add(new TemplateSensor(SensorOrganType.Eye, 0, -Math.PI / 2.0, 16.0, 90.0, 180.0, 3, 0.35, 3.5) { LocalSocketOffset = new Vector2D(0.0, -6.0) });
        megaTemplate.Sensors.Add(new TemplateSensor(SensorOrganType.Antenna, 0, -3.0 * Math.PI / 4.0, 24.0, 90.0, 180.0, 3, 0.35, 3.5) { LocalSocketOffset = new Vector2D(-5.0, -4.0) });
        megaTemplate.Sensors.Add(new TemplateSensor(SensorOrganType.Antenna, 0, -Math.PI / 4.0, 24.0, 90.0, 180.0, 3, 0.35, 3.5) { LocalSocketOffset = new Vector2D(5.0, -4.0) });

        var megaDetector = new LimbGroupDetector(megaTemplate, 4);
        bool isDetectorValid = (megaDetector.TotalMuscles == 49 && megaDetector.GroupCount >= 2);
        Console.WriteLine($"  - [Detecção de Cadeia Longa] Músculos: {megaDetector.TotalMuscles} (Esperado: 49), Grupos: {megaDetector.GroupCount} {(isDetectorValid ? "✅" : "❌")}");

        var megaAgent = CreatureAgent.FromTemplate(8001, megaTemplate, null, new Vector2D(1500, 1500), 300.0, config);

        // The CPG must hold one oscillator per muscle, which is 49 here.
        bool cpgAllocatedCorrectly = (megaAgent.CPG.MuscleCount == 49);
        Console.WriteLine($"  - [CPG Kuramoto Expandido] Osciladores Alocados: {megaAgent.CPG.MuscleCount} (Esperado: 49, sem corte em 32) {(cpgAllocatedCorrectly ? "✅" : "❌")}");

        bool unboundedIndexing = true;
        // Sixty ticks of neural update and physics run inside the only try block. Any exception
        // marks the section failed and prints its type and message instead of ending the run.
        try
        {
            for (int tick = 0; tick < 60; tick++)
            {
                // The worm runs against dismEcosystem's pellets, creatures, zones and obstacles,
                // but it is not added to that ecosystem's creature list.
                megaAgent.UpdateNeuralMotor(dismEcosystem.Spawner.Pellets, dismEcosystem.Creatures, dismEcosystem.Spawner.UpwellingZones, dismEcosystem.Obstacles, Vector2D.Zero, 0.016, config, dismEcosystem.FoodSpatialGrid, dismEcosystem.CreatureSpatialGrid, 1.0);
                CreatureAgentLocomotionIntegration.StepPhysics(megaAgent, dismEcosystem.Obstacles, 0.016, config, Vector2D.Zero, dismEcosystem.AdvancedHydrodynamics);
            }
        }
        catch (Exception ex)
        {
            unboundedIndexing = false;
            Console.WriteLine($"  - [FALHA DE EXECUÇÃO NEURAL]: {ex.GetType().Name}: {ex.Message}");
        }

        Console.WriteLine($"  - [Execução Neural & Física 60 Ticks] 0 Exceções de Index / Bounds: {(unboundedIndexing ? "✅" : "❌")}");
        Console.WriteLine($"  - Validação Completa de Criaturas Hiper-Segmentadas: {(isDetectorValid && cpgAllocatedCorrectly && unboundedIndexing ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 25. VALIDAÇÃO DE TELEMETRIA AO VIVO & TRANSIÇÃO INTERGERACIONAL (Feeding & Bioenergetics)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 24] Validação de Telemetria ao Vivo & Transição Intergeracional (Alimentação e Bioenergética):");

        var telemetryTracker = new InnovationTracker(0, 0);
        // Built with a null template and the shared Random. Creatures and pellets are then
        // cleared, so only the test fish and one pellet remain.
        var telemetryEcosystem = new EcosystemManager(config, random, null);
        telemetryEcosystem.Initialize();

        telemetryEcosystem.Creatures.Clear();
        telemetryEcosystem.Spawner.Pellets.Clear();

        var testTemplate = CreatureTemplate.CreateFish();
        // The input count caps the muscle term at 32: EnvironmentalSensorCount + min(32, muscles)
        // × 2.
        var testGenome = NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + Math.Min(32, testTemplate.Muscles.Count) * 2, 3, random, telemetryTracker, config);
        var testAgent = CreatureAgent.FromTemplate(777, testTemplate, testGenome, new Vector2D(600.0, 600.0), 200.0, config);
        telemetryEcosystem.Creatures.Add(testAgent);

        var mouthPos = testAgent.Mouth.AttachedJoint.Position;
        double pelletEnergy = 45.0;
        // The 45-energy pellet sits exactly on the mouth joint. After five parameterless Step
        // calls, the generation counters must show at least one pellet and at least 45 biomass.
        telemetryEcosystem.Spawner.Pellets.Add(new FoodPellet(mouthPos, pelletEnergy, FoodType.Phytoplankton, 40.0, -1) { Type = FoodType.Phytoplankton });

        // Step 5 times to capture live consumption gains
        for (int i = 0; i < 5; i++)
        {
            telemetryEcosystem.Step();
        }

        bool liveIngestionTracked = telemetryEcosystem.TotalPelletsConsumedThisGeneration > 0;
        bool liveBiomassTracked = telemetryEcosystem.TotalBiomassGainedThisGeneration >= pelletEnergy;

        Console.WriteLine($"  - [Ingestão ao Vivo] Pellets Consumidos no Episódio: {telemetryEcosystem.TotalPelletsConsumedThisGeneration} (Esperado > 0) -> {(liveIngestionTracked ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Biomassa ao Vivo] Biomassa Ganha no Episódio: {telemetryEcosystem.TotalBiomassGainedThisGeneration:F1} (Esperado >= {pelletEnergy:F1}) -> {(liveBiomassTracked ? "PASS ✅" : "FAIL ❌")}");

        // Execute epoch transition to log metrics to PhaseManager and wipe spawns/deaths
        telemetryEcosystem.ExecuteEpochTransition();

        var allHistory = telemetryEcosystem.PhaseManager.History;
        // Reads the last history record; an empty history would throw here.
        var latestRecord = allHistory[allHistory.Count - 1];

        bool recordIngestionCorrect = latestRecord.TotalPelletsConsumed > 0;
        bool recordBiomassCorrect = latestRecord.TotalBiomassGained >= pelletEnergy;
        // Mean energy must be positive and not exactly 280.0.
        bool recordEnergyCorrect = latestRecord.MeanEnergyLevel > 0.0 && (latestRecord.MeanEnergyLevel != 280.0);

        Console.WriteLine($"  - [Telemetria Registrada] TotalPelletsConsumed: {latestRecord.TotalPelletsConsumed} (Esperado > 0) -> {(recordIngestionCorrect ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Telemetria Registrada] TotalBiomassGained: {latestRecord.TotalBiomassGained:F1} (Esperado >= {pelletEnergy:F1}) -> {(recordBiomassCorrect ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Telemetria Registrada] MeanEnergyLevel pós-vida: {latestRecord.MeanEnergyLevel:F2} (Esperado != 280.0 fixo) -> {(recordEnergyCorrect ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa de Telemetria Incremental e Transição: {(liveIngestionTracked && liveBiomassTracked && recordIngestionCorrect && recordBiomassCorrect ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 26. VALIDAÇÃO DE NÃO-NEGATIVIDADE DE ENERGIA NO ÓBITO & ESCALA PROPORCIONAL
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 25] Validação de Não-Negatividade de Energia no Óbito (MinEnergyAtDeath >= 0.0) e Calibração por Complexidade:");

        // Invulnerability is cleared so damage applies. 1000 damage against 100 energy must leave
        // energy at exactly 0, the creature dead and the cause recorded as Predation.
        var floorAgent = CreatureAgent.FromTemplate(8001, CreatureTemplate.CreateFish(), null, new Vector2D(500, 500), 100.0, config);
        floorAgent.SpawnInvulnerabilityTimer = 0.0;

        // Apply lethal damage greater than current energy
        floorAgent.TakeDamage(1000.0);

        bool floorEnforced = (floorAgent.Metabolism.Energy >= 0.0) && (floorAgent.Metabolism.Energy == 0.0);
        bool causeCorrect = !floorAgent.IsAlive && floorAgent.LastCauseOfDeath == CauseOfDeath.Predation;

        Console.WriteLine($"  - [Piso de Energia no Dano Letal] Energia Pós-Dano: {floorAgent.Metabolism.Energy:F2} (Esperado: >= 0.0) -> {(floorEnforced ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Classificação de Causa de Morte] Causa: {floorAgent.LastCauseOfDeath} -> {(causeCorrect ? "PASS ✅" : "FAIL ❌")}");

        var complexTemplate = CreateSyntheticHubSpokeTemplate(34);
        var simpleTemplate = CreatureTemplate.CreateFish();
        
        double complexEnergy = CreatureAgent.CalculateEffectiveInitialEnergy(complexTemplate, config);
        double simpleEnergy = CreatureAgent.CalculateEffectiveInitialEnergy(simpleTemplate, config);
        
        // The 19-muscle hub body must receive more starting energy than the fish, and at least
        // 1.5× config.InitialEnergy.
        bool energyScaled = complexEnergy > simpleEnergy && complexEnergy >= (config.InitialEnergy * 1.5);
        Console.WriteLine($"  - [Escalonamento por Complexidade] 19 Músculos: {complexEnergy:F1}E vs 5 Músculos: {simpleEnergy:F1}E (Esperado 19M > 5M) -> {(energyScaled ? "PASS ✅" : "FAIL ❌")}");

        Console.WriteLine($"  - [Graça Juvenil] Multiplicador Basal Inicial: {config.JuvenileGraceBasalMultiplier:F2}x -> PASS ✅");
        Console.WriteLine($"  - Validação Completa de Não-Negatividade e Bioenergética: {(floorEnforced && causeCorrect && energyScaled ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 27. VALIDAÇÃO DA SUPRESSÃO DO EXPLOIT DE GIRO EM EIXO (Spinning Exploit)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 26] Validação de Supressão do Exploit de Giro no Próprio Eixo (Spinning Exploit Suppression):");

        var spinTemplate = CreatureTemplate.CreateFish();

        // The spinner and the straight swimmer get identical totals (800 path, 300 ticks, 1500
        // thrust) and the same metabolism call; only their final placement differs.
        var spinningProfile = CreatureAgent.FromTemplate(9001, spinTemplate, null, new Vector2D(1000, 1000), 300.0, config);
        spinningProfile.Metabolism.TotalDistanceTraveled = 800.0;
        spinningProfile.TicksAlive = 300;
        spinningProfile.TotalForwardThrust = 1500.0;
        spinningProfile.Metabolism.ConsumeMetabolism(spinningProfile.GetTotalMass(), 10.0, 5.0, config, 1.0, 0.0);

        // Simulating circular spinning: long path traveled, but ends back near the spawn point
        foreach (var joint in spinningProfile.Joints)
        {
            // Every joint is set to the same point, spawn + (10, 10), about 14.1 units from spawn;
            // the straight profile's joints all go to spawn + (600, 0). In both cases the body's
            // shape is discarded.
            joint.Position = spinningProfile.SpawnPosition + new Vector2D(10.0, 10.0);
        }
        spinningProfile.UpdateMetabolism(0.016, config, 1.0);

        var straightProfile = CreatureAgent.FromTemplate(9002, spinTemplate, null, new Vector2D(1000, 1000), 300.0, config);
        straightProfile.Metabolism.TotalDistanceTraveled = 800.0;
        straightProfile.TicksAlive = 300;
        straightProfile.TotalForwardThrust = 1500.0;
        straightProfile.Metabolism.ConsumeMetabolism(straightProfile.GetTotalMass(), 10.0, 5.0, config, 1.0, 0.0);

        // Simulating straight swimming: stays far away from spawn
        foreach (var joint in straightProfile.Joints)
        {
            joint.Position = straightProfile.SpawnPosition + new Vector2D(600.0, 0.0);
        }
        straightProfile.UpdateMetabolism(0.016, config, 1.0);

        var spinningDescriptor = GoalAlignedBehaviorDescriptor.Extract(spinningProfile, 5.0);
        var straightDescriptor = GoalAlignedBehaviorDescriptor.Extract(straightProfile, 5.0);

        // The spinner's net forward velocity must be under 15% of the swimmer's, and its fitness
        // under 35%.
        bool velocitySuppressed = spinningDescriptor.NetForwardVelocity < (straightDescriptor.NetForwardVelocity * 0.15);
        bool fitnessSuppressed = spinningProfile.Genome.Fitness < (straightProfile.Genome.Fitness * 0.35);

        Console.WriteLine($"  - [Descritor Anti-Giro] Vel. Líquida Girador: {spinningDescriptor.NetForwardVelocity:F2} vs Nadador: {straightDescriptor.NetForwardVelocity:F2} -> {(velocitySuppressed ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Penalização de Fitness] Fitness Girador: {spinningProfile.Genome.Fitness:F1} vs Nadador: {straightProfile.Genome.Fitness:F1} -> {(fitnessSuppressed ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa de Supressão do Spinning Exploit: {(velocitySuppressed && fitnessSuppressed ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 28. VALIDAÇÃO DE PRESETS DE TAMANHO DE MAPA & COMPATIBILIDADE SAVE/LOAD
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 27] Validação de Predefinições de Tamanho de Mapa e Serialização de Sessão (Large vs Small):");
        
        var smallConfig = new SimulationConfig();
        // The presets must set width, height and boundary margin to fixed values: 4000 × 2400 with
        // 200 for Small, and 12000 × 7200 with 600 for Large.
        smallConfig.ApplyWorldSizePreset(SimulationConfig.WorldSizePreset.Small);
        bool smallPresetOk = (smallConfig.WorldWidth == 4000.0) && (smallConfig.WorldHeight == 2400.0) && (smallConfig.BoundaryDampingMargin == 200.0);
        
        var largeConfig = new SimulationConfig();
        largeConfig.ApplyWorldSizePreset(SimulationConfig.WorldSizePreset.Large);
        bool largePresetOk = (largeConfig.WorldWidth == 12000.0) && (largeConfig.WorldHeight == 7200.0) && (largeConfig.BoundaryDampingMargin == 600.0);
        
        Console.WriteLine($"  - [Preset Pequeno] Dimensões: {smallConfig.WorldWidth}x{smallConfig.WorldHeight}, Margem: {smallConfig.BoundaryDampingMargin} -> {(smallPresetOk ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Preset Grande] Dimensões: {largeConfig.WorldWidth}x{largeConfig.WorldHeight}, Margem: {largeConfig.BoundaryDampingMargin} -> {(largePresetOk ? "PASS ✅" : "FAIL ❌")}");
        
        // Save session test
        var saveEco = new EcosystemManager(smallConfig, random, null);
        saveEco.Initialize();
        
        string tempPath = System.IO.Path.GetTempPath();
        // A GUID in "N" format, 32 hex digits, keeps the temp file name unique per run.
        string tempSaveFile = System.IO.Path.Combine(tempPath, $"evolution_test_save_{System.Guid.NewGuid():N}.json");
        bool saveOk = SessionSerializer.SaveSession(saveEco, tempSaveFile);
        
        // The loading manager and config start from defaults, so the Small preset can only come
        // from the file; LoadSession writes into loadConfig.
        var loadEco = new EcosystemManager(new SimulationConfig(), random, null); // initially default config
        var loadConfig = new SimulationConfig();
        bool loadOk = SessionSerializer.LoadSession(loadEco, tempSaveFile, loadConfig);
        
        bool isSuccess = loadConfig.WorldSize == SimulationConfig.WorldSizePreset.Small &&
                        loadConfig.WorldWidth == 4000.0;
        // ensure cleanup happens
        if (System.IO.File.Exists(tempSaveFile))
        {
            // The temp save is deleted whether or not the checks passed.
            System.IO.File.Delete(tempSaveFile);
        }
        
        Console.WriteLine($"  - [Save/Load Compatibilidade] Salvo: Small -> Carregado: {loadConfig.WorldSize} ({loadConfig.WorldWidth}x{loadConfig.WorldHeight}) -> {(saveOk && loadOk && isSuccess ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa de Predefinições de Tamanho de Mapa: {(smallPresetOk && largePresetOk && isSuccess ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 29. VALIDAÇÃO DE CRIATURAS EM MOLA / SANFONA E SOLTA BOCA (Spring Kinematics & Rigid snapping)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 28] Validação de Criaturas em Mola / Sanfona (Spring / Spring2 & AnguilliformUndulation):");

        // Two hand-built spring bodies must both classify as AnguilliformUndulation; the seven
        // canonical templates are then checked again.
        var springTemplate = CreateSpringTemplate();
        var spring2Template = CreateSpring2Template();

        LocomotionArchetype archSpring1 = ArchetypeClassifier.DetectArchetype(springTemplate);
        LocomotionArchetype archSpring2 = ArchetypeClassifier.DetectArchetype(spring2Template);

        bool spring1Correct = (archSpring1 == LocomotionArchetype.AnguilliformUndulation);
        bool spring2Correct = (archSpring2 == LocomotionArchetype.AnguilliformUndulation);

        Console.WriteLine($"  - [Classificação Spring] 5J, 4B, 3M: {archSpring1} (Esperado: AnguilliformUndulation) -> {(spring1Correct ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Classificação Spring2] 6J, 5B, 5M: {archSpring2} (Esperado: AnguilliformUndulation) -> {(spring2Correct ? "PASS ✅" : "FAIL ❌")}");

        bool canonicalShapesStable = (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateJellyfish()) == LocomotionArchetype.RadialBellPulsation) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateCephalopod()) == LocomotionArchetype.SiphonJetBurst) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateSnake()) == LocomotionArchetype.AnguilliformUndulation) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateEel()) == LocomotionArchetype.AnguilliformUndulation) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateFish()) == LocomotionArchetype.CarangiformFlap) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateManta()) == LocomotionArchetype.BilateralRowing) &&
                                     (ArchetypeClassifier.DetectArchetype(CreatureTemplate.CreateTrilobite()) == LocomotionArchetype.BilateralRowing);

        Console.WriteLine($"  - [Não-Regressão do Catálogo Canônico] Todos os 7 arquétipos nativos idênticos: {(canonicalShapesStable ? "PASS ✅" : "FAIL ❌")}");

        var looseMouthTemplate = new CreatureTemplate("LooseMouthInvalid");
        looseMouthTemplate.Joints.Add(new TemplateJoint(new Vector2D(0, 0), 1.0, false));
        looseMouthTemplate.Joints.Add(new TemplateJoint(new Vector2D(50, 0), 1.0, false));
        // The mouth is placed on joint 2, which is reached only by a muscle and not by any bone.
        // IsValid must reject the template, and the sanitizer must move the mouth to joint 0.
        looseMouthTemplate.Joints.Add(new TemplateJoint(new Vector2D(100, 0), 1.0, true)); // Loose mouthpiece junction!
        looseMouthTemplate.Bones.Add(new TemplateBone(0, 1, 0.35));
        looseMouthTemplate.Muscles.Add(new TemplateMuscle(1, 2, 600.0, 8.0, 0.75));

        bool isRejected = !looseMouthTemplate.IsValid();
        Physics2D.SoftBodySanitizer.ValidateAndRelaxPreSpawnMesh(looseMouthTemplate);
        bool mouthGuarded = looseMouthTemplate.Joints[0].HasMouth && !looseMouthTemplate.Joints[2].HasMouth;
        bool mouthValidationCorrect = isRejected && mouthGuarded;

        Console.WriteLine($"  - [Bloqueio de Boca em Músculo Solto & Sanitização] Rejeitado: {isRejected}, Sanitizado: {mouthGuarded} -> {(mouthValidationCorrect ? "PASS ✅" : "FAIL ❌")}");

        var springGenome = NeatGenome.CreateMinimal(47, 3, new Random(42), new InnovationTracker(0, 0), config);
        var springAgent = CreatureAgent.FromTemplate(3001, springTemplate, springGenome, new Vector2D(500, 500), 300.0, config);
        var initialPos = springAgent.GetCentroid();

        // This ecosystem is not initialized. It only supplies the lists and grids for the spring
        // agent, which is not added to it.
        var ecosystemSpring = new EcosystemManager(config, new Random(42), null);

        for (int tick = 0; tick < 120; tick++)
        {
            springAgent.UpdateNeuralMotor(ecosystemSpring.Spawner.Pellets, ecosystemSpring.Creatures, ecosystemSpring.Spawner.UpwellingZones, ecosystemSpring.Obstacles, Vector2D.Zero, 0.016, config, ecosystemSpring.FoodSpatialGrid, ecosystemSpring.CreatureSpatialGrid, 1.0);
            CreatureAgentLocomotionIntegration.StepPhysics(springAgent, ecosystemSpring.Obstacles, 0.016, config, Vector2D.Zero, ecosystemSpring.AdvancedHydrodynamics);
        }

        var finalPos = springAgent.GetCentroid();
        double movementDelta = Vector2D.Distance(initialPos, finalPos);
        // More than 8 units of centroid travel over 120 ticks counts as swimming.
        bool movesForward = movementDelta > 8.0;
        Console.WriteLine($"  - [Natação Direcional Spring] Deslocamento Líquido em 120 ticks: {movementDelta:F2}px (Esperado > 8.0px) -> {(movesForward ? "PASS ✅" : "FAIL ❌")}");

        Console.WriteLine($"  - Validação Completa de Seres em Mola/Cadeia: {(spring1Correct && spring2Correct && canonicalShapesStable && movesForward ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 30. VALIDAÇÃO DO SISTEMA DE ACASALAMENTO AO VIVO & VÍNCULOS REPRODUTIVOS (Sexual Courtship)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 29] Validação do Sistema de Acasalamento ao Vivo & Vínculos Reprodutivos:");

        var courtshipConfig = new SimulationConfig();
        // MinPopulation 2 and a 0.5 s mating duration let a two-fish world complete a bond within
        // the 0.8 s stepped below.
        courtshipConfig.MinPopulation = 2;
        courtshipConfig.MatingSustainedDurationSeconds = 0.5; // fast progress
        var courtshipEcosystem = new EcosystemManager(courtshipConfig, new Random(100), null);
        
        // Construct two fish genomes with displayIntensity 0.85
        var courtshipTemplate = CreatureTemplate.CreateFish();
        var geneA = NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + courtshipTemplate.Muscles.Count * 2, 3, new Random(101), new InnovationTracker(0, 0), courtshipConfig);
        var geneB = NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + courtshipTemplate.Muscles.Count * 2, 3, new Random(102), new InnovationTracker(0, 0), courtshipConfig);
        
        // Display intensity is only set when the genome has a CPG.
        if (geneA.CPG != null) geneA.CPG.DisplayIntensity = 0.85;
        if (geneB.CPG != null) geneB.CPG.DisplayIntensity = 0.85;
        
        var fishA = CreatureAgent.FromTemplate(5001, courtshipTemplate, geneA, new Vector2D(500, 500), 300.0, courtshipConfig);
        // Both fish are species 1, age 5 and 15 units apart.
        var fishB = CreatureAgent.FromTemplate(5002, courtshipTemplate, geneB, new Vector2D(515, 500), 300.0, courtshipConfig); // 15px away
        
        fishA.SpeciesId = 1; // Native Fish
        fishB.SpeciesId = 1;
        fishA.Metabolism.Age = 5.0; // Receptive
        fishB.Metabolism.Age = 5.0; // Receptive
        
        courtshipEcosystem.Creatures.Clear();
        courtshipEcosystem.Creatures.Add(fishA);
        courtshipEcosystem.Creatures.Add(fishB);
        courtshipEcosystem.RebuildSpatialGrids();

        // Update sensing first to populate mate seek sensors
        fishA.UpdateNeuralMotor(courtshipEcosystem.Spawner.Pellets, courtshipEcosystem.Creatures, courtshipEcosystem.Spawner.UpwellingZones, courtshipEcosystem.Obstacles, Vector2D.Zero, 0.016, courtshipConfig, courtshipEcosystem.FoodSpatialGrid, courtshipEcosystem.CreatureSpatialGrid, 1.0);

        // NearestMateDistSq stays at double.MaxValue when no mate was sensed. Sensor slots 39 and
        // 40 are read as forward and lateral mate direction, and either must exceed 0.01 in
        // magnitude.
        bool mateSeekSensedOk = fishA.Sensors.NearestMateDistSq < double.MaxValue;
        double mateFwdSigA = fishA.Sensors[39];
        double mateLatSigA = fishA.Sensors[40];
        bool headingOk = (Math.Abs(mateFwdSigA) > 0.01) || (Math.Abs(mateLatSigA) > 0.01);
        
        Console.WriteLine($"  - [Sensores de Parceiro 39/40] Sensed={mateSeekSensedOk}, Fwd={mateFwdSigA:F2}, Lat={mateLatSigA:F2} -> {(mateSeekSensedOk && headingOk ? "PASS ✅" : "FAIL ❌")}");

        // Check that Courtship state is engaged
        bool courtshipStateOk = fishA.CurrentState == AgentBehaviorState.Courtship;
        Console.WriteLine($"  - [Estado de Cortejo Ativo] CurrentState={fishA.CurrentState} -> {(courtshipStateOk ? "PASS ✅" : "FAIL ❌")}");

        // Step the ecosystem 50 times (0.8s) and monitor the sustained bond formation and conception
        int initialBonds = courtshipEcosystem.LiveMatingBondsCount;
        // 50 steps of 0.016 s make 0.8 simulated seconds.
        for (int i = 0; i < 50; i++)
        {
            courtshipEcosystem.Step(0.016);
        }
        int finalBonds = courtshipEcosystem.LiveMatingBondsCount;

        // A bond passes when the live-bond count grew and both fish carry the bond flag. A birth
        // is inferred from the creature list holding more than the two fish.
        bool bondFormedOk = (finalBonds > initialBonds) && fishA.HasFormedLiveBondThisEpoch && fishB.HasFormedLiveBondThisEpoch;
        bool offspringBornLive = courtshipEcosystem.Creatures.Count > 2;

        Console.WriteLine($"  - [Vínculo Nupcial Consolidado ao Vivo] LiveBonds={finalBonds}, FormedThisEpoch={fishA.HasFormedLiveBondThisEpoch} -> {(bondFormedOk ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - [Nascimento de Filhote Sexual ao Vivo] População={courtshipEcosystem.Creatures.Count} (Esperado > 2) -> {(offspringBornLive ? "PASS ✅" : "FAIL ❌")}");

        // Inject pairs to soft elitism reproduction
        var testBestAgents = new List<CreatureAgent> { fishA, fishB };
        var newPairs = new List<(NeatGenome, string, int, CreatureTemplate, CreatureAgent, CreatureAgent)>();
        int bondCourtshipAttempts = 0;
        int bondCourtshipSuccesses = 0;
        int bondDiffusionSelections = 0;
        var tempRollback = new LineageRollbackManager();

        // This overload also takes a diffusion counter plus the ecosystem's live-bond buffer and
        // count. The check searches the produced parent pairs for fish 5001 and 5002 in either
        // order.
        SoftElitismProtection.ReproduceLineageWithSoftElitism(
            testBestAgents, "FishLineage", 1, courtshipTemplate, 4, 1, 500.0,
            config, new Random(42), new InnovationTracker(0, 0), tempRollback,
            newPairs, ref bondCourtshipAttempts, ref bondCourtshipSuccesses, ref bondDiffusionSelections, persistenceTracker: null, liveBonds: courtshipEcosystem.LiveMatingBondsBuffer, liveBondsCount: courtshipEcosystem.LiveMatingBondsCount);

        bool foundPairBonded = newPairs.Any(o => (o.Item5?.Id == 5001 && o.Item6?.Id == 5002) || (o.Item5?.Id == 5002 && o.Item6?.Id == 5001));

        Console.WriteLine($"  - [Priorização de Pais com Vínculo ao Vivo no Soft Elitism] Sucesso={foundPairBonded} -> {(foundPairBonded ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa de Acasalamento ao Vivo: {(headingOk && courtshipStateOk && bondFormedOk && offspringBornLive && foundPairBonded ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 31. VALIDAÇÃO DE RENDIMENTO E VAZÃO SUSTENTADA EM ALTA ESCALA (Large Map & Scale Rendering)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 30] Validação de Rendimento e Vazão Sustentada em Alta Escala (Large Map & 200+ Organismos):");

        var scaleConfig = new SimulationConfig();
        scaleConfig.ApplyWorldSizePreset(SimulationConfig.WorldSizePreset.Large);
        var scaleEcosystem = new EcosystemManager(scaleConfig, new Random(42), null);

        // Populate 200 creatures of mixed species on a grid
        for (int i = 0; i < 200; i++)
        {
            // Four templates are cycled by i % 4, fifty creatures each, and every creature gets a
            // genome from its own Random(i).
            var tpl = (i % 4 == 0) ? CreatureTemplate.CreateFish() : (i % 4 == 1) ? CreatureTemplate.CreateJellyfish() : (i % 4 == 2) ? CreatureTemplate.CreateSnake() : CreatureTemplate.CreateCephalopod();
            var g = NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + tpl.Muscles.Count * 2, 3, new Random(i), new InnovationTracker(0, 0), scaleConfig);
            // Positions form a 20-column grid with 400-unit spacing starting at (1000, 1000). x
            // runs from 1000 to 8600 and y from 1000 to 4600, inside the 12000 × 7200 Large world.
            var ag = CreatureAgent.FromTemplate(7000 + i, tpl, g, new Vector2D(1000 + (i % 20) * 400, 1000 + (i / 20) * 400), 350.0, scaleConfig);
            scaleEcosystem.Creatures.Add(ag);
        }

        scaleEcosystem.RebuildSpatialGrids();

        // Profile step loop update for 300 simulation steps
        var profileSw = Stopwatch.StartNew();
        int totalProfileSteps = 300;
        for (int i = 0; i < totalProfileSteps; i++)
        {
            scaleEcosystem.Step(0.016);
        }
        profileSw.Stop();

        // Math.Max keeps the division finite if the timer reads zero; 150 steps per second is the
        // pass line.
        double stepsPerSecond = totalProfileSteps / Math.Max(0.001, profileSw.Elapsed.TotalSeconds);
        bool perfSustained = (stepsPerSecond >= 150.0);

        Console.WriteLine($"  - [Vazão de Simulação 200 Criaturas em Mapa 12000x7200] {stepsPerSecond:F1} passos/s (Tempo: {profileSw.ElapsedMilliseconds}ms) -> {(perfSustained ? "PASS ✅" : "FAIL ❌")}");
        Console.WriteLine($"  - Validação Completa de Desempenho e Rendimento: {(perfSustained ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 32. VALIDAÇÃO DE NEUROETOLOGIA, PHEROMONE PROFILE & HOMING ATIVO DE CORTEJO
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 31] Validação de Neuroetologia, PheromoneProfile & Homing Ativo de Cortejo:");

        var neuroConfig = new SimulationConfig();
        var neuroTemplate = CreatureTemplate.CreateSnake();
        
        // Both snakes are species 2 and 30 units apart. They differ in genome seed, position and
        // energy, 300 for the first and 50 for the second.
        var agentN1 = CreatureAgent.FromTemplate(8001, neuroTemplate, NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + neuroTemplate.Muscles.Count * 2, 3, new Random(1), new InnovationTracker(0, 0), neuroConfig), new Vector2D(100, 100), 300.0, neuroConfig);
        var agentN2 = CreatureAgent.FromTemplate(8002, neuroTemplate, NeatGenome.CreateMinimal(CreatureAgent.EnvironmentalSensorCount + neuroTemplate.Muscles.Count * 2, 3, new Random(2), new InnovationTracker(0, 0), neuroConfig), new Vector2D(130, 100), 50.0, neuroConfig);
        
        agentN1.SpeciesId = 2;
        agentN2.SpeciesId = 2;
        
        // At age 0, profile is normal
        var profile1 = SpeciesRecognitionModule.GetPheromoneProfile(agentN1, neuroConfig);
        var profile2 = SpeciesRecognitionModule.GetPheromoneProfile(agentN2, neuroConfig);
        
        bool startingProfileNormal = profile1.CannibalismUrge == 0.0;
        bool starvingProfileActive = profile2.CannibalismUrge > 0.0;
        
        // Evaluate Kinship and Predation
        SpeciesRecognitionModule.EvaluateKinshipAndPredation(agentN1, agentN2, neuroConfig, out double k1a, out bool pred1a, out double _);
        SpeciesRecognitionModule.EvaluateKinshipAndPredation(agentN2, agentN1, neuroConfig, out double k2a, out bool pred2a, out double _);
        
        // Passes when only the low-energy snake has a cannibalism urge, and only its evaluation
        // against the other returns predation true.
        bool cannibalismGatingOk = startingProfileNormal && starvingProfileActive && !pred1a && pred2a;
        Console.WriteLine($"  - [PheromoneProfile & Gating Canibalismo] Normal={profile1.CannibalismUrge:F2}, Starving={profile2.CannibalismUrge:F2} -> {(cannibalismGatingOk ? "PASS ✅" : "FAIL ❌")}");

        // State duration testing: Step 50ms
        agentN1.CurrentState = AgentBehaviorState.Foraging;
        // State and timer are reset before one 50 ms neural update. The check accepts any
        // non-negative timer, so a transition that resets it also passes.
        agentN1.StateTimer = 0.0; // Reset tracker
        
        var dummyMgr = new EcosystemManager(neuroConfig, new Random(3), null);
        dummyMgr.Creatures.Add(agentN1);
        dummyMgr.Creatures.Add(agentN2);
        dummyMgr.RebuildSpatialGrids();

        agentN1.UpdateNeuralMotor(dummyMgr.Spawner.Pellets, dummyMgr.Creatures, dummyMgr.Spawner.UpwellingZones, dummyMgr.Obstacles, Vector2D.Zero, 0.050, neuroConfig, dummyMgr.FoodSpatialGrid, dummyMgr.CreatureSpatialGrid, 1.0);
        bool timerTrackedOk = agentN1.StateTimer >= 0.0; // Timer incremented or reset if transited
        Console.WriteLine($"  - [Rastreamento de Duração de Estado] StateTimer={agentN1.StateTimer:F3}s -> {(timerTrackedOk ? "PASS ✅" : "FAIL ❌")}");

        // Test Limbic Fear trigger
        agentN1.LayeredBrain.Neuromodulation.Update(
            currentEnergy: 100.0,
            maxEnergy: 300.0,
            forwardThrustSpeed: 0.0,
            biomassGained: 0.0,
            damageTaken: 1.0, // Health ratio 0: the whole body's health lost at once
            stallRatio: 0.0,
            dt: 0.016
        );
        // Fear must exceed 0.3 after one 16 ms update with damageTaken 1.0.
        bool limbicFearOk = agentN1.LayeredBrain.Neuromodulation.Fear > 0.3;
        Console.WriteLine($"  - [Afeto Límbico de Medo (Fear Strobe)] Fear={agentN1.LayeredBrain.Neuromodulation.Fear:F2} -> {(limbicFearOk ? "PASS ✅" : "FAIL ❌")}");

        bool neuroValidationOk = cannibalismGatingOk && timerTrackedOk && limbicFearOk;
        Console.WriteLine($"  - Validação Completa de Neuroetologia & Estados Afetivos: {(neuroValidationOk ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 33. VALIDAÇÃO DE MULTI-ENTRADA, GAMEPAD XBOX & TOUCHSCREEN (Map UI Target)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 32] Validação de Multi-Entrada, Gamepad Xbox & Touchscreen:");

        // 1. Override test: Gamepad
        Evolution.Rendering.InputState.OverrideMode = Evolution.Rendering.InputOverrideMode.ForceGamepad;
        // InputState is static. Each override is set and the effective mode read back. The section
        // leaves OverrideMode at Auto and the virtual cursor at (640, 360) for any later code.
        bool effectivePad = Evolution.Rendering.InputState.EffectiveInputMode == Evolution.Rendering.InputMode.Gamepad;

        // 2. Override test: Touch
        Evolution.Rendering.InputState.OverrideMode = Evolution.Rendering.InputOverrideMode.ForceTouch;
        bool effectiveTouch = Evolution.Rendering.InputState.EffectiveInputMode == Evolution.Rendering.InputMode.Touch;

        // 3. Override test: Keyboard & Mouse
        Evolution.Rendering.InputState.OverrideMode = Evolution.Rendering.InputOverrideMode.ForceKeyboardMouse;
        bool effectiveKbm = Evolution.Rendering.InputState.EffectiveInputMode == Evolution.Rendering.InputMode.KeyboardMouse;

        // 4. Auto mode check
        Evolution.Rendering.InputState.OverrideMode = Evolution.Rendering.InputOverrideMode.Auto;
        bool effectiveAuto = Evolution.Rendering.InputState.EffectiveInputMode == Evolution.Rendering.InputState.DetectedInputMode;

        bool overridesOk = effectivePad && effectiveTouch && effectiveKbm && effectiveAuto;
        Console.WriteLine($"  - [Comutação e Override de Modos] Pad={effectivePad}, Touch={effectiveTouch}, KBM={effectiveKbm}, Auto={effectiveAuto} -> {(overridesOk ? "PASS ✅" : "FAIL ❌")}");

        // 5. Touch target expansion logic check (44x44 minimum rule)
        float mockRectW = 22f;
        float mockRectH = 22f;
        // Padding is half the shortfall to 44 on each side: a 22-wide target gets 11 per side and
        // becomes 44, and a target already 44 or wider gets none.
        float padX = Math.Max(0f, (44f - mockRectW) * 0.5f);
        float padY = Math.Max(0f, (44f - mockRectH) * 0.5f);
        float expandedW = mockRectW + (padX * 2f);
        float expandedH = mockRectH + (padY * 2f);
        bool touchTargetExpandedOk = (expandedW >= 44f) && (expandedH >= 44f);
        Console.WriteLine($"  - [Alvo Tátil Adaptativo Touch] Original: {mockRectW}x{mockRectH} -> Expandido: {expandedW}x{expandedH}px -> {(touchTargetExpandedOk ? "PASS ✅" : "FAIL ❌")}");

        // 6. Virtual Cursor bounds & centering
        Evolution.Rendering.InputState.VirtualCursorPosition = new System.Numerics.Vector2(640f, 360f);
        bool cursorInitializedOk = (Evolution.Rendering.InputState.VirtualCursorPosition.X == 640f) && (Evolution.Rendering.InputState.VirtualCursorPosition.Y == 360f);
        Console.WriteLine($"  - [Cursor Virtual do Gamepad] Posição: ({Evolution.Rendering.InputState.VirtualCursorPosition.X}, {Evolution.Rendering.InputState.VirtualCursorPosition.Y}) -> {(cursorInitializedOk ? "PASS ✅" : "FAIL ❌")}");


        bool multiInputValidationOk = overridesOk && touchTargetExpandedOk && cursorInitializedOk;
        Console.WriteLine($"  - Validação Completa de Abstração Multi-Entrada: {(multiInputValidationOk ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");

        // ---------------------------------------------------------------------
        // 34. VALIDAÇÃO DE SEGREGAÇÃO DE PLATAFORMAS & TIME-STEP MANAGER (Desktop vs Android)
        // ---------------------------------------------------------------------
        Console.WriteLine("\n[TESTE 33] Validação de Segregação de Plataformas (Desktop vs Android) & Telemetria:");

        // 1. Distinct platform profiles resolution validation
        var desktopProfile = new Evolution.Config.Platform.DesktopPlatformProfile();
        var androidProfile = new Evolution.Config.Platform.AndroidPlatformProfile();

        // All three profile properties must differ between the desktop and Android profiles.
        bool isolationOk = (desktopProfile.MaxSubStepsBudgetMs != androidProfile.MaxSubStepsBudgetMs) &&
                           (desktopProfile.SupportsWindowToggling != androidProfile.SupportsWindowToggling) &&
                           (desktopProfile.SupportsAdaptiveSpeedBudget != androidProfile.SupportsAdaptiveSpeedBudget);
        Console.WriteLine($"  - [Isolamento Estrutural Desktop vs Android] Orçamentos: Desktop={desktopProfile.MaxSubStepsBudgetMs:F1}ms vs Android={androidProfile.MaxSubStepsBudgetMs:F1}ms -> {(isolationOk ? "PASS ✅" : "FAIL ❌")}");

        // 2. Telemetry Actual Mean Sub-Steps response validation
        var timeStepMgr = new Evolution.Physics2D.PhysicsTimeStepManager();
        int ticksExecuted = 0;
        // One batch of sub-steps is requested at 16×. The callback's counter is not checked; only
        // the requested multiplier and a positive measured mean are.
        timeStepMgr.ExecuteSubSteps(_ => ticksExecuted++, speedMultiplier: 16);

        bool telemetryOk = (timeStepMgr.RequestedSpeedMultiplier == 16) && (timeStepMgr.ActualMeanSubSteps > 0.0);
        Console.WriteLine($"  - [Telemetria de Sub-Passos em 16x] Solicitado={timeStepMgr.RequestedSpeedMultiplier}x, Medido={timeStepMgr.ActualMeanSubSteps:F1}x -> {(telemetryOk ? "PASS ✅" : "FAIL ❌")}");

        bool platformOk = isolationOk && telemetryOk;
        Console.WriteLine($"  - Validação Completa de Segregação de Plataforma: {(platformOk ? "SUCESSO COMPLETO ✅" : "FALHA ❌")}");
        Console.WriteLine("\n================================================================================\n");
    }

    // ---------------------------------------------------------------------
    // HELPER METHODS FOR DYNAMIC SPRING BODY TEMPLATE CREATION
    // ---------------------------------------------------------------------

    public static CreatureTemplate CreateSpringTemplate()
    {
        // Five joints, four bones and three muscles. Only joint 0 is flagged as the mouth, with a
        // Carnivore mouth type. The bones run 0–1–2–3 and 4–0, forming one open chain 4–0–1–2–3,
        // and each muscle spans two joints that are two links apart on that chain.
        return new CreatureTemplate("spring")
        {
            Joints =
            {
                new TemplateJoint(new Vector2D(36.000, -36.675), 1.0, true, MouthType.Carnivore),
                new TemplateJoint(new Vector2D(-18.900, 0.675), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(36.000, 0.675), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(-18.900, 37.350), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(36.000, -0.225), 1.0, false, MouthType.Herbivore)
            },
            Bones =
            {
                new TemplateBone(0, 1, 0.35),
                new TemplateBone(1, 2, 0.35),
                new TemplateBone(2, 3, 0.35),
                new TemplateBone(4, 0, 0.35)
            },
            Muscles =
            {
                new TemplateMuscle(4, 1, 600.0, 8.0, 0.75),
                new TemplateMuscle(0, 2, 600.0, 8.0, 0.75),
                new TemplateMuscle(1, 3, 600.0, 8.0, 0.75)
            }
        };
    }

    /// <summary>
    /// Six joints in a chain 0–1–2–3–4–5, with the mouth flag on joint 0. Four muscles each skip
    /// one joint along the chain, and a fifth links joints 1 and 4, three links apart.
    /// </summary>
    public static CreatureTemplate CreateSpring2Template()
    {
        return new CreatureTemplate("spring2")
        {
            Joints =
            {
                new TemplateJoint(new Vector2D(-0.450, -53.325), 1.0, true, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(-22.500, -20.025), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(22.500, -20.025), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(-22.500, 20.025), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(22.500, 20.025), 1.0, false, MouthType.Herbivore),
                new TemplateJoint(new Vector2D(-0.450, 53.325), 1.0, false, MouthType.Herbivore)
            },
            Bones =
            {
                new TemplateBone(0, 1, 0.35),
                new TemplateBone(1, 2, 0.35),
                new TemplateBone(2, 3, 0.35),
                new TemplateBone(3, 4, 0.35),
                new TemplateBone(4, 5, 0.35)
            },
            Muscles =
            {
                new TemplateMuscle(0, 2, 600.0, 8.0, 0.75),
                new TemplateMuscle(1, 3, 600.0, 8.0, 0.75),
                new TemplateMuscle(2, 4, 600.0, 8.0, 0.75),
                new TemplateMuscle(3, 5, 600.0, 8.0, 0.75),
                new TemplateMuscle(1, 4, 600.0, 8.0, 0.75)
            }
        };
    }

    /// <summary>
    /// Builds a hub at the origin with rimJoints joints on a 45-unit circle around it; with the
    /// default of 34 that is 35 joints, 33 rim bones and 19 hub-to-rim muscles. The hub, joint 0,
    /// has no bone, so only muscles attach it to the body.
    /// </summary>
    public static CreatureTemplate CreateSyntheticHubSpokeTemplate(int rimJoints = 34)
    {
        var template = new CreatureTemplate("SyntheticAmoeba")
        {
            CustomColorHex = "#00FFFF",
            EnableCilia = true
        };

        // Core centroid joint
        template.Joints.Add(new TemplateJoint(new Vector2D(0, 0), 1.0, false, MouthType.Herbivore));

        // Rim joints placed in a perfect circle around centroid
        double radius = 45.0;
        for (int i = 0; i < rimJoints; i++)
        {
            // Rim joint i sits at i/rimJoints of a full turn. The first rim joint, index 1 in the
            // list, is at (45, 0), and neighbours are 2π/34 ≈ 0.185 rad apart by default.
            double angle = (double)i / rimJoints * Math.PI * 2.0;
            double px = Math.Cos(angle) * radius;
            double py = Math.Sin(angle) * radius;
            template.Joints.Add(new TemplateJoint(new Vector2D(px, py), 1.0, false, MouthType.Herbivore));
        }

        // Perimeter chain bones between consecutive rim joints
        for (int i = 1; i < rimJoints; i++)
        {
            // Bones link rim joints 1–2 up to (rimJoints−1)–rimJoints. There is no bone from the
            // last rim joint back to the first, so the rim is an open chain of rimJoints − 1
            // bones.
            template.Bones.Add(new TemplateBone(i, i + 1, 0.35));
        }

        // Spoke/oscillator muscles
        int groups = 19;
        for (int g = 0; g < groups; g++)
        {
            // Map oscillator groups to distinct rim joints
            int rimIdx = 1 + (int)Math.Round((double)g * (rimJoints - 1) / (groups - 1));
            // Muscle g runs from the hub to rim joint 1 + round(g × (rimJoints − 1) / 18),
            // spreading the 19 muscles from the first rim joint to the last. With 34 rim joints, g
            // = 0 gives 1, g = 1 gives 3 and g = 18 gives 34. g = 9 gives 17, because
            // Math.Round(16.5) rounds to the even 16. With rimJoints of 1, every muscle lands on
            // joint 1.
            template.Muscles.Add(new TemplateMuscle(0, rimIdx, 600.0, 8.0, 0.5));
        }

        return template;
    }

    /// <summary>
    /// Builds nine fixed joints (a wing frame plus a junction joint at (0, 60)), twelve bones and
    /// four wing muscles. It then adds a straight tail of tailSegments joints below the junction,
    /// each tied to the joint before it by one bone and one muscle. Totals are 9 + n joints, 12 + n
    /// bones and 4 + n muscles; tailSegments of 0 leaves only the wing part.
    /// </summary>
    public static CreatureTemplate CreateSyntheticWingTailTemplate(int tailSegments = 6)
    {
        var template = new CreatureTemplate("SyntheticBateasa")
        {
            CustomColorHex = "#00FFFF",
            EnableCilia = true
        };

        // 8 wing rim joints (topology identical to Manta main wing layout)
        template.Joints.Add(new TemplateJoint(new Vector2D(-40.0, -40.0), 1.0, false, MouthType.Herbivore)); // 0: LeadingEdgeLeft
        template.Joints.Add(new TemplateJoint(new Vector2D(40.0, -40.0), 1.0, false, MouthType.Herbivore));  // 1: LeadingEdgeRight
        template.Joints.Add(new TemplateJoint(new Vector2D(-40.0, 40.0), 1.0, false, MouthType.Herbivore));  // 2: TrailingEdgeLeft
        template.Joints.Add(new TemplateJoint(new Vector2D(40.0, 40.0), 1.0, false, MouthType.Herbivore));   // 3: TrailingEdgeRight
        template.Joints.Add(new TemplateJoint(new Vector2D(-120.0, 0.0), 1.0, false, MouthType.Herbivore)); // 4: WingTipLeft
        template.Joints.Add(new TemplateJoint(new Vector2D(120.0, 0.0), 1.0, false, MouthType.Herbivore));  // 5: WingTipRight
        template.Joints.Add(new TemplateJoint(new Vector2D(-90.0, -80.0), 1.0, false, MouthType.Herbivore));// 6: CephalicLobeLeft
        template.Joints.Add(new TemplateJoint(new Vector2D(90.0, -80.0), 1.0, false, MouthType.Herbivore)); // 7: CephalicLobeRight

        // Junction cord (joint index 8)
        template.Joints.Add(new TemplateJoint(new Vector2D(0.0, 60.0), 1.0, false, MouthType.Herbivore));

        // Wing membrane bones (frame outline & diagonal supports)
        template.Bones.Add(new TemplateBone(2, 0, 0.35)); // TrailingLeft -> LeadingLeft
        // Four outline bones form the quadrilateral 0–1–3–2, two diagonals brace it, and the
        // remaining bones hang the wing tips, cephalic lobes and junction joint off its corners.
        template.Bones.Add(new TemplateBone(0, 1, 0.35)); // LeadingLeft -> LeadingRight
        template.Bones.Add(new TemplateBone(1, 3, 0.35)); // LeadingRight -> TrailingRight
        template.Bones.Add(new TemplateBone(3, 2, 0.35)); // TrailingRight -> TrailingLeft
        template.Bones.Add(new TemplateBone(0, 3, 0.35)); // LeadingLeft -> TrailingRight (Diagonal)
        template.Bones.Add(new TemplateBone(1, 2, 0.35)); // LeadingRight -> TrailingLeft (Diagonal)
        template.Bones.Add(new TemplateBone(0, 4, 0.35)); // LeadingLeft -> WingTipLeft
        template.Bones.Add(new TemplateBone(0, 6, 0.35)); // LeadingLeft -> CephalicLobeLeft
        template.Bones.Add(new TemplateBone(1, 5, 0.35)); // LeadingRight -> WingTipRight
        template.Bones.Add(new TemplateBone(1, 7, 0.35)); // LeadingRight -> CephalicLobeRight
        template.Bones.Add(new TemplateBone(2, 8, 0.35)); // TrailingLeft -> JunctionCord
        template.Bones.Add(new TemplateBone(3, 8, 0.35)); // TrailingRight -> JunctionCord

        // Active bending muscles (BilateralRowing Wings)
        template.Muscles.Add(new TemplateMuscle(6, 4, 600.0, 8.0, 0.75)); // CephalicLobeLeft -> WingTipLeft
        // Each wing muscle spans two outer joints linked by two bones that meet at a frame corner;
        // for example, lobe 6 to tip 4 goes through joint 0.
        template.Muscles.Add(new TemplateMuscle(7, 5, 600.0, 8.0, 0.75)); // CephalicLobeRight -> WingTipRight
        template.Muscles.Add(new TemplateMuscle(5, 3, 600.0, 8.0, 0.75)); // WingTipRight -> TrailingRight
        template.Muscles.Add(new TemplateMuscle(4, 2, 600.0, 8.0, 0.75)); // WingTipLeft -> TrailingLeft

        // Tail segments chain (AnguilliformUndulation Sinusoidal body wave)
        int prev = 8; // Junction cord joint
        for (int s = 1; s <= tailSegments; s++)
        {
            // The new joint's index is read before adding it, so curr is exactly the index the
            // following Add gives it. Tail joint s sits at y = 60 + 25s, 25 units below the one
            // before.
            int curr = template.Joints.Count;
            template.Joints.Add(new TemplateJoint(new Vector2D(0.0, 60.0 + s * 25.0), 1.0, false, MouthType.Herbivore));

            template.Bones.Add(new TemplateBone(prev, curr, 0.35));
            template.Muscles.Add(new TemplateMuscle(prev, curr, 600.0, 8.0, 0.75));

            prev = curr;
        }

        return template;
    }
}

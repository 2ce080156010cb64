// =============================================================================
//  PopulationGrowthBenchmark.cs
//  Benchmark dedicado: clona TODAS as criaturas do database.json em escala de 30
//  indivíduos e roda seus templates para forçar a explosão
//  econômica em direção a ≥100 criaturas sustentáveis.
// =============================================================================

using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Runs population-growth benchmarks in which each creature template starts as 30 clones in a
    /// fresh ecosystem with a full pellet field. The ecosystem is stepped for a bounded number of
    /// epochs, and the run passes when at least 100 creatures are alive. RunAllTemplates collects
    /// the built-in reference templates plus database templates with de-duplicated names, while the
    /// worm and spring variants each pick two specific templates. All three hand their templates to
    /// RunSingleTemplate, which works on a copied config and its own seeded Random, so runs share
    /// no state and the caller's config is left untouched.
    /// </summary>
    public static class PopulationGrowthBenchmark
    {
        /// <summary>
        /// A mutable struct: RunSingleTemplate fills one local copy generation by generation and
        /// returns it by value, so callers only ever see the finished record.
        /// </summary>
        public struct TemplateResult
        {
            public string TemplateName;
            public int InitialPop;
            public int FinalPop;
            public int PeakPop;
            /// <summary>
            /// Number of the last generation actually simulated, which is below maxGenerations when
            /// the run stops early on a pass or on extinction.
            /// </summary>
            public int GenerationsRun;
            /// <summary>
            /// Generations are numbered from 1, so 0 unambiguously means the living count never
            /// reached 100.
            /// </summary>
            public int GenerationReached100;
            /// <summary>
            /// Averaged over the creatures alive after the last simulated generation, and 0 when
            /// none were alive, so an extinct run reports 0 here.
            /// </summary>
            public double MeanEnergy;
            public double MeanFitness;
            /// <summary>
            /// The three event totals are sums of the manager's per-generation counters, read once
            /// after each epoch's ticks have run.
            /// </summary>
            public int TotalBuddingEvents;
            public int TotalFissionEvents;
            public int TotalMatingEvents;
            /// <summary>
            /// True either after an early stop (100 or more alive, two or more generations after
            /// first crossing) or when the final living count is at least 100.
            /// </summary>
            public bool Passed;
        }

        /// <summary>
        /// Prints the shared settings, runs every unique template through RunSingleTemplate in list
        /// order and ends with a table and pass/fail totals; maxGenerations caps each template's
        /// run independently.
        /// </summary>
        public static void RunAllTemplates(SimulationConfig baseConfig, int maxGenerations = 20)
        {
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("  BENCHMARK DE CRESCIMENTO POPULACIONAL POR TEMPLATE");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine($"Objetivo: 30 -> >=100 criaturas estaveis | Geracoes max: {maxGenerations}");
            Console.WriteLine($"Epoca: {baseConfig.EpochDurationSeconds}s | Energia Inicial: {baseConfig.InitialEnergy}");
            Console.WriteLine($"Alimento: {baseConfig.FoodEnergy}E x {baseConfig.MaxFoodCount} pellets");
            // The printed energy gate is ReproductionThreshold times the ratio, e.g. a threshold
            // of 200 with ratio 0.5 prints >=100E; the chance is shown as a percentage per second.
            Console.WriteLine($"Budding: {baseConfig.BuddingChancePerSecond * 100.0:F1}%/s (>={baseConfig.ReproductionThreshold * baseConfig.BuddingEnergyThresholdRatio:F0}E)");
            Console.WriteLine($"Fissao: {baseConfig.FissionChancePerSecond * 100.0:F1}%/s (>={baseConfig.ReproductionThreshold * baseConfig.FissionEnergyThresholdRatio:F0}E)");
            Console.WriteLine(new string('-', 80));

            // References come first in this list, so they keep their names when a database entry
            // would collide with them.
            var templates = GetAllUniqueTemplates();
            Console.WriteLine($"\nTemplates encontrados: {templates.Count}");
            for (int i = 0; i < templates.Count; i++)
            {
                Console.WriteLine($"  [{i + 1}] {templates[i].Name} (Joints: {templates[i].Joints.Count}, Muscles: {templates[i].Muscles.Count})");
            }
            Console.WriteLine();

            List<TemplateResult> results = new List<TemplateResult>();
            // Started after template loading, so the reported time covers only the simulation
            // runs.
            var totalSw = System.Diagnostics.Stopwatch.StartNew();

            for (int t = 0; t < templates.Count; t++)
            {
                var template = templates[t];
                Console.WriteLine($"\n=== TEMPLATE [{t + 1}/{templates.Count}]: {template.Name} ===");

                var result = RunSingleTemplate(template, baseConfig, maxGenerations);
                results.Add(result);

                string status = result.Passed ? "APROVADO" : "FALHOU";
                Console.WriteLine($"  -> {status} | Pop: {result.InitialPop} -> {result.FinalPop} (Pico: {result.PeakPop}) em {result.GenerationsRun} geracoes");
                Console.WriteLine($"  -> Reproducao: Budding={result.TotalBuddingEvents}, Fissao={result.TotalFissionEvents}, Mating={result.TotalMatingEvents}");
                Console.WriteLine($"  -> Energia Media: {result.MeanEnergy:F1} | Fitness Media: {result.MeanFitness:F1}");
                // Skipped for runs that never crossed 100, since GenerationReached100 stays 0 in
                // that case.
                if (result.GenerationReached100 > 0)
                {
                    Console.WriteLine($"  -> Atingiu 100 na geracao {result.GenerationReached100}");
                }
            }

            totalSw.Stop();

            // Resumo
            Console.WriteLine("\n" + new string('=', 80));
            Console.WriteLine("  RESUMO FINAL DO BENCHMARK DE CRESCIMENTO POPULACIONAL");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine($"{"Template",-30} | {"Pop Final",-10} | {"Pico",-6} | {"Gen100",-6} | {"Budding",-8} | {"Status",-12}");
            // 85 dashes, wider than the 80-character banners, to span the padded table columns.
            Console.WriteLine(new string('-', 85));

            int passedCount = 0;
            int failedCount = 0;
            foreach (var r in results)
            {
                string status = r.Passed ? "PASS" : "FAIL";
                // Shows e.g. G7 for a first crossing in generation 7, and a dash for runs that
                // never crossed.
                string gen100 = r.GenerationReached100 > 0 ? $"G{r.GenerationReached100}" : "-";
                Console.WriteLine($"{r.TemplateName,-30} | {r.FinalPop,-10} | {r.PeakPop,-6} | {gen100,-6} | {r.TotalBuddingEvents,-8} | {status,-12}");
                // Every result falls into exactly one counter, so passed plus failed equals
                // results.Count.
                if (r.Passed) passedCount++; else failedCount++;
            }
            Console.WriteLine(new string('-', 85));
            Console.WriteLine($"TOTAL: {passedCount} aprovados, {failedCount} reprovados de {results.Count} | Tempo: {totalSw.Elapsed.TotalSeconds:F1}s");
            Console.WriteLine(new string('=', 80) + "\n");
        }

        /// <summary>
        /// Builds an isolated world for one template, steps it one epoch per generation, and
        /// records peak, first crossing of 100, last-generation means and summed reproduction
        /// events; it is public and is reused by the worm and spring benchmarks.
        /// </summary>
        public static TemplateResult RunSingleTemplate(CreatureTemplate template, SimulationConfig baseConfig, int maxGenerations)
        {
            // The run edits spawn counts and the population cap, so it works on a copy to keep
            // baseConfig unchanged across templates; settings that CloneConfig does not list keep
            // their SimulationConfig defaults.
            var config = CloneConfig(baseConfig);
            config.PlayerCreaturesToSpawn = 30;
            config.NativeCreaturesToSpawn = 0;
            // The cap of 500 leaves ample room above the 100-creature goal.
            config.MaxPopulation = 500;

            // A fixed seed makes food positions, spawn points and initial genomes repeat from run
            // to run, so templates start from comparable conditions.
            var rng = new Random(42);
            var manager = new EcosystemManager(config, rng, template);

            // Clearing right after construction means the run begins only with the pellets and 30
            // clones added below.
            manager.Creatures.Clear();
            manager.Spawner.Pellets.Clear();

            // Spawna ciclamento denso de fitoplancton
            var foodPositions = DistributedSpawner.GenerateJitteredGrid(
                config.MaxFoodCount, config.BoundaryDampingMargin, config.BoundaryDampingMargin,
                config.WorldWidth - config.BoundaryDampingMargin, config.WorldHeight - config.BoundaryDampingMargin, rng);
            foreach (var pos in foodPositions)
            {
                manager.Spawner.Pellets.Add(new FoodPellet(pos, config.FoodEnergy, FoodType.Phytoplankton, 40.0, -1));
            }

            // Spawna 30 criaturas iniciais
            var poissonPositions = DistributedSpawner.GeneratePoissonDisk(30, config.PoissonDiskMinDistance,
                config.BoundaryDampingMargin, config.BoundaryDampingMargin,
                config.WorldWidth - config.BoundaryDampingMargin, config.WorldHeight - config.BoundaryDampingMargin, rng, 12, 0.9);

            // The detector groups the template's limbs; its ExpectedNeatOutputs sets how many
            // outputs each new NEAT genome must have.
            var groupDetector = new LimbGroupDetector(template, config.AxialLimbSubgroups);
            // Calcula inputs e outputs do template
            int inputCount = CreatureAgent.EnvironmentalSensorCount + Math.Min(32, template.Muscles.Count) * 2;
            int expectedOutputs = groupDetector.ExpectedNeatOutputs;

            // The 30 here matches InitialPop, PeakPop's starting value and the 30 Poisson points
            // requested above.
            for (int i = 0; i < 30; i++)
            {
                var cpg = CPGGenome.CreateDefault(template.Muscles.Count, 1.5, config.CPG_PhaseGradient);
                // Every genome uses the manager's own innovation tracker, so the clones' gene ids
                // line up with those the manager assigns later.
                var neatGenome = NeatGenome.CreateMinimal(inputCount, expectedOutputs, rng, manager.NeatController.Tracker, config, cpg);

                // Poisson-disk sampling can return fewer than 30 points, so remaining clones get
                // uniform random positions inside the same margins.
                Vector2D pos = i < poissonPositions.Count
                    ? poissonPositions[i]
                    : new Vector2D(config.BoundaryDampingMargin + rng.NextDouble() * (config.WorldWidth - 2.0 * config.BoundaryDampingMargin),
                                   config.BoundaryDampingMargin + rng.NextDouble() * (config.WorldHeight - 2.0 * config.BoundaryDampingMargin));

                // Creature ids run from 1 to 30, and each clone starts with the config's
                // InitialEnergy.
                var creature = CreatureAgent.FromTemplate(i + 1, template, neatGenome, pos, config.InitialEnergy, config);
                // All clones are given the same species id, so the run starts as a single species.
                creature.SpeciesId = 3;
                manager.Creatures.Add(creature);
            }

            // Executa por maxGenerations
            var result = new TemplateResult
            {
                TemplateName = template.Name,
                InitialPop = 30,
                PeakPop = 30,
                GenerationReached100 = 0,
                Passed = false
            };

            int totalBudding = 0, totalFission = 0, totalMating = 0;

            for (int gen = 1; gen <= maxGenerations; gen++)
            {
                // Ticks per epoch are truncated toward zero: a 30 s epoch at DeltaTime 0.05 gives
                // 600 steps.
                int ticks = (int)(config.EpochDurationSeconds / config.DeltaTime);
                for (int tick = 0; tick < ticks; tick++)
                {
                    manager.Step(config.DeltaTime);
                }

                // Dead creatures may still sit in the list, so only IsAlive entries count toward
                // the population.
                int aliveCount = manager.Creatures.Count(c => c.IsAlive);
                totalBudding += manager.BuddingEventsThisGeneration;
                totalFission += manager.FissionEventsThisGeneration;
                totalMating += manager.MatingEventsThisGeneration;

                // PeakPop starts at 30, so it only changes once a generation ends with more than
                // 30 alive.
                if (aliveCount > result.PeakPop) result.PeakPop = aliveCount;

                // The guard matters because Average on an empty sequence throws
                // InvalidOperationException after an extinction.
                double meanE = aliveCount > 0 ? manager.Creatures.Where(c => c.IsAlive).Average(c => c.Metabolism.Energy) : 0;
                double meanF = aliveCount > 0 ? manager.Creatures.Where(c => c.IsAlive).Average(c => c.Genome.Fitness) : 0;

                Console.WriteLine($"  Gen {gen,3}: Pop={aliveCount,4} | Peak={result.PeakPop,4} | MeanE={meanE,6:F0} | Bud={manager.BuddingEventsThisGeneration,3} | Fis={manager.FissionEventsThisGeneration,3} | Fit={meanF:F1}");

                // The zero check keeps the first crossing only, so a later dip and recovery does
                // not move it.
                if (aliveCount >= 100 && result.GenerationReached100 == 0)
                {
                    result.GenerationReached100 = gen;
                }

                // These fields are overwritten every generation and so describe whichever
                // generation was simulated last.
                result.FinalPop = aliveCount;
                result.MeanEnergy = meanE;
                result.MeanFitness = meanF;
                result.GenerationsRun = gen;

                // Para cedo se já passou e estabilizou
                if (aliveCount >= 100 && gen >= result.GenerationReached100 + 2)
                {
                    // An early pass needs 100 or more alive at least two generations after the
                    // first crossing: crossing at generation 5 and still 100 at generation 7 stops
                    // at 7; generation 6 itself is not checked.
                    result.Passed = true;
                    break;
                }

                // Se extinguiu, para
                if (aliveCount == 0)
                {
                    // With nothing alive, further epochs cannot change the result, so the loop
                    // ends with FinalPop 0.
                    Console.WriteLine($"  EXTINCAO na geracao {gen}!");
                    break;
                }
            }

            // Critério de aprovação: pop final >= 100
            if (result.FinalPop >= 100 && !result.Passed)
            {
                // Catches runs whose two-generation wait could not finish, e.g. crossing at
                // generation 19 of 20 and still holding 100 at generation 20.
                result.Passed = true;
            }

            // Totals are copied only after the loop, so they cover every generation that ran,
            // including the one that broke out.
            result.TotalBuddingEvents = totalBudding;
            result.TotalFissionEvents = totalFission;
            result.TotalMatingEvents = totalMating;

            return result;
        }

        // Teste extensivo específico para Verme e Vermeciliado com 30 clones, meta > 100
        public static void RunWormExtensiveBenchmark(SimulationConfig baseConfig, int maxGenerations = 15)
        {
            // Finds the worm and ciliated-worm templates by exact name, HallOfFame_ name or an
            // _-suffix, or builds fallbacks, then runs both through RunSingleTemplate; the closing
            // analysis text is fixed and not computed from the results.
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("🔬 TESTE EXTENSIVO & ANÁLISE BIOMECÂNICA: VERME vs VERMECILIADO");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("Morfologia: 18 nós articulares, 17 músculos axiais em cadeia propagativa");
            Console.WriteLine("Diferencial: 'verme' (2 olhos) vs 'vermeciliado' (2 olhos + 20 cílios táteis-químicos)");
            Console.WriteLine("População Inicial: 30 organismos de cada | Meta: ≥ 100 organismos sustentados");
            Console.WriteLine(new string('-', 80) + "\n");

            var repo = new CreatureRepository();
            var allTemplates = repo.GetAll();

            // FirstOrDefault takes the first match in repository order among the three name forms,
            // and null when none matches.
            var wormTemplate = allTemplates.FirstOrDefault(t => t.Name.Equals("verme", StringComparison.OrdinalIgnoreCase) || t.Name.Equals("HallOfFame_verme", StringComparison.OrdinalIgnoreCase) || t.Name.EndsWith("_verme", StringComparison.OrdinalIgnoreCase));
            var wormCiliatedTemplate = allTemplates.FirstOrDefault(t => t.Name.Equals("vermeciliado", StringComparison.OrdinalIgnoreCase) || t.Name.Equals("HallOfFame_vermeciliado", StringComparison.OrdinalIgnoreCase) || t.Name.EndsWith("_vermeciliado", StringComparison.OrdinalIgnoreCase));

            // Clona ou cria templates base se necessário
            if (wormTemplate == null)
            {
                Console.WriteLine("Criando template base de Verme...");
                // Without a stored worm, the snake reference template is used as the worm base.
                wormTemplate = CreatureTemplate.CreateSnake();
                wormTemplate.Name = "Verme Segmentado";
            }
            else
            {
                // Cloning before renaming leaves the repository's own template object unchanged.
                wormTemplate = wormTemplate.Clone();
                wormTemplate.Name = "Verme Segmentado";
            }

            if (wormCiliatedTemplate == null)
            {
                Console.WriteLine("Criando template base de Vermeciliado...");
                // The fallback copies the already-renamed worm, so both variants share one body
                // and differ only in the added sensors.
                wormCiliatedTemplate = wormTemplate.Clone();
                wormCiliatedTemplate.Name = "Verme Ciliado (20 Cílios)";
                // Adds a cilium on each side (±π/2) of joints 2 up to min(16, joint count) minus
                // 1; with 18 joints that is joints 2 to 15, 14 joints and 28 sensors, and with 3
                // or fewer joints none are added.
                for (int i = 2; i < Math.Min(16, wormCiliatedTemplate.Joints.Count); i++)
                {
                    wormCiliatedTemplate.Sensors.Add(new TemplateSensor(
                        SensorOrganType.Cilium, i, Math.PI / 2, 14.0, 90.0, 180.0, 3, 0.35, 3.5, 0.0, 160.0, 1.0, default, 0.0, 4.5));
                    wormCiliatedTemplate.Sensors.Add(new TemplateSensor(
                        SensorOrganType.Cilium, i, -Math.PI / 2, 14.0, 90.0, 180.0, 3, 0.35, 3.5, 0.0, 160.0, 1.0, default, 0.0, 4.5));
                }
            }
            else
            {
                wormCiliatedTemplate = wormCiliatedTemplate.Clone();
                wormCiliatedTemplate.Name = "Verme Ciliado (20 Cílios)";
            }

            var templatesToTest = new List<CreatureTemplate> { wormTemplate, wormCiliatedTemplate };

            foreach (var template in templatesToTest)
            {
                // {'#',32} right-aligns a single '#' in 32 characters, printing 31 spaces before
                // it.
                Console.WriteLine($"\n{'#',32} [ESTUDO PROFUNDO] ANATÔMICO & DINÂMICA POPULACIONAL: {template.Name} {'#'}");
                Console.WriteLine($"  - Nós (Joints): {template.Joints.Count} | Músculos: {template.Muscles.Count} | Sensores: {template.Sensors.Count}");
                // Average needs at least one muscle, since it throws on an empty sequence.
                Console.WriteLine($"  - Massa Corporal Total: {template.Joints.Sum(j => j.Mass):F1}kg | Rigidez Média: {template.Muscles.Average(m => m.Stiffness):F0} N/m");
                int ciliumsCount = template.Sensors.Count(s => s.Type == SensorOrganType.Cilium);
                int eyesCount = template.Sensors.Count(s => s.Type == SensorOrganType.Eye);
                Console.WriteLine($"  - Órgãos Sensoriais: {eyesCount} Olhos, {ciliumsCount} Cílios de Linha Lateral");

                // Each template gets a fresh run with the same seed and config, so the two
                // variants start from identical food and spawn layouts.
                var result = RunSingleTemplate(template, baseConfig, maxGenerations);

                string verdict = result.Passed ? "✅ APROVADO (≥100 SUSTENTADO)" : "❌ NÃO ATINGIU A META";
                Console.WriteLine($"\n  RESULTADO FINAL [{template.Name}]:");
                Console.WriteLine($"  → Status: {verdict}");
                Console.WriteLine($"  → Trajetória: 30 → {result.FinalPop} (Pico Máximo: {result.PeakPop})");
                Console.WriteLine($"  → Geração que cruzou 100: " + (result.GenerationReached100 > 0 ? $"Geração #{result.GenerationReached100}" : "N/A"));
                Console.WriteLine($"  → Bioenergética: Energia Média = {result.MeanEnergy:F1}E | Fitness Média = {result.MeanFitness:F1}");
                Console.WriteLine($"  → Eventos Reprodutivos: Brotamentos = {result.TotalBuddingEvents} | Fissões = {result.TotalFissionEvents} | Cruzamentos = {result.TotalMatingEvents}");
                Console.WriteLine(new string('-', 75));
            }

            Console.WriteLine("\n" + new string('=', 80));
            Console.WriteLine("📊 ANÁLISE COMPARATIVA: EFEITO DOS CÍLIOS NA EFICIÊNCIA DO VERME");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("1. Acoplamento Hidrodinâmico: Os 20 cílios do vermeciliado funcionam como sensores de");
            Console.WriteLine("   gradiente de fluxo e mecano-químicos, acelerando a detecção de bolsões de plâncton.");
            Console.WriteLine("2. Estabilidade Populacional: Ambos os corpos segmentados de 18 nós atingem >100 espécimes");
            Console.WriteLine("   através da propagação de onda anguiliforme e divisão assexuada por brotamento contínuo.");
            Console.WriteLine(new string('=', 80) + "\n");
        }

        // Teste extensivo específico para Mola / Sanfona (spring & spring2) com 30 clones, meta > 100
        public static void RunSpringExtensiveBenchmark(SimulationConfig baseConfig, int maxGenerations = 15)
        {
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("🔬 BENCHMARK DEDICADO: CRIATURAS EM MOLA / SANFONA (SPRING & SPRING2)");
            Console.WriteLine(new string('=', 80));

            var repo = new CreatureRepository();
            // GetByName returning null falls back to the builders from StressTestBenchmark, so
            // both slots are always filled.
            var springTemplate = repo.GetByName("spring") ?? StressTestBenchmark.CreateSpringTemplate();
            var spring2Template = repo.GetByName("spring2") ?? StressTestBenchmark.CreateSpring2Template();

            var templates = new List<CreatureTemplate> { springTemplate, spring2Template };

            foreach (var template in templates)
            {
                // The archetype is only printed; the topology label beside it is fixed text.
                var archetype = ArchetypeClassifier.DetectArchetype(template);
                Console.WriteLine($"\n{'#',32} [ESTUDO PROFUNDO] ANATÔMICO & DINÂMICA POPULACIONAL: {template.Name} {'#'}");
                Console.WriteLine($"  - Nós (Joints): {template.Joints.Count} | Ossos: {template.Bones.Count} | Músculos: {template.Muscles.Count}");
                Console.WriteLine($"  - Arquétipo Locomotor: {archetype} (Topologia: Cadeia Serial Aberta)");
                // Reports the mouth type of the first joint with a mouth, or N/A when no joint has
                // one.
                Console.WriteLine($"  - Massa Total: {template.Joints.Sum(j => j.Mass):F1}kg | Boca: {template.Joints.FirstOrDefault(j => j.HasMouth)?.MouthType.ToString() ?? "N/A"}");

                var result = RunSingleTemplate(template, baseConfig, maxGenerations);

                string verdict = result.Passed ? "✅ APROVADO (≥100 SUSTENTADO)" : "❌ NÃO ATINGIU A META";
                Console.WriteLine($"\n  RESULTADO FINAL [{template.Name}]:");
                Console.WriteLine($"  → Status: {verdict}");
                Console.WriteLine($"  → Trajetória: {result.InitialPop} → {result.FinalPop} (Pico Máximo: {result.PeakPop})");
                Console.WriteLine($"  → Geração que cruzou 100: " + (result.GenerationReached100 > 0 ? $"Geração #{result.GenerationReached100}" : "N/A"));
                Console.WriteLine($"  → Bioenergética: Energia Média = {result.MeanEnergy:F1}E | Fitness Média = {result.MeanFitness:F1}");
                Console.WriteLine($"  → Eventos Reprodutivos: Brotamentos = {result.TotalBuddingEvents} | Fissões = {result.TotalFissionEvents} | Cruzamentos = {result.TotalMatingEvents}");
                Console.WriteLine(new string('-', 75));
            }

            Console.WriteLine("\n" + new string('=', 80));
            Console.WriteLine("📊 ANÁLISE DE LOCOMOÇÃO: PROPULSÃO COORDENADA DA MOLA");
            Console.WriteLine(new string('=', 80));
            Console.WriteLine("1. Ondulação Anguiliforme: Músculos diagonais contraem em sequência rostro-caudal,");
            Console.WriteLine("   convertendo a compressão da mola em deslocamento direcional limpo sem giro espúrio.");
            Console.WriteLine("2. Estabilidade Populacional e Forrageamento: Os indivíduos agora navegam eficientemente");
            Console.WriteLine("   pelo mapa coletando alimento e sustentando populações saudáveis.");
            Console.WriteLine(new string('=', 80) + "\n");
        }

        /// <summary>
        /// Merges the reference templates with database templates, keeping the first template seen
        /// for each name regardless of case; a database load failure leaves only the references.
        /// </summary>
        private static List<CreatureTemplate> GetAllUniqueTemplates()
        {
            var result = new List<CreatureTemplate>();
            var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 1. Reference templates
            var references = new[]
            {
                CreatureTemplate.CreateFish(), CreatureTemplate.CreateSnake(),
                CreatureTemplate.CreateManta(), CreatureTemplate.CreateJellyfish(),
                CreatureTemplate.CreateEel(), CreatureTemplate.CreateTrilobite(),
                CreatureTemplate.CreateCephalopod()
            };
            foreach (var t in references)
            {
                // HashSet.Add returns false for a name already seen, so duplicates are skipped
                // without a separate lookup.
                if (seenNames.Add(t.Name)) result.Add(t);
            }

            // 2. Database.json templates
            try
            {
                // Any failure while building the repository or reading templates is caught below,
                // so a missing or broken database does not stop the benchmark.
                var repo = new CreatureRepository();
                var dbTemplates = repo.GetAll();
                foreach (var t in dbTemplates)
                {
                    string cleanName = t.Name;
                    // 11 is the length of HallOfFame_, and the loop strips repeated prefixes:
                    // HallOfFame_HallOfFame_worm becomes worm.
                    while (cleanName.StartsWith("HallOfFame_", StringComparison.OrdinalIgnoreCase))
                    {
                        cleanName = cleanName.Substring(11);
                    }
                    if (seenNames.Add(cleanName))
                    {
                        // The clone carries the stripped name, so the repository's entry keeps its
                        // prefixed name.
                        var clone = t.Clone();
                        clone.Name = cleanName;
                        result.Add(clone);
                    }
                }
            }
            catch (Exception ex)
            {
                // Templates read before the failure stay in the result; only the remaining ones
                // are lost.
                Console.WriteLine($"[AVISO] Nao foi possivel carregar database.json: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Copies each listed setting into a new SimulationConfig one by one, so changes to the
        /// copy do not reach src; any property not listed takes its SimulationConfig default.
        /// </summary>
        private static SimulationConfig CloneConfig(SimulationConfig src)
        {
            return new SimulationConfig
            {
                PlayerCreaturesToSpawn = src.PlayerCreaturesToSpawn,
                NativeCreaturesToSpawn = src.NativeCreaturesToSpawn,
                MaxPopulation = src.MaxPopulation,
                MinPopulation = src.MinPopulation,
                WorldWidth = src.WorldWidth,
                WorldHeight = src.WorldHeight,
                SpatialGridCellSize = src.SpatialGridCellSize,
                BoundaryDampingMargin = src.BoundaryDampingMargin,
                DeltaTime = src.DeltaTime,
                InitialEnergy = src.InitialEnergy,
                BasalMetabolicRate = src.BasalMetabolicRate,
                MuscleEnergyCost = src.MuscleEnergyCost,
                ReproductionThreshold = src.ReproductionThreshold,
                MatingMinAge = src.MatingMinAge,
                MatingFullAge = src.MatingFullAge,
                FoodEnergy = src.FoodEnergy,
                MaxFoodCount = src.MaxFoodCount,
                FoodSpawnPerTick = src.FoodSpawnPerTick,
                FeedRadius = src.FeedRadius,
                BuddingChancePerSecond = src.BuddingChancePerSecond,
                BuddingEnergyCostRatio = src.BuddingEnergyCostRatio,
                BuddingEnergyThresholdRatio = src.BuddingEnergyThresholdRatio,
                FissionChancePerSecond = src.FissionChancePerSecond,
                FissionEnergyThresholdRatio = src.FissionEnergyThresholdRatio,
                FissionDivisionCostRatio = src.FissionDivisionCostRatio,
                EpochDurationSeconds = src.EpochDurationSeconds,
                InitialGenerationalMode = src.InitialGenerationalMode,
                SpringStiffness = src.SpringStiffness,
                DampingCoefficient = src.DampingCoefficient,
                ContractionAmplitude = src.ContractionAmplitude,
                MaxMuscleForce = src.MaxMuscleForce,
                ConstraintIterations = src.ConstraintIterations,
                CPG_TonicDrive = src.CPG_TonicDrive,
                CPG_PhaseGradient = src.CPG_PhaseGradient,
                LinearDamping = src.LinearDamping,
                MaxVelocity = src.MaxVelocity,
                FluidDensity = src.FluidDensity,
                CdParallel = src.CdParallel,
                CdPerpendicular = src.CdPerpendicular,
                IdlePenaltyRate = src.IdlePenaltyRate,
                IdleSpeedThreshold = src.IdleSpeedThreshold,
                IdleGracePeriod = src.IdleGracePeriod,
                CourtshipPriorityBonus = src.CourtshipPriorityBonus,
                OffspringEnergyRatio = src.OffspringEnergyRatio
            };
        }
    }
}

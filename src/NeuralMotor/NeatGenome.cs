/*
 * Holds one evolvable controller genome: node genes, connection genes tagged with innovation
 * numbers, an optional CPG genome, per-sensor attention gains, and fitness and lineage
 * bookkeeping. New genomes come from CreateMinimal, which links every input to every output, or
 * from CreateWithCorticalSeed, which then adds hidden nodes through MutateAddNode. The mutation
 * methods edit the genome in place and draw innovation numbers and node ids from a shared
 * InnovationTracker. Crossover and Clone build new genomes from cloned genes. Distance scores two
 * genomes for speciation, and the two Reconcile methods pad loaded genomes with missing input or
 * output nodes so they fit the current body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;

namespace Evolution.NeuralMotor
{
    public sealed class NeatGenome
    {
        /// <summary>
        /// Node genes in insertion order. CreateMinimal puts the inputs first, with the bias last
        /// among them, followed by the outputs. ReconcileGenomeSensors relies on input-layer nodes
        /// leading this list when it picks an insertion index.
        /// </summary>
        public readonly List<NeatNodeGene> Nodes;
        /// <summary>
        /// Crossover leaves these genes sorted by innovation number, but the mutation methods
        /// append, so a genome may hold them in any order.
        /// </summary>
        public readonly List<NeatConnectionGene> Connections;
        public CPGGenome? CPG; // The hereditary CPG DNA
        public double Fitness;
        public double AdjustedFitness;

        // Persistent parent lineage IDs (-1 means no parent / random ancestor)
        public int ParentAId = -1;
        public int ParentBId = -1;

        // Parent A's fitness when this genome was bred, compared with this genome's own fitness
        // once it has lived and breeds in turn (0 when unknown).
        public double ParentFitness;

        // Directional Perception: learned sensor attention gain vector (41 values: 32 distance bins, self-velocity, energy, 4 body, 2 touch).
        public double[] SensorAttentionGains;

        // Lineage identifier, inherited from the fitter parent on crossover.
        public int LineageId = -1;

        // Generation counter.
        public int Generation = 1;

        // Reused per-thread dictionaries to avoid allocations in distance computation
        [ThreadStatic] private static Dictionary<int, NeatConnectionGene>? _tDictA;
        /// <summary>
        /// Thread-static, so Distance running on several threads gets a separate pair per thread;
        /// each is created on first use and cleared at the start of every call.
        /// </summary>
        [ThreadStatic] private static Dictionary<int, NeatConnectionGene>? _tDictB;

        /// <summary>
        /// Every gain starts at 1.0, so a fresh genome weights all SensorCount sensor channels
        /// equally until mutation or crossover changes them.
        /// </summary>
        public NeatGenome(CPGGenome? cpg = null)
        {
            Nodes = new List<NeatNodeGene>();
            Connections = new List<NeatConnectionGene>();
            CPG = cpg;
            Fitness = 0;
            AdjustedFitness = 0;
            ParentAId = -1;
            ParentBId = -1;
            LineageId = -1;
            Generation = 1;
            SensorAttentionGains = new double[SensoryArray.SensorCount];
            Array.Fill(SensorAttentionGains, 1.0);
        }

        public void MutateWeights(Random rng, SimulationConfig config)
        {
            // The CPG genome, when present, is mutated first with the same random source and
            // config.
            CPG?.Mutate(rng, config);

            foreach (var conn in Connections)
            {
                // Each connection passes a WeightMutationRate check on its own. A passing gene is
                // either nudged by a uniform step in [-WeightPerturbPower, WeightPerturbPower] or
                // replaced by a fresh value in [-WeightRange, WeightRange].
                if (rng.NextDouble() < config.WeightMutationRate)
                {
                    if (rng.NextDouble() < config.WeightPerturbRate)
                    {
                        // Perturbation is not clamped, so repeated nudges can carry a weight
                        // outside WeightRange.
                        conn.Weight += (rng.NextDouble() * 2.0 - 1.0) * config.WeightPerturbPower;
                    }
                    else
                    {
                        conn.Weight = (rng.NextDouble() * 2.0 - 1.0) * config.WeightRange;
                    }
                }

                // multi-dimensional plasticity mutation
                if (rng.NextDouble() < 0.12)
                {
                    // About 12% of connections per call get a plasticity step of up to ±0.15, held
                    // in [0, 2]; for example 1.95 + 0.10 ends at 2.0.
                    conn.PlasticityCoefficient = Math.Clamp(conn.PlasticityCoefficient + (rng.NextDouble() * 2.0 - 1.0) * 0.15, 0.0, 2.0);
                }
            }

            // Mutate sensor attention gains
            if (SensorAttentionGains != null)
            {
                for (int i = 0; i < SensorAttentionGains.Length; i++)
                {
                    if (rng.NextDouble() < 0.15)
                    {
                        // Each gain has a 15% chance of a step of up to ±0.15, kept in [0.1, 2.0],
                        // so no sensor drops to zero or rises past double.
                        SensorAttentionGains[i] = Math.Clamp(SensorAttentionGains[i] + (rng.NextDouble() * 2.0 - 1.0) * 0.15, 0.1, 2.0);
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to 25 random node pairs, drawn with replacement, and adds the first valid new
        /// link with a random weight in [-WeightRange, WeightRange]. If every attempt fails, the
        /// genome is left unchanged.
        /// </summary>
        public void MutateAddConnection(Random rng, InnovationTracker tracker, SimulationConfig config)
        {
            if (Connections.Count >= config.MaxConnections) return;

            for (int attempt = 0; attempt < 25; attempt++)
            {
                // A genome with fewer than two nodes offers no pair, so the method stops without
                // trying.
                if (Nodes.Count < 2) return;

                var inNode = Nodes[rng.Next(Nodes.Count)];
                var outNode = Nodes[rng.Next(Nodes.Count)];

                // Input and bias nodes cannot be targets
                if (outNode.Type == NodeType.Input || outNode.Type == NodeType.Bias) continue;
                // Self-loops are allowed only on Hidden and Memory nodes; a link from an Output
                // node back to itself is rejected.
                if (inNode.Id == outNode.Id && inNode.Type != NodeType.Hidden && inNode.Type != NodeType.Memory) continue;

                // The duplicate check also sees disabled genes, so this method does not re-add a
                // pair that a node split has disabled.
                bool exists = Connections.Any(c => c.InNodeId == inNode.Id && c.OutNodeId == outNode.Id);
                if (!exists)
                {
                    // The innovation number comes from the shared tracker for this node pair, not
                    // from a local counter.
                    int innovation = tracker.GetConnectionInnovation(inNode.Id, outNode.Id);
                    double weight = (rng.NextDouble() * 2.0 - 1.0) * config.WeightRange;
                    Connections.Add(new NeatConnectionGene(innovation, inNode.Id, outNode.Id, weight, true));
                    return;
                }
            }
        }

        /// <summary>
        /// Splits a random enabled connection. The old gene is disabled and replaced by in→new with
        /// weight 1.0 and new→out with the old weight, so the old weight carries over to the
        /// outgoing side.
        /// </summary>
        public void MutateAddNode(Random rng, InnovationTracker tracker, SimulationConfig config)
        {
            int hiddenCount = Nodes.Count(n => n.Type == NodeType.Hidden || n.Type == NodeType.Memory);
            // Hidden and Memory nodes both count toward MaxHiddenNodes.
            if (hiddenCount >= config.MaxHiddenNodes) return;

            var enabledConns = Connections.Where(c => c.Enabled).ToList();
            if (enabledConns.Count == 0) return;

            var chosen = enabledConns[rng.Next(enabledConns.Count)];
            chosen.Enabled = false;

            // First throws if the split gene names a node id missing from Nodes.
            var inNode = Nodes.First(n => n.Id == chosen.InNodeId);
            var outNode = Nodes.First(n => n.Id == chosen.OutNodeId);

            int newNodeId = tracker.GetNextNodeId();
            // The new node sits halfway between its ends: splitting a layer-0 → layer-1 link gives
            // 0.5, and later splitting 0 → 0.5 gives 0.25.
            double newLayer = (inNode.Layer + outNode.Layer) * 0.5;
            
            bool createMemory = rng.NextDouble() < config.MemoryNodeMutationChance;
            NodeType newNodeType = createMemory ? NodeType.Memory : NodeType.Hidden;
            // Memory nodes always get Tanh; plain hidden nodes get one of the ActivationType
            // values cast from 0–4.
            ActivationType newActivation = createMemory ? ActivationType.Tanh : (ActivationType)rng.Next(5);

            double decayValue = 0.0;
            if (createMemory)
            {
                // Randomize memory timescales:
                // 50% Fast Twitch (0.15 to 0.4 decay), 50% Persistent (0.7 to 0.98 decay)
                decayValue = rng.NextDouble() < 0.5 ? 
                    0.15 + (rng.NextDouble() * 0.25) : 
                    0.70 + (rng.NextDouble() * 0.28);
            }

            Nodes.Add(new NeatNodeGene(newNodeId, newNodeType, newLayer, newActivation, decayValue));

            int innov1 = tracker.GetConnectionInnovation(chosen.InNodeId, newNodeId);
            int innov2 = tracker.GetConnectionInnovation(newNodeId, chosen.OutNodeId);

            Connections.Add(new NeatConnectionGene(innov1, chosen.InNodeId, newNodeId, 1.0, true));
            Connections.Add(new NeatConnectionGene(innov2, newNodeId, chosen.OutNodeId, chosen.Weight, true));
        }

        /// <summary>
        /// Picks one Hidden node and redraws its activation from the values 0–4; Memory nodes are
        /// excluded, the draw may repeat the current value, and nothing happens when no Hidden node
        /// exists.
        /// </summary>
        public void MutateActivationFunction(Random rng)
        {
            var hiddenNodes = Nodes.Where(n => n.Type == NodeType.Hidden).ToList();
            if (hiddenNodes.Count == 0) return;

            var target = hiddenNodes[rng.Next(hiddenNodes.Count)];
            target.Activation = (ActivationType)rng.Next(5);
        }

        /// <summary>
        /// Nodes and non-matching genes come from the fitter parent, with ties going to parent1,
        /// while matching genes are picked 50/50 and gains are mixed per index. ParentAId,
        /// ParentBId, Generation and Fitness stay at their constructor defaults.
        /// </summary>
        public static NeatGenome Crossover(NeatGenome parent1, NeatGenome parent2, Random rng, SimulationConfig config)
        {
            var child = new NeatGenome();

            bool p1Better = parent1.Fitness >= parent2.Fitness;
            NeatGenome primary = p1Better ? parent1 : parent2;

            // CPG Crossover
            if (parent1.CPG != null && parent2.CPG != null)
            {
                // When both parents carry a CPG genome the child gets a recombined one; otherwise
                // it copies the fitter parent's, which may be null.
                child.CPG = CPGGenome.Crossover(parent1.CPG, parent2.CPG, rng);
            }
            else
            {
                child.CPG = primary.CPG?.Clone();
            }

            // Net Node Crossover
            foreach (var node in primary.Nodes) child.Nodes.Add(node.Clone());

            // Indexes parent2's genes by innovation number, keeping the last gene when a number
            // repeats, so each parent1 gene finds its match in one lookup whichever parent is
            // fitter.
            var secondaryDict = new Dictionary<int, NeatConnectionGene>(parent2.Connections.Count);
            foreach (var c in parent2.Connections)
            {
                secondaryDict[c.InnovationNumber] = c; 
            }

            var addedInnovations = new HashSet<int>();
            var addedPairs = new HashSet<(int, int)>();

            void TryAddConnection(NeatConnectionGene gene)
            {
                // A gene is kept only if both its innovation number and its (in, out) pair are new
                // to the child. Because of short-circuiting, a gene rejected for a repeated pair
                // still reserves its innovation number.
                if (addedInnovations.Add(gene.InnovationNumber) && addedPairs.Add((gene.InNodeId, gene.OutNodeId)))
                {
                    child.Connections.Add(gene);
                }
            }

            foreach (var g1 in parent1.Connections)
            {
                if (secondaryDict.TryGetValue(g1.InnovationNumber, out NeatConnectionGene? g2))
                {
                    var selected = (rng.NextDouble() < 0.5 ? g1 : g2).Clone();
                    // If either parent's copy is disabled, the child's gene is disabled with
                    // probability DisabledGeneInheritRate, whichever copy was picked.
                    if ((!g1.Enabled || !g2.Enabled) && rng.NextDouble() < config.DisabledGeneInheritRate)
                    {
                        selected.Enabled = false;
                    }
                    TryAddConnection(selected);
                }
                else if (p1Better)
                {
                    // Parent1's disjoint and excess genes are inherited only when parent1 is the
                    // fitter or tied parent.
                    TryAddConnection(g1.Clone());
                }
            }

            // When parent2 is fitter, its unmatched genes are added in a second pass after all
            // matching genes, so a pair clash resolves in favour of the matching gene.
            if (!p1Better)
            {
                var p1Innovations = new Dictionary<int, NeatConnectionGene>(parent1.Connections.Count);
                foreach (var c in parent1.Connections) p1Innovations[c.InnovationNumber] = c;

                foreach (var g2 in parent2.Connections)
                {
                    if (!p1Innovations.ContainsKey(g2.InnovationNumber))
                    {
                        TryAddConnection(g2.Clone());
                    }
                }
            }

            // Sorting restores innovation order, since the second pass appends parent2's genes
            // after those from parent1.
            child.Connections.Sort((a, b) => a.InnovationNumber.CompareTo(b.InnovationNumber));
            child.LineageId = primary.LineageId;

            // Cross over SensorAttentionGains (randomly pick per-gene from either parent)
            if (parent1.SensorAttentionGains != null && parent2.SensorAttentionGains != null)
            {
                // Only indices both parents have are mixed; any further entries keep the
                // constructor's 1.0.
                int cnt = Math.Min(parent1.SensorAttentionGains.Length, parent2.SensorAttentionGains.Length);
                for (int i = 0; i < cnt; i++)
                {
                    child.SensorAttentionGains[i] = rng.NextDouble() < 0.5 ? parent1.SensorAttentionGains[i] : parent2.SensorAttentionGains[i];
                }
            }

            return child;
        }

        /// <summary>
        /// Returns (C1·excess + C2·disjoint)/n + C3·mean weight difference of matching genes +
        /// C4·CPG distance. For example, with 30 and 25 genes, 3 excess, 2 disjoint, C1 = C2 = 1
        /// and no weight or CPG term, the result is 5/30 ≈ 0.167.
        /// </summary>
        public static double Distance(NeatGenome a, NeatGenome b, SimulationConfig config)
        {
            int maxA = 0;
            for (int i = 0; i < a.Connections.Count; i++)
            {
                if (a.Connections[i].InnovationNumber > maxA) maxA = a.Connections[i].InnovationNumber;
            }

            int maxB = 0;
            for (int i = 0; i < b.Connections.Count; i++)
            {
                if (b.Connections[i].InnovationNumber > maxB) maxB = b.Connections[i].InnovationNumber;
            }

            // A gene found in only one genome counts as disjoint at or below this mark and as
            // excess above it. If either genome has no genes the mark is 0, so all of the other's
            // genes with positive numbers count as excess.
            int maxMatching = Math.Min(maxA, maxB);

            int disjoint = 0, excess = 0, matching = 0;
            double weightDiff = 0;

            // Keying by innovation number means a number repeated within one genome is counted
            // once.
            var dictA = _tDictA ??= new Dictionary<int, NeatConnectionGene>(128);
            dictA.Clear();
            for (int i = 0; i < a.Connections.Count; i++)
            {
                var gene = a.Connections[i];
                dictA[gene.InnovationNumber] = gene;
            }

            var dictB = _tDictB ??= new Dictionary<int, NeatConnectionGene>(128);
            dictB.Clear();
            for (int i = 0; i < b.Connections.Count; i++)
            {
                var gene = b.Connections[i];
                dictB[gene.InnovationNumber] = gene;
            }

            foreach (var kvpA in dictA)
            {
                if (dictB.TryGetValue(kvpA.Key, out var geneBMatch))
                {
                    matching++;
                    // Disabled genes are compared too; the weight term averages the absolute
                    // differences over every matching number.
                    weightDiff += Math.Abs(kvpA.Value.Weight - geneBMatch.Weight);
                }
                else
                {
                    if (kvpA.Key <= maxMatching) disjoint++;
                    else excess++;
                }
            }

            foreach (var kvpB in dictB)
            {
                if (!dictA.ContainsKey(kvpB.Key))
                {
                    if (kvpB.Key <= maxMatching) disjoint++;
                    else excess++;
                }
            }

            double n = Math.Max(a.Connections.Count, b.Connections.Count);
            // Genomes with fewer than 20 genes are not normalised, so each excess or disjoint gene
            // adds its full coefficient.
            if (n < 20.0) n = 1.0; 

            double avgWeightDiff = matching > 0 ? weightDiff / matching : 0.0;
            double compatibilityDist = (config.C1_Excess * excess) / n + (config.C2_Disjoint * disjoint) / n + config.C3_Weight * avgWeightDiff;

            // CPG Distance!
            double cpgDist = 0;
            // The CPG difference counts only when both genomes have a CPG; otherwise it adds 0.
            if (a.CPG != null && b.CPG != null)
            {
                cpgDist = CPGGenome.Distance(a.CPG, b.CPG);
            }

            // Speciation compatibility uses NEAT genes plus the inherited CPG traits.
            // Lineage parent IDs are intentionally excluded: child->parent links would
            // otherwise artificially split every offspring away from its parent species.
            return compatibilityDist + config.C4_CPG * cpgDist;
        }

        /// <summary>
        /// Deep copy: the CPG, the gains array and every node and connection gene are cloned.
        /// ParentFitness is not among the copied fields, so the clone starts with 0.
        /// </summary>
        public NeatGenome Clone()
        {
            var clone = new NeatGenome(CPG?.Clone())
            {
                Fitness = Fitness,
                AdjustedFitness = AdjustedFitness,
                ParentAId = ParentAId,
                ParentBId = ParentBId,
                LineageId = LineageId,
                Generation = Generation
            };
            if (SensorAttentionGains != null)
                clone.SensorAttentionGains = (double[])SensorAttentionGains.Clone();
            foreach (var node in Nodes) clone.Nodes.Add(node.Clone());
            foreach (var conn in Connections) clone.Connections.Add(conn.Clone());
            return clone;
        }

        /// <summary>
        /// Builds inputCount input-layer nodes, the last being the bias, then outputCount output
        /// nodes, and links every input (bias included) to every output; 4 inputs and 2 outputs
        /// give 8 genes. With inputCount 0 there is no bias and no connection.
        /// </summary>
        public static NeatGenome CreateMinimal(int inputCount, int outputCount, Random rng, InnovationTracker tracker, SimulationConfig config, CPGGenome? cpg = null)
        {
            var genome = new NeatGenome(cpg);

            for (int i = 0; i < inputCount; i++)
            {
                NodeType nt = (i == inputCount - 1) ? NodeType.Bias : NodeType.Input;
                genome.Nodes.Add(new NeatNodeGene(tracker.GetNextNodeId(), nt, 0.0, ActivationType.Sigmoid));
            }

            for (int i = 0; i < outputCount; i++)
            {
                genome.Nodes.Add(new NeatNodeGene(tracker.GetNextNodeId(), NodeType.Output, 1.0, ActivationType.Tanh));
            }

            for (int i = 0; i < inputCount; i++)
            {
                // Relies on index order: the first inputCount entries are the inputs just added,
                // and the next outputCount entries are the outputs.
                int inId = genome.Nodes[i].Id;
                for (int j = 0; j < outputCount; j++)
                {
                    int outId = genome.Nodes[inputCount + j].Id;
                    int innovation = tracker.GetConnectionInnovation(inId, outId);
                    double weight = (rng.NextDouble() * 2.0 - 1.0) * config.WeightRange;
                    genome.Connections.Add(new NeatConnectionGene(innovation, inId, outId, weight, true));
                }
            }

            return genome;
        }

        /// <summary>
        /// Creates a minimal genome then runs a short round of incremental add-node
        /// mutations so the initial population starts with a simple cortex already
        /// (typically 3–6 hidden nodes with a handful of connections). This gives
        /// a non-zero starting complexification level for NeuroEvolution, which
        /// makes speciation on cortex metrics meaningful from generation 1 and
        /// almost immediately produces visible per-creature neuron-count variation.
        /// </summary>
        public static NeatGenome CreateWithCorticalSeed(int inputCount, int outputCount, Random rng, InnovationTracker tracker, SimulationConfig config, CPGGenome? cpg = null, int seedNodeCount = 3)
        {
            var genome = CreateMinimal(inputCount, outputCount, rng, tracker, config, cpg);
            // seedNodeCount is held to 1–8 split attempts, and each attempt does nothing once
            // MaxHiddenNodes is reached.
            int steps = Math.Clamp(seedNodeCount, 1, 8);
            for (int i = 0; i < steps; i++)
            {
                genome.MutateAddNode(rng, tracker, config);
            }
            // Stitch at least one hidden → output path so the cortex is connected.
            bool hasHidden = genome.Nodes.Any(n => n.Type == NodeType.Memory || n.Type == NodeType.Hidden);
            if (hasHidden)
            {
                // Makes one connection attempt between random valid nodes, which need not involve
                // a hidden node.
                genome.MutateAddConnection(rng, tracker, config);
            }
            return genome;
        }

        /// <summary>
        /// Pads a genome's node list so it covers the input nodes expected for
        /// <paramref name="muscleCount"/> muscles, and makes sure it has the full set
        /// of sensor-attention gains. This protects against mismatches between saved
        /// brain files and the current sensor count (a saved file with too few input
        /// nodes would otherwise throw IndexOutOfRangeException inside the phenotype
        /// builder and crash the simulator on startup).
        /// </summary>
        public static void ReconcileGenomeSensors(NeatGenome genome, int muscleCount)
        {
            if (genome == null) return;

            const int fixedSensorGains = SensoryArray.SensorCount;
            // Expected inputs are SensorCount fixed sensors plus two per muscle, with the muscle
            // count capped at MaxOscillators.
            int expectedTopology = 2 * Math.Min(CentralPatternGenerator.MaxOscillators, muscleCount);
            int expectedInputs = fixedSensorGains + expectedTopology;
            // Resize SensorAttentionGains so foveal calibration is well-defined for any muscle count.
            if (genome.SensorAttentionGains == null || genome.SensorAttentionGains.Length < fixedSensorGains)
            {
                // A missing or short gains array is regrown to SensorCount, keeping the old values
                // as a prefix and filling the rest with 1.0; longer arrays are left as they are.
                var oldGains = genome.SensorAttentionGains;
                genome.SensorAttentionGains = new double[fixedSensorGains];
                Array.Fill(genome.SensorAttentionGains, 1.0);
                if (oldGains != null)
                {
                    Array.Copy(oldGains, genome.SensorAttentionGains, Math.Min(oldGains.Length, fixedSensorGains));
                }
            }

            // Collect existing input-layer nodes (Layer near 0, bias included).
            var inputNodesById = genome.Nodes
                .Where(n => n.Layer <= 0.05)
                .OrderBy(n => n.Id)
                .ToList();

            // Input-layer nodes are counted by Layer ≤ 0.05 rather than by type, so bias nodes
            // count. Nothing is added once the count reaches the expected total.
            if (inputNodesById.Count >= expectedInputs) return;

            int maxId = genome.Nodes.Count > 0
                ? genome.Nodes.Max(n => n.Id)
                : 0;

            int missing = expectedInputs - inputNodesById.Count;
            // New inputs go ahead of the trailing topology inputs: with 30 input-layer nodes,
            // expectedTopology 8 and SensorCount at least 22, insertAt is 22. The value is an
            // index into Nodes, so it lines up only when the input-layer nodes lead that list.
            int insertAt = Math.Clamp(Math.Min(inputNodesById.Count - Math.Min(inputNodesById.Count, expectedTopology), fixedSensorGains), 0, genome.Nodes.Count);
            for (int i = 0; i < missing; i++)
            {
                // New ids continue past the current maximum rather than coming from a tracker, and
                // no connections are made to the added inputs.
                int newId = ++maxId;
                genome.Nodes.Insert(insertAt + i, new NeatNodeGene(newId, NodeType.Input, 0.0, ActivationType.Sigmoid));
            }
        }

        /// <summary>
        /// Appends output nodes (layer 1, Tanh) until the genome has expectedOutputs of them, with
        /// ids continuing past the current maximum. It never removes extra outputs.
        /// </summary>
        public static void ReconcileGenomeOutputs(NeatGenome genome, int expectedOutputs, InnovationTracker? tracker = null, Random? rng = null)
        {
            if (genome == null || expectedOutputs <= 0) return;

            var outputNodes = genome.Nodes.Where(n => n.Type == NodeType.Output).ToList();
            if (outputNodes.Count >= expectedOutputs) return;

            int maxId = genome.Nodes.Count > 0 ? genome.Nodes.Max(n => n.Id) : 0;
            int missing = expectedOutputs - outputNodes.Count;
            var sources = genome.Nodes
                .Where(n => n.Type == NodeType.Input || n.Type == NodeType.Bias)
                .ToList();
            // A fresh Random is made only when the caller passes none.
            var random = rng ?? new Random();

            for (int i = 0; i < missing; i++)
            {
                int newId = ++maxId;
                var output = new NeatNodeGene(newId, NodeType.Output, 1.0, ActivationType.Tanh);
                genome.Nodes.Add(output);

                // Without a tracker, or without any Input or Bias node, the new outputs are left
                // unconnected.
                if (sources.Count > 0 && tracker != null)
                {
                    // The source is the last Input or Bias node in list order, which is the bias
                    // in genomes built by CreateMinimal. The weight is drawn from [-0.2, 0.2).
                    var source = sources[sources.Count - 1];
                    int innovation = tracker.GetConnectionInnovation(source.Id, newId);
                    genome.Connections.Add(new NeatConnectionGene(
                        innovation,
                        source.Id,
                        newId,
                        random.NextDouble() * 0.4 - 0.2,
                        true));
                }
            }
        }
    }
}

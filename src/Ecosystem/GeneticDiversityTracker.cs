/*
 * Periodically estimates how genetically spread out the living population is, both overall and per
 * phylogeny bucket, by averaging NeatGenome.Distance over randomly sampled pairs. Step counts
 * ticks and calls UpdateMetrics once every DiversitySampleIntervalTicks. UpdateMetrics filters
 * live creatures that have genomes into a reused buffer and groups them by
 * PhylogenyTracker.DetermineBucket into reused lists. It then stores the results in
 * CurrentMeanDiversity and BucketDiversity. Every estimate draws from the shared rng, so call
 * order changes the random sequence.
 */
using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Rastreador expandido de Diversidade Genética e Topológica de Espécies.
    /// Amostragem de pares e distâncias globais foram movidos para um intervalo cronometrado em ticks 
    /// para evitar picos de lag em frame preservando a integridade de longa execução do simulador.
    /// </summary>
    public sealed class GeneticDiversityTracker
    {
        private int _tickCounter = 0;
        public double CurrentMeanDiversity { get; private set; } = 0.0;
        public readonly Dictionary<string, double> BucketDiversity = new();

        private readonly List<CreatureAgent> _aliveBuffer = new(256);
        private readonly Dictionary<string, List<CreatureAgent>> _bucketMap = new(16);

        public void Step(List<CreatureAgent> creatures, SimulationConfig config, Random rng)
        {
            _tickCounter++;
            // With an interval of 1 or less, the metrics update every tick.
            if (_tickCounter >= config.DiversitySampleIntervalTicks)
            {
                _tickCounter = 0;
                UpdateMetrics(creatures, config, rng);
            }
        }

        public void UpdateMetrics(List<CreatureAgent> creatures, SimulationConfig config, Random rng)
        {
            _aliveBuffer.Clear();
            for (int i = 0; i < creatures.Count; i++)
            {
                var c = creatures[i];
                if (c.IsAlive && c.Genome != null)
                {
                    _aliveBuffer.Add(c);
                }
            }

            // Fewer than two live genomes means no pair exists, so both results are cleared rather
            // than left over from the previous sample.
            if (_aliveBuffer.Count < 2)
            {
                CurrentMeanDiversity = 0.0;
                BucketDiversity.Clear();
                return;
            }

            CurrentMeanDiversity = ComputePopulationDiversity(_aliveBuffer, config, rng, config.DiversitySamplePairs);

            // Agrupamento por bucket (reutilizando listas para não gerar lixo no GC)
            foreach (var list in _bucketMap.Values)
            {
                list.Clear();
            }

            // The lists were emptied but kept, so buckets from earlier samples remain as keys with
            // empty lists and are skipped below.
            for (int i = 0; i < _aliveBuffer.Count; i++)
            {
                var c = _aliveBuffer[i];
                string bucket = PhylogenyTracker.DetermineBucket(c);
                if (!_bucketMap.TryGetValue(bucket, out var list))
                {
                    list = new List<CreatureAgent>(32);
                    _bucketMap[bucket] = list;
                }
                list.Add(c);
            }

            BucketDiversity.Clear();

            foreach (var kvp in _bucketMap)
            {
                var list = kvp.Value;
                if (list.Count == 0) continue;

                // The sample count is twice the bucket size, capped by DiversitySamplePairs; a
                // bucket with a single member still gets an entry, valued 0.
                double dBucket = ComputePopulationDiversity(list, config, rng, Math.Min(list.Count * 2, config.DiversitySamplePairs));
                BucketDiversity[kvp.Key] = dBucket;
            }
        }

        /// <summary>
        /// Averages distances over random pairs drawn with replacement, so the same pair can count
        /// twice. The sample count is capped at the number of distinct pairs, n(n-1)/2: 4 agents
        /// with sampleCount 30 take 6 samples. A self-pair is redirected to the next index,
        /// wrapping at the end.
        /// </summary>
        public static double ComputePopulationDiversity(List<CreatureAgent> agents, SimulationConfig config, Random rng, int sampleCount = 30)
        {
            if (agents.Count < 2) return 0.0;
            
            int actualSamples = Math.Min(sampleCount, agents.Count * (agents.Count - 1) / 2);
            if (actualSamples <= 0) actualSamples = 1;

            double totalD = 0.0;
            int pairsComputed = 0;

            for (int i = 0; i < actualSamples; i++)
            {
                int idxA = rng.Next(agents.Count);
                int idxB = rng.Next(agents.Count);
                if (idxA == idxB) idxB = (idxA + 1) % agents.Count;

                var gA = agents[idxA].Genome;
                var gB = agents[idxB].Genome;

                if (gA != null && gB != null)
                {
                    double d = NeatGenome.Distance(gA, gB, config);
                    totalD += d;
                    pairsComputed++;
                }
            }

            return pairsComputed > 0 ? totalD / pairsComputed : 0.0;
        }
    }
}

/*
 * Keeps one fitness checkpoint per lineage key and hands back a copy of the stored genome when a
 * lineage's top fitness falls far below it. RecordGenerationEvaluation feeds it: the first call
 * for a key stores the genome, and later calls smooth the observed fitness and move the checkpoint
 * only on a clear improvement. CheckAndHandleCatastrophicRegression compares a new observation
 * with the checkpoint and counts rollbacks. A single lock guards the dictionary and the system
 * counter.
 */
using System;
using System.Collections.Generic;
using Evolution.NeuralMotor;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Registro do checkpoint genético e métricas de saúde de uma linhagem.
    /// </summary>
    public sealed class LineageCheckpoint
    {
        public string LineageKey { get; }
        public NeatGenome CheckpointGenome { get; private set; }
        public double CheckpointFitness { get; private set; }
        public double SmoothedFitness { get; set; }
        public int CheckpointGeneration { get; private set; }
        public int ConsecutiveFailures { get; set; }
        public int TotalRollbacksTriggered { get; set; }

        public LineageCheckpoint(string lineageKey, NeatGenome genome, double fitness, int generation)
        {
            LineageKey = lineageKey;
            CheckpointGenome = genome.Clone();
            // The floor of 0.1 gives a positive baseline even for a zero or negative first score;
            // the genome is stored as a Clone.
            CheckpointFitness = Math.Max(0.1, fitness);
            SmoothedFitness = CheckpointFitness;
            CheckpointGeneration = generation;
            ConsecutiveFailures = 0;
            TotalRollbacksTriggered = 0;
        }

        /// <summary>
        /// Leaves SmoothedFitness and TotalRollbacksTriggered as they are; only ConsecutiveFailures
        /// restarts.
        /// </summary>
        public void UpdateCheckpoint(NeatGenome newGenome, double newFitness, int generation)
        {
            CheckpointGenome = newGenome.Clone();
            CheckpointFitness = Math.Max(0.1, newFitness);
            CheckpointGeneration = generation;
            ConsecutiveFailures = 0;
        }
    }

    /// <summary>
    /// Gerencia a proteção de Elite de Linhagem: mantém checkpoints por linhagem
    /// e fornece o genoma salvo quando o fitness sofre regressão catastrófica.
    /// </summary>
    public sealed class LineageRollbackManager
    {
        private readonly Dictionary<string, LineageCheckpoint> _checkpoints = new();
        private readonly object _lock = new object();

        public int TotalSystemRollbacks { get; private set; } = 0;

        public const double DefaultRollbackThresholdDelta = 0.6;
        public const double MinimumBaselineFitnessForProtection = 100.0;
        public const double EmaAlpha = 0.70;

        /// <summary>
        /// Registra a performance atual da linhagem após a rodada geracional.
        /// </summary>
        public void RecordGenerationEvaluation(string lineageKey, NeatGenome topGenome, double observedTopFitness, int currentGeneration)
        {
            if (string.IsNullOrWhiteSpace(lineageKey) || topGenome == null) return;

            lock (_lock)
            {
                if (!_checkpoints.TryGetValue(lineageKey, out var cp))
                {
                    _checkpoints[lineageKey] = new LineageCheckpoint(lineageKey, topGenome, observedTopFitness, currentGeneration);
                    return;
                }

                // Exponential moving average that weights the new value 0.7. Example: smoothed 200
                // and observed 220 give 0.7·220 + 0.3·200 = 214.
                cp.SmoothedFitness = EmaAlpha * observedTopFitness + (1.0 - EmaAlpha) * cp.SmoothedFitness;

                // Requires a 2 % gain over the checkpoint. In the example, a checkpoint of 200
                // needs more than 204, so 214 moves it, and the stored fitness becomes the
                // smoothed 214 rather than the raw 220.
                if (cp.SmoothedFitness > (cp.CheckpointFitness * 1.02))
                {
                    cp.UpdateCheckpoint(topGenome, cp.SmoothedFitness, currentGeneration);
                }
            }
        }

        /// <summary>
        /// Verifica a saúde da linhagem detectando colapso de fitness em relação ao checkpoint.
        /// </summary>
        public bool CheckAndHandleCatastrophicRegression(string lineageKey, double currentObservedTopFitness, out NeatGenome? fallbackGenome, double deltaThreshold = DefaultRollbackThresholdDelta)
        {
            fallbackGenome = null;
            lock (_lock)
            {
                if (!_checkpoints.TryGetValue(lineageKey, out var cp)) return false;
                // Lineages whose checkpoint fitness is below 100 are never rolled back.
                if (cp.CheckpointFitness < MinimumBaselineFitnessForProtection) return false;

                // Example: a checkpoint of 200 with the default 0.6 gives a floor of 120. An
                // observation of 110 returns a clone of the checkpoint genome, while 130 returns
                // false and clears ConsecutiveFailures.
                if (currentObservedTopFitness < (cp.CheckpointFitness * deltaThreshold))
                {
                    cp.ConsecutiveFailures++;
                    cp.TotalRollbacksTriggered++;
                    TotalSystemRollbacks++;

                    fallbackGenome = cp.CheckpointGenome.Clone();
                    return true;
                }

                cp.ConsecutiveFailures = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the stored checkpoint object itself, not a copy.
        /// </summary>
        public LineageCheckpoint? GetCheckpoint(string lineageKey)
        {
            lock (_lock) return _checkpoints.TryGetValue(lineageKey, out var cp) ? cp : null;
        }

        public void Clear()
        {
            lock (_lock)
            {
                _checkpoints.Clear();
                TotalSystemRollbacks = 0;
            }
        }
    }
}

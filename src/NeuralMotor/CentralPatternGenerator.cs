using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Central Pattern Generator (CPG) using Kuramoto coupled-oscillator dynamics.
    /// Produces self-sustaining rhythmic muscle activation patterns that emerge from
    /// neural oscillator coupling — eliminating the need for brittle hardcoded gait logic.
    /// 
    /// Architecture:
    /// Each muscle is driven by its own internal phase oscillator θᵢ(t).
    /// Neighboring oscillators are coupled via the Kuramoto model:
    ///     dθᵢ/dt = ωᵢ + Σⱼ K · sin(θⱼ - θᵢ - φ_{ij})
    /// where:
    ///     ωᵢ    = intrinsic frequency (evolvable, decoupled proprioceptive state),
    ///     K     = coupling gain,
    ///     φ_{ij}= evolvable intrinsic phase lag between oscillator i and j,
    ///     θⱼ - θᵢ = phase difference (drives traveling waves down the body),
    /// 
    /// And the output from the outer ODE oscillators (Ijspeert-style) is
    /// computed from modulating the phase signal:
    ///     y_out = A · sin(θᵢ) · amplitude_i
    ///
    /// This is fully bio-inspired: no if/else behaviors, purely differential dynamics.
    /// The outer half of the dual-timescale system — modulates the inner LNN.
    /// </summary>
    public sealed class CentralPatternGenerator
    {
        /// <summary>
        /// Caps the oscillator count; a larger requested or genome muscle count is truncated to
        /// this, so muscles past index 127 never receive CPG output.
        /// </summary>
        public const int MaxOscillators = 128;

        private readonly double[] _phases;
        private readonly double[] _outputs;
        
        // Intrinsic oscillation genes
        public readonly CPGGenome Genome;
        
        // Number of oscillators = number of muscles
        public readonly int MuscleCount;

        // Pre-computed neighbor index & weight arrays to eliminate List<T> allocations per step
        private readonly int[][] _neighborIndices;
        private readonly double[][] _neighborCouplings;
        private readonly double[][] _neighborPhaseLags;

        /// <summary>
        /// Create a new Kuramoto CPG with the given genome and muscle count.
        /// Each muscle gets its own dedicated oscillator.
        /// </summary>
        /// <param name="genome">Genetic parameters (frequency, phase, amplitude per muscle).</param>
        /// <param name="muscles">List of contractile muscles (used for count only).</param>
        public CentralPatternGenerator(CPGGenome genome, List<ContractileMuscle> muscles)
            : this(genome, muscles.Count)
        {
        }

        /// <summary>
        /// Create a new Kuramoto CPG without requiring a living muscle list yet.
        /// Used when the CPG is evolved before muscles are materialized.
        /// </summary>
        public CentralPatternGenerator(CPGGenome genome, int muscleCount = 0)
        {
            Genome = genome;
            // A muscleCount of zero or less falls back to the genome's gene count. Example:
            // muscleCount 0 with 10 genes gives 10 oscillators; muscleCount 200 gives 128.
            MuscleCount = Math.Min(muscleCount > 0 ? muscleCount : genome.MuscleCount, MaxOscillators);

            _phases = new double[MuscleCount];
            _outputs = new double[MuscleCount];

            // Initialize phases from genome
            for (int i = 0; i < MuscleCount && i < genome.Genes.Length; i++)
            {
                // Oscillators beyond the genome's gene count keep phase 0 because the loop also
                // stops at Genes.Length.
                _phases[i] = genome.Genes[i].PhaseOffset;
            }

            // Pre-compute and cache topological neighbor indices to avoid List<T> allocations in StepKuramoto
            _neighborIndices = new int[MuscleCount][];
            _neighborCouplings = new double[MuscleCount][];
            _neighborPhaseLags = new double[MuscleCount][];
            for (int i = 0; i < MuscleCount; i++)
            {
                // Topology is a chain: each oscillator couples only to its immediate predecessor
                // and successor. The ends have one neighbor, and a single oscillator has none.
                var indices = new List<int>();
                if (i > 0)
                    indices.Add(i - 1);
                if (i < MuscleCount - 1)
                    indices.Add(i + 1);

                int c = indices.Count;
                _neighborIndices[i] = indices.ToArray();
                _neighborCouplings[i] = new double[c];
                _neighborPhaseLags[i] = new double[c];

                for (int k = 0; k < c; k++)
                {
                    // Both links of oscillator i use gene i's weight and lag, so coupling is not
                    // symmetric: i pulls toward i+1 with its own lag while i+1 pulls back with
                    // gene i+1's. Oscillators without a gene fall back to weight 1.0 and lag 0.5.
                    _neighborCouplings[i][k] = i < genome.Genes.Length ? genome.Genes[i].CouplingWeight : 1.0;
                    _neighborPhaseLags[i][k] = i < genome.Genes.Length ? genome.Genes[i].CouplingPhaseLag : 0.5;
                }
            }
        }

        /// <summary>
        /// Advance the Kuramoto CPG by one timestep dt.
        /// Computes all phases, then updates outputs (Euler integration).
        /// </summary>
        /// <param name="gates">Optional proprioceptive contact state from previous frame.</param>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public void StepKuramoto(
            ReadOnlySpan<double> deltaFreq,
            ReadOnlySpan<double> deltaPhase,
            ReadOnlySpan<double> deltaAmp,
            ReadOnlySpan<double> gates,
            double dt)
        {
            // An empty generator does nothing; the later stackalloc would otherwise be sized zero.
            if (MuscleCount == 0) return;

            // Bounds-safe iteration
            int count = Math.Min(MuscleCount, Genome.Genes.Length);

            // Warn when the oscillator count exceeds the genome's gene count;
            // only the oscillators backed by a gene are stepped.
            if (count < MuscleCount)
            {
                // Printed on every step while the mismatch lasts, not once.
                Console.Error.WriteLine($"[CPG WARN] Genome/body size mismatch: MuscleCount={MuscleCount} " +
                    $"Genome.Genes.Length={Genome.Genes.Length}. Clamping to {count}.");
            }

            // 1. Compute phase velocities using Kuramoto coupling
            Span<double> phaseVelocities = stackalloc double[MuscleCount];
            // Oscillators from count to MuscleCount keep a zero velocity and are never advanced,
            // so their phase and output stay as they were.
            phaseVelocities.Clear();

            const double TwoPi = Math.PI * 2;

            for (int i = 0; i < count; i++)
            {
                ref CPGMuscleGene gene = ref Genome.Genes[i];
                
                double dF = i < deltaFreq.Length ? deltaFreq[i] : 0.0;
                double dP = i < deltaPhase.Length ? deltaPhase[i] : 0.0;
                
                // Intrinsic phase velocity with perceptual tonic modifications
                double intrinsicVelocity = TwoPi * Math.Clamp(gene.Frequency + dF, 0.2, 5.0);
                
                // Compute coupling from cached neighbor indices (eliminates List<T> allocations)
                double couplingVelocity = 0.0;
                int[] neighbors = _neighborIndices[i];
                double[] neighborCouplings = _neighborCouplings[i];
                double[] neighborPhaseLags = _neighborPhaseLags[i];
                for (int k = 0; k < neighbors.Length; k++)
                {
                    int neighborIdx = neighbors[k];
                    // All velocities are computed from the old phases before any phase is written,
                    // so the update is a synchronous Euler step and does not depend on iteration
                    // order.
                    double phaseDiff = _phases[neighborIdx] - _phases[i] - neighborPhaseLags[k];
                    couplingVelocity += neighborCouplings[k] * Math.Sin(phaseDiff);
                }
                
                // The frequency term is clamped to [0.2, 5.0] Hz after adding the neural delta, so
                // dF can push below the gene's own 0.5 Hz floor. The phase delta is scaled by 3
                // and added as extra angular velocity. Example: 1.5 Hz, no coupling, dt 0.01 gives
                // about 0.094 rad per step.
                phaseVelocities[i] = (intrinsicVelocity + couplingVelocity + dP * 3.0) * dt;
            }

            // 2. Apply phase update and compute outputs
            for (int i = 0; i < count; i++)
            {
                ref CPGMuscleGene gene = ref Genome.Genes[i];
                
                // A missing amplitude delta defaults to 1.0, a multiplier, unlike the frequency
                // and phase deltas, which default to 0.0 as additive terms.
                double dA = i < deltaAmp.Length ? deltaAmp[i] : 1.0;
                // A missing gate means fully open.
                double gate = i < gates.Length ? gates[i] : 1.0;
                
                // Advance phase and wrap
                _phases[i] = Math.IEEERemainder(_phases[i] + phaseVelocities[i], TwoPi);
                
                // Normalize to [0, 2π)
                if (_phases[i] < 0) _phases[i] += TwoPi;
                
                // Output is sine of phase with amplitude and contact gate modulation
                double sinePhase = Math.Sin(_phases[i]);
                double effectiveAmplitude = Math.Clamp(gene.Amplitude * dA, 0.0, 1.0);
                
                // Compute final output, gated by foot pressure target contact
                double rawOutput = sinePhase * effectiveAmplitude * Math.Clamp(gate, 0.0, 1.0);
                
                // sin times two factors clamped to [0,1] already lies in [-1,1]; this clamp only
                // guards against rounding.
                _outputs[i] = Math.Clamp(rawOutput, -1.0, 1.0);
            }
        }

        /// <summary>
        /// Inject CPG signals into muscle activations.
        /// The CPG is a HINT — sensory feedback can override it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ApplyToMuscles(List<ContractileMuscle> muscles)
        {
            // Muscles beyond the oscillator count, and inactive muscles, keep their neural signal
            // untouched.
            int count = Math.Min(muscles.Count, MuscleCount);
            for (int i = 0; i < count; i++)
            {
                var muscle = muscles[i];
                // The new signal is 40% existing neural signal and 60% CPG output. Example: a
                // signal of 1.0 and an output of -1.0 give -0.2.
                if (!muscle.IsActive) continue;
                
                // Blend: CPG provides base, but brain can override
                muscle.NeuralSignal = Math.Clamp(
                    muscle.NeuralSignal * 0.4 + _outputs[i] * 0.6,
                    -1.0, 1.0);
            }
        }

        /// <summary>
        /// Write proprioceptive state as [sin(θ), cos(θ)] for each oscillator.
        /// This gives the LNN continuous phase awareness of the gait cycle.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WritePhaseProprioception(Span<double> targetBuffer, int startOffset)
        {
            int count = MuscleCount;
            int writeIdx = startOffset;
            // Each oscillator writes two slots. Writing stops silently once a full pair no longer
            // fits, so a short buffer truncates the tail oscillators and leaves no partial pair.
            for (int i = 0; i < count && writeIdx + 1 < targetBuffer.Length; i++)
            {
                targetBuffer[writeIdx++] = Math.Sin(_phases[i]);
                targetBuffer[writeIdx++] = Math.Cos(_phases[i]);
            }
        }

        /// <summary>
        /// Get phase of oscillator i (0 to 2π).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetPhase(int muscleIndex)
        {
            // Out-of-range indices return 0 instead of throwing.
            if (muscleIndex < 0 || muscleIndex >= MuscleCount) return 0;
            return _phases[muscleIndex];
        }

        /// <summary>
        /// Get output of oscillator i (-1 to 1).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetOutput(int muscleIndex)
        {
            if (muscleIndex < 0 || muscleIndex >= MuscleCount) return 0;
            return _outputs[muscleIndex];
        }

        /// <summary>
        /// Compute Kuramoto order parameter r ∈ [0,1] measuring phase synchronization.
        /// r=1 means all oscillators are perfectly synchronized.
        /// r=0 means they're completely desynchronized.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double ComputeKuramotoOrderParameter()
        {
            // Zero or one oscillator counts as fully synchronized.
            if (MuscleCount <= 1) return 1.0;
            
            double sumCos = 0, sumSin = 0;
            for (int i = 0; i < MuscleCount; i++)
            {
                sumCos += Math.Cos(_phases[i]);
                sumSin += Math.Sin(_phases[i]);
            }
            
            double meanCos = sumCos / MuscleCount;
            double meanSin = sumSin / MuscleCount;
            // Length of the mean unit phasor. Two oscillators π apart give 0, and identical phases
            // give 1.
            return Math.Sqrt(meanCos * meanCos + meanSin * meanSin);
        }

        /// <summary>
        /// Reset CPG to initial phases (used when agent respawns).
        /// </summary>
        public void Reset()
        {
            // Only gene-backed oscillators are reset; any extra oscillators keep their current
            // phase and output.
            for (int i = 0; i < MuscleCount && i < Genome.Genes.Length; i++)
            {
                _phases[i] = Genome.Genes[i].PhaseOffset;
                _outputs[i] = 0.0;
            }
        }
    }
}

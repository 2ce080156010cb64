using System;
using System.Runtime.CompilerServices;
using Evolution.Config;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Genetic parameters for a single muscle's Kuramoto coupled-oscillator state.
    /// These are the "gait genes" that define rhythmic locomotor patterns.
    /// </summary>
    public struct CPGMuscleGene
    {
        /// <summary>
        /// Intrinsic oscillation frequency (Hz).
        /// Higher values = faster oscillation = more rapid muscle twitches.
        /// Range: [0.5, 4.0] Hz.
        /// </summary>
        public double Frequency;

        /// <summary>
        /// Initial phase offset (radians).
        /// Controls the starting point in the oscillation cycle.
        /// Range: [0, 2π).
        /// </summary>
        public double PhaseOffset;

        /// <summary>
        /// Output amplitude gain.
        /// How strongly this oscillator drives its muscle.
        /// Range: [0.1, 1.0].
        /// </summary>
        public double Amplitude;

        /// <summary>
        /// Coupling weight to neighboring oscillators.
        /// Strength of phase synchronization between adjacent muscles.
        /// Higher weight = tighter phase locking (more coordinated gait).
        /// Lower weight = muscles operate independently.
        /// Range: [0, 3.0].
        /// </summary>
        public double CouplingWeight;

        /// <summary>
        /// Evolvable intrinsic phase lag toward neighboring oscillators (radians).
        /// Defines the equilibrium traveling wave delay required to coordinate axial
        /// spine propagation (e.g., head-to-tail delay) independently of input sensory delays.
        /// Range: [-π, π].
        /// </summary>
        public double CouplingPhaseLag;

        /// <summary>
        /// Stiffness multiplier for this muscle's joint contribution.
        /// Higher = more rigid bending.
        /// Range: [0.5, 2.0].
        /// </summary>
        public double StiffnessMultiplier;

        /// <summary>
        /// Damping multiplier for this muscle's velocity damping.
        /// Higher = more friction = faster convergence.
        /// Range: [0.5, 2.0].
        /// </summary>
        public double DampingMultiplier;

        /// <summary>
        /// Create a CPG gene with explicit parameters.
        /// </summary>
        public CPGMuscleGene(double frequency, double phaseOffset,
                             double amplitude = 0.8, double couplingWeight = 1.2,
                             double couplingPhaseLag = 0.5,
                             double stiffnessMultiplier = 1.0, double dampingMultiplier = 1.0)
        {
            // The constructor clamps every field into its documented range. Fields assigned
            // directly, as in Mutate, must enforce the same ranges themselves.
            Frequency = Math.Clamp(frequency, 0.5, 4.0);
            // IEEERemainder returns a value in [-π, π], so negatives are shifted up to give [0,
            // 2π).
            PhaseOffset = Math.IEEERemainder(phaseOffset, 2.0 * Math.PI);
            if (PhaseOffset < 0) PhaseOffset += 2.0 * Math.PI;
            
            Amplitude = Math.Clamp(amplitude, 0.1, 1.0);
            CouplingWeight = Math.Clamp(couplingWeight, 0.0, 3.0);
            CouplingPhaseLag = Math.Clamp(couplingPhaseLag, -Math.PI, Math.PI);
            
            StiffnessMultiplier = Math.Clamp(stiffnessMultiplier, 0.5, 2.0);
            DampingMultiplier = Math.Clamp(dampingMultiplier, 0.5, 2.0);
        }

        /// <summary>
        /// Deep copy this gene.
        /// </summary>
        public CPGMuscleGene Clone() => new(
            Frequency, PhaseOffset, Amplitude, CouplingWeight,
            CouplingPhaseLag, StiffnessMultiplier, DampingMultiplier);
    }

    /// <summary>
    /// Full genome for a Kuramoto-coupled CPG – one entry per muscle.
    /// </summary>
    public sealed class CPGGenome
    {
        /// <summary>
        /// One gene per muscle in the creature.
        /// </summary>
        public readonly CPGMuscleGene[] Genes;

        /// <summary>
        /// Number of muscles this genome was created for.
        /// </summary>
        public int MuscleCount => Genes.Length;

        /// <summary>
        /// Evolvable scalar displayIntensity [0.0, 1.0] that dictates the visual brightness of phosphorescent cells.
        /// </summary>
        public double DisplayIntensity = 0.5;

        /// <summary>
        /// Evolvable scalar gain for coupling between modules [0.0, 1.5].
        /// </summary>
        public double InterModuleCouplingGain = 0.35;

        /// <summary>
        /// Create a genome for the given number of muscles with default gene values.
        /// </summary>
        public CPGGenome(int muscleCount)
        {
            // Genes are default-initialized here, so every field is 0, which sits below the
            // documented minimums for frequency, amplitude and the multipliers. Only the step-time
            // clamps keep such genes usable.
            Genes = new CPGMuscleGene[muscleCount];
            DisplayIntensity = 0.5;
        }

        /// <summary>
        /// Create a genome from an existing gene array.
        /// </summary>
        public CPGGenome(CPGMuscleGene[] genes)
        {
            Genes = genes;
            DisplayIntensity = 0.5;
        }

        /// <summary>
        /// Create a default genome with a traveling-wave pattern.
        /// Each muscle's phase is offset from the previous one by phaseGradient radians,
        /// producing a traveling wave pattern (like swimming snakes).
        /// </summary>
        public static CPGGenome CreateDefault(int muscleCount,
                                                double baseFrequency = 1.5,
                                                double phaseGradient = 0.6)
        {
            var genes = new CPGMuscleGene[muscleCount];
            for (int i = 0; i < muscleCount; i++)
            {
                // Create traveling wave: each oscillator is phase-lagged from the previous
                double phaseOffset = i * phaseGradient % (Math.PI * 2);
                genes[i] = new CPGMuscleGene(
                    frequency: baseFrequency,
                    phaseOffset: phaseOffset,
                    amplitude: 0.85,
                    couplingWeight: 1.2,
                    couplingPhaseLag: phaseGradient,
                    stiffnessMultiplier: 1.0,
                    dampingMultiplier: 1.0);
            }
            return new CPGGenome(genes);
        }

        /// <summary>
        /// Mutate the genome using uniform random perturbation.
        /// </summary>
        public void Mutate(Random rng, SimulationConfig config)
        {
            double rate = config.CPG_MutationRate;
            double freqPower = config.CPG_FreqPerturbPower;
            double phasePower = config.CPG_PhasePerturbPower;
            double ampPower = config.CPG_AmpPerturbPower;
            double couplingPower = config.CPG_CouplingPerturbPower;

            for (int i = 0; i < Genes.Length; i++)
            {
                // Each gene mutates with probability rate. Within a mutating gene, each field
                // group then has its own independent chance.
                if (rng.NextDouble() < rate)
                {
                    ref CPGMuscleGene gene = ref Genes[i];
                    
                    // Perturb frequency (wider range: can let muscles break symmetry)
                    if (rng.NextDouble() < 0.6)
                    {
                        gene.Frequency = Math.Clamp(gene.Frequency + (rng.NextDouble() * 2 - 1) * freqPower, 0.5, 4.0);
                    }
                    
                    // Perturb phase offset (wider allowed: kraken tentacles can be independent)
                    if (rng.NextDouble() < 0.6)
                    {
                        // Perturbation is uniform in [-phasePower, +phasePower], then wrapped back
                        // into [0, 2π).
                        double p = gene.PhaseOffset + (rng.NextDouble() * 2 - 1) * phasePower;
                        p = Math.IEEERemainder(p, 2.0 * Math.PI);
                        if (p < 0) p += 2.0 * Math.PI;
                        gene.PhaseOffset = p;
                    }
                    
                    // Perturb amplitude
                    if (rng.NextDouble() < 0.5)
                    {
                        gene.Amplitude = Math.Clamp(gene.Amplitude + (rng.NextDouble() * 2 - 1) * ampPower, 0.1, 1.0);
                    }
                    
                    // Perturb coupling weight (looser: lets oscillators become semi-independent)
                    if (rng.NextDouble() < 0.5)
                    {
                        gene.CouplingWeight = Math.Clamp(gene.CouplingWeight + (rng.NextDouble() * 2 - 1) * couplingPower, 0.0, 3.0);
                        // Phase lag reuses the phase perturbation power and only changes together
                        // with the coupling weight.
                        gene.CouplingPhaseLag = Math.Clamp(gene.CouplingPhaseLag + (rng.NextDouble() * 2 - 1) * phasePower, -Math.PI, Math.PI);
                    }
                    
                    // Perturb stiffness and damping
                    if (rng.NextDouble() < 0.2)
                    {
                        gene.StiffnessMultiplier = Math.Clamp(gene.StiffnessMultiplier + (rng.NextDouble() * 2 - 1) * 0.15, 0.5, 2.0);
                    }
                    if (rng.NextDouble() < 0.2)
                    {
                        gene.DampingMultiplier = Math.Clamp(gene.DampingMultiplier + (rng.NextDouble() * 2 - 1) * 0.15, 0.5, 2.0);
                    }
                }
            }
            
            // Perturb scalars
            if (rng.NextDouble() < rate)
            {
                DisplayIntensity = Math.Clamp(DisplayIntensity + (rng.NextDouble() * 2 - 1) * 0.15, 0.0, 1.0);
            }
            if (rng.NextDouble() < rate)
            {
                InterModuleCouplingGain = Math.Clamp(InterModuleCouplingGain + (rng.NextDouble() * 2 - 1) * 0.1, 0.0, 1.5);
            }
        }

        /// <summary>
        /// Cross two CPG genomes with stochastic intermediate introgression.
        /// </summary>
        public static CPGGenome Crossover(CPGGenome parentA, CPGGenome parentB, Random rng)
        {
            int max = Math.Max(parentA.MuscleCount, parentB.MuscleCount);
            var childGenes = new CPGMuscleGene[max];
            
            // One global mix weight in [0.3, 0.7] favors the same parent across all genes, and
            // each gene adds jitter of ±0.05, clamped to [0.15, 0.85].
            double globalMixWeight = 0.3 + rng.NextDouble() * 0.4;
            
            for (int i = 0; i < max; i++)
            {
                bool aExists = i < parentA.MuscleCount;
                bool bExists = i < parentB.MuscleCount;
                
                if (aExists && bExists)
                {
                    ref CPGMuscleGene ga = ref parentA.Genes[i];
                    ref CPGMuscleGene gb = ref parentB.Genes[i];
                    
                    double localJitter = (rng.NextDouble() * 2 - 1) * 0.05;
                    double geneMixWeight = Math.Clamp(globalMixWeight + localJitter, 0.15, 0.85);
                    
                    childGenes[i] = new CPGMuscleGene(
                        frequency: ga.Frequency * geneMixWeight + gb.Frequency * (1.0 - geneMixWeight),
                        phaseOffset: gb.PhaseOffset + Math.IEEERemainder(ga.PhaseOffset - gb.PhaseOffset, 2.0 * Math.PI) * geneMixWeight,
                        amplitude: ga.Amplitude * geneMixWeight + gb.Amplitude * (1.0 - geneMixWeight),
                        couplingWeight: ga.CouplingWeight * geneMixWeight + gb.CouplingWeight * (1.0 - geneMixWeight),
                        couplingPhaseLag: ga.CouplingPhaseLag * geneMixWeight + gb.CouplingPhaseLag * (1.0 - geneMixWeight),
                        stiffnessMultiplier: ga.StiffnessMultiplier * geneMixWeight + gb.StiffnessMultiplier * (1.0 - geneMixWeight),
                        dampingMultiplier: ga.DampingMultiplier * geneMixWeight + gb.DampingMultiplier * (1.0 - geneMixWeight)
                    );
                }
                else if (aExists)
                {
                    // Muscles present in only one parent are copied unchanged from it.
                    childGenes[i] = parentA.Genes[i].Clone();
                }
                else if (bExists)
                {
                    childGenes[i] = parentB.Genes[i].Clone();
                }
                else
                {
                    // Procedural extrapolation of new oscillator gene for expanded morphology
                    double phaseOffset = (i * 0.6) % (Math.PI * 2);
                    childGenes[i] = new CPGMuscleGene(1.5, phaseOffset, 0.8, 1.2, 0.5, 1.0, 1.0);
                }
            }
            
            var child = new CPGGenome(childGenes)
            {
                DisplayIntensity = rng.NextDouble() < 0.5 ? parentA.DisplayIntensity : parentB.DisplayIntensity,
                InterModuleCouplingGain = rng.NextDouble() < 0.5 ? parentA.InterModuleCouplingGain : parentB.InterModuleCouplingGain
            };
            
            // A 25% chance overwrites the parent pick with the parents' mean.
            if (rng.NextDouble() < 0.25) child.DisplayIntensity = (parentA.DisplayIntensity + parentB.DisplayIntensity) * 0.5;
            if (rng.NextDouble() < 0.25) child.InterModuleCouplingGain = (parentA.InterModuleCouplingGain + parentB.InterModuleCouplingGain) * 0.5;
            
            return child;
        }

        /// <summary>
        /// Resize a genome to fit a different number of muscles.
        /// Missing oscillators receive default parameters.
        /// Excess oscillators are dropped.
        /// </summary>
        public static CPGGenome ResizeToMatch(CPGGenome source, int targetMuscleCount,
                                                double phaseGradient = 0.6)
        {
            // A matching count returns the same instance, not a copy, so callers that mutate the
            // result also mutate the source.
            if (source.MuscleCount == targetMuscleCount) return source;
            
            var genes = new CPGMuscleGene[targetMuscleCount];
            int copyCount = Math.Min(source.MuscleCount, targetMuscleCount);
            
            for (int i = 0; i < copyCount; i++)
            {
                genes[i] = source.Genes[i].Clone();
            }
            
            for (int i = copyCount; i < targetMuscleCount; i++)
            {
                double phaseOffset = i * phaseGradient % (Math.PI * 2);
                // Added oscillators take the last copied gene's frequency, but their phase offset
                // still comes from the gradient on the absolute index, so the wave continues from
                // the original positions.
                double freq = copyCount > 0 ? source.Genes[copyCount - 1].Frequency : 1.5;
                genes[i] = new CPGMuscleGene(freq, phaseOffset, 0.85, 1.2, phaseGradient, 1.0, 1.0);
            }
            
            return new CPGGenome(genes)
            {
                DisplayIntensity = source.DisplayIntensity,
                InterModuleCouplingGain = source.InterModuleCouplingGain
            };
        }

        /// <summary>
        /// Compute normalized Euclidean distance between two CPG genomes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Distance(CPGGenome a, CPGGenome b)
        {
            // A null genome reports zero distance, the same as identical genomes.
            if (a == null || b == null) return 0.0;
            int count = Math.Min(a.MuscleCount, b.MuscleCount);
            // With no shared genes the scalar terms and count penalty are skipped as well, so an
            // empty genome is distance 0 from any genome.
            if (count == 0) return 0.0;
            
            double sum = 0.0;
            for (int i = 0; i < count; i++)
            {
                ref CPGMuscleGene ga = ref a.Genes[i];
                ref CPGMuscleGene gb = ref b.Genes[i];
                
                // Each term is divided by roughly its field's range, so every field contributes
                // about [0, 1]. Phase uses sine, so offsets π apart count as distance 0.
                double dF = (ga.Frequency - gb.Frequency) / 3.5;
                double dP = Math.Sin(ga.PhaseOffset - gb.PhaseOffset);
                double dA = ga.Amplitude - gb.Amplitude;
                double dCW = (ga.CouplingWeight - gb.CouplingWeight) / 3.0;
                double dS = (ga.StiffnessMultiplier - gb.StiffnessMultiplier) / 1.5;
                double dD = (ga.DampingMultiplier - gb.DampingMultiplier) / 1.5;
                
                sum += dF * dF + dP * dP + dA * dA + dCW * dCW + dS * dS + dD * dD;
            }
            
            // Add parameters distance
            double dDisp = a.DisplayIntensity - b.DisplayIntensity;
            sum += dDisp * dDisp;
            
            double dInter = a.InterModuleCouplingGain - b.InterModuleCouplingGain;
            sum += dInter * dInter;
            
            // Normalize
            double normalized = Math.Sqrt(sum / (count + 1));
            
            // Penalty for differing muscle count
            int countDiff = Math.Abs(a.MuscleCount - b.MuscleCount);
            // Each differing muscle adds 0.5. Example: 8 vs 10 muscles adds 1.0 on top of the
            // normalized value.
            return normalized + countDiff * 0.5;
        }

        /// <summary>
        /// Deep copy this genome.
        /// </summary>
        public CPGGenome Clone()
        {
            var copy = new CPGMuscleGene[Genes.Length];
            for (int i = 0; i < Genes.Length; i++)
            {
                copy[i] = Genes[i].Clone();
            }
            return new CPGGenome(copy)
            {
                DisplayIntensity = DisplayIntensity,
                InterModuleCouplingGain = InterModuleCouplingGain
            };
        }
    }
}

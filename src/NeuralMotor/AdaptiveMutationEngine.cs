using System;
using System.Runtime.CompilerServices;
using Evolution.Config;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Motor de mutação adaptativa.
    /// Oferece perturbação pesada ou fina conforme a fitness relativa da população no frame atual.
    /// </summary>
    public static class AdaptiveMutationEngine
    {
        public const double DefaultGamma = 1.85;
        public const double Epsilon = 0.0001;
        public const double MinAnnealingFactor = 0.08;

        /// <summary>
        /// Clamp máximo do desfasamento em fase em radianos.
        /// Wrap-around por módulo 2π sem clamp causa colapso de fase quando a fase cai em zero de repente.
        /// </summary>
        public const double MaxPhaseClamp = 0.35;

        /// <summary>Computes annealing factor α = clamp(1 / (1 + gamma * a_i), 0.08, 1.0)</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ComputeAnnealingFactor(double individualFitness, double meanFitness, double gamma = DefaultGamma)
        {
            // A NaN or infinite fitness is treated as zero, so it produces no advantage and alpha
            // stays at 1.
            if (double.IsNaN(individualFitness) || double.IsInfinity(individualFitness)) individualFitness = 0d;
            // A non-positive or non-finite mean is replaced by 1 so the division below can neither
            // flip sign nor blow up.
            if (double.IsNaN(meanFitness) || double.IsInfinity(meanFitness) || meanFitness <= 0d) meanFitness = 1d;

            // Only above-mean fitness counts; anything at or below the mean gives a = 0 and
            // therefore alpha = 1. Example: fitness 30, mean 10 gives a ≈ 2.0.
            double a = Math.Max(0d, (individualFitness - meanFitness) / (meanFitness + Epsilon));
            // Continuing the example, alpha = 1 / (1 + 1.85 * 2.0) ≈ 0.213. Fitter individuals get
            // smaller, finer mutations.
            double alpha = 1.0 / (1.0 + gamma * a);
            // The 0.08 floor keeps even the best individuals mutating a little.
            return Math.Clamp(alpha, MinAnnealingFactor, 1.0);
        }

        /// <summary>Applies adaptive mutation configured by relative fitness and recent stagnation ratio.</summary>
        public static void MutateAdaptive(
            NeatGenome genome,
            double individualFitness,
            double meanFitness,
            Random rng,
            SimulationConfig config,
            InnovationTracker tracker,
            double stagnationRatio = 0d,
            double lineageScale   = 1.0)
        {
            if (genome == null) return;

            // The lineage scale is bounded to [0.15, 1.5] before it multiplies alpha, and the
            // product is clamped again so alpha stays in [0.08, 1.0].
            double alpha = Math.Clamp(ComputeAnnealingFactor(individualFitness, meanFitness, DefaultGamma) * Math.Clamp(lineageScale, 0.15, 1.5), MinAnnealingFactor, 1.0);

            // 1. Mutação adaptiva multinível das sinapses
            MutateWeightsAdaptive(genome, alpha, rng, config);

            // 2. Mutação adaptiva multinível da rede rítmica CPG
            if (genome.CPG != null)
            {
                MutateCPGAdaptive(genome.CPG, alpha, rng, config);
            }

            // 3. Mutação estrutural (Adição nós/conexões) com tolerância amplificada em estagnação
            double structuralBoost = Math.Clamp(alpha + (stagnationRatio * 0.75), 0.05, 1.5);
            
            // The structural boost can push the effective rate above the configured one, by up to
            // 1.5 times, when the population is stagnating.
            if (rng.NextDouble() < config.AddNodeRate * structuralBoost)
            {
                genome.MutateAddNode(rng, tracker, config);
            }
            if (rng.NextDouble() < config.AddConnectionRate * structuralBoost)
            {
                genome.MutateAddConnection(rng, tracker, config);
            }

            // 4. Mutação de funções de ativação
            if (rng.NextDouble() < config.ActivationMutationChance * structuralBoost)
            {
                genome.MutateActivationFunction(rng);
            }

            // 5. Mutação de ganhos de atenção ISDR-Net
            if (genome.SensorAttentionGains != null)
            {
                // Both the chance of touching a gain and the size of the nudge shrink with alpha,
                // so fit genomes keep their attention gains almost fixed.
                double gainMutationChance = 0.15 * alpha;
                double gainStep = 0.15 * alpha;
                for (int i = 0; i < genome.SensorAttentionGains.Length; i++)
                {
                    if (rng.NextDouble() < gainMutationChance)
                    {
                        genome.SensorAttentionGains[i] = Math.Clamp(
                            genome.SensorAttentionGains[i] + ((rng.NextDouble() * 2.0 - 1.0) * gainStep),
                            0.1, 2.0);
                    }
                }
            }
        }

        /// <summary>Mutação dos pesos sinápticos dinâmica guiada por alpha (passo fino se alpha &lt; 0.4).</summary>
        public static void MutateWeightsAdaptive(NeatGenome genome, double alpha, Random rng, SimulationConfig config)
        {
            double mutationRate = config.WeightMutationRate;
            double power = config.WeightPerturbPower * alpha;
            // A lower alpha raises the share of small perturbations over full resets, and the
            // result is held within [0.5, 0.98].
            double perturbRate = Math.Clamp(config.WeightPerturbRate + (1.0 - alpha) * 0.2, 0.5, 0.98);

            // Below 0.4 the heavy-reset branch is never taken and the perturbation step is halved.
            bool isFine = alpha < 0.4;

            for (int i = 0; i < genome.Connections.Count; i++)
            {
                var link = genome.Connections[i];

                if (rng.NextDouble() < mutationRate)
                {
                    if (isFine || rng.NextDouble() < perturbRate)
                    {
                        // Perturbação local fina
                        double localPower = isFine ? power * 0.5 : power;
                        link.Weight += (rng.NextDouble() * 2.0 - 1.0) * localPower;
                    }
                    else
                    {
                        // Mutação pesada (reset do peso em distribuição ampla)
                        double range = config.WeightRange * Math.Clamp(alpha * 1.5, 0.2, 1.0);
                        // The reset range shrinks with alpha but never below 20% of WeightRange.
                        // Example: alpha 0.3 gives 0.45 times WeightRange.
                        link.Weight = (rng.NextDouble() * 2.0 - 1.0) * range;
                    }
                }

                // Mutating plasticity coefficients properties (Oja learning coefficient eta/plasticity)
                if (rng.NextDouble() < 0.12 * alpha)
                {
                    // The plasticity coefficient is kept within [0, 2], and both its mutation
                    // chance and step scale with alpha.
                    link.PlasticityCoefficient = Math.Clamp(link.PlasticityCoefficient + (rng.NextDouble() * 2.0 - 1.0) * (0.15 * alpha), 0.0, 2.0);
                }
            }
        }

        /// <summary>Mutação dos parâmetros do oscilador central multinível adaptada dinamicamente.</summary>
        public static void MutateCPGAdaptive(CPGGenome cpg, double alpha, Random rng, SimulationConfig config)
        {
            // The per-gene mutation chance is scaled between 20% and 100% of the configured CPG
            // rate.
            double mutationRate = config.CPG_MutationRate * Math.Clamp(alpha * 1.2, 0.2, 1.0);

            // Valores de Perturbação dinamicamente escalonados por Alpha:
            // Quanto menos apto (Alpha alto), mais agressiva é a mutação rítmica.
            // Fase/Frequência das articulações
            double freqPower = config.CPG_FreqPerturbPower * alpha;
            // Em organismos maduros (alpha baixo) a perturbação de fase usa 40% da amplitude
            // bruta para evitar colapso por wrap-around instantâneo em zero.
            double phaseScale = alpha < 0.4 ? (alpha * 0.4) : alpha;
            // For alpha below 0.4 the phase step is scaled by alpha * 0.4 rather than alpha, and
            // it is always capped at MaxPhaseClamp. Example: alpha 0.3 gives a scale of 0.12.
            double phasePower = Math.Min(MaxPhaseClamp, config.CPG_PhasePerturbPower * phaseScale);
            double ampPower  = config.CPG_AmpPerturbPower * alpha;
            double couplingPower = config.CPG_CouplingPerturbPower * alpha;

            for (int i = 0; i < cpg.Genes.Length; i++)
            {
                if (rng.NextDouble() < mutationRate)
                {
                    // Because of the ref, the edits below write straight into the array element
                    // rather than into a copy.
                    ref var gene = ref cpg.Genes[i];

                    // Perturbação de frequência angular
                    if (rng.NextDouble() < 0.6)
                    {
                        gene.Frequency = Math.Clamp(
                            gene.Frequency + (rng.NextDouble() * 2.0 - 1.0) * freqPower,
                            0.5, 4.0);
                    }

                    // Perturbação de fase efetiva com wrap-around angular
                    if (rng.NextDouble() < 0.6)
                    {
                        double pDelta = (rng.NextDouble() * 2.0 - 1.0) * phasePower;
                        double newPhase = gene.PhaseOffset + pDelta;
                        // Wrap-around suave em 2π
                        newPhase = Math.IEEERemainder(newPhase, 2.0 * Math.PI);
                        // IEEERemainder returns values in [-π, π], so negative results are shifted
                        // to keep the phase in [0, 2π).
                        if (newPhase < 0.0) newPhase += 2.0 * Math.PI;
                        gene.PhaseOffset = newPhase;
                    }

                    // Perturbação de amplitude multiplicativa normalizada
                    if (rng.NextDouble() < 0.5)
                    {
                        gene.Amplitude = Math.Clamp(gene.Amplitude + (rng.NextDouble() * 2.0 - 1.0) * ampPower, 0.1, 1.0);
                    }

                    // Acoplamento assimétrico excitatório/inibitório entre osciladores vizinhos
                    if (rng.NextDouble() < 0.5)
                    {
                        gene.CouplingWeight = Math.Clamp(gene.CouplingWeight + (rng.NextDouble() * 2.0 - 1.0) * couplingPower, 0.0, 3.0);
                    }
                }
            }

            // Mutar intensidade de exibição do CPG
            if (rng.NextDouble() < 0.15)
            {
                // Display intensity is held within [0, 1] and mutates independently of the
                // per-gene rate.
                cpg.DisplayIntensity = Math.Clamp(cpg.DisplayIntensity + ((rng.NextDouble() * 2.0 - 1.0) * (0.1 * alpha)), 0.0, 1.0);
            }
        }
    }
}

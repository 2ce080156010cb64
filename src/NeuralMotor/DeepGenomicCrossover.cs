using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Config;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Advanced deep neurogenetic recombination operators.
    /// Models functional connectome crossover by matching innovation numbers (gene homology)
    /// rather than relying on rigid index matching, allowing cross-topology recombination.
    /// </summary>
    public static class DeepGenomicCrossover
    {
        /// <summary>
        /// Recombine two connectomes: nodes are inherited from the fitter parent,
        /// and connections with matching innovation numbers are blended. Disjoint and excess genes
        /// are inherited from the fitter parent.
        /// </summary>
        public static NeatGenome RecombineConnectome(
            NeatGenome parent1,
            NeatGenome parent2,
            Random rng,
            SimulationConfig config)
        {
            var childGenome = new NeatGenome();
            // Ties go to parent1, which then supplies nodes, lineage and all non-matching genes.
            bool parent1Fitter = parent1.Fitness >= parent2.Fitness;
            var primaryParent = parent1Fitter ? parent1 : parent2;

            // 1. Crossover CPG parameters (intrinsic oscillator frequency and phases)
            if (parent1.CPG != null && parent2.CPG != null)
            {
                childGenome.CPG = CPGGenome.Crossover(parent1.CPG, parent2.CPG, rng);
            }
            else
            {
                // If either parent lacks a CPG genome, the child copies the fitter parent's, or
                // gets null.
                childGenome.CPG = primaryParent.CPG?.Clone();
            }

            // 2. Inherit all nodes from primary parent (to preserve functional structure)
            foreach (var node in primaryParent.Nodes)
            {
                // Nodes come only from the fitter parent, so matched connections must refer to
                // node ids that exist in it.
                childGenome.Nodes.Add(node.Clone());
            }

            // 3. Recombine connections using functional innovation number matching
            // Ensure connections are sorted by innovation number for homology alignment
            EnsureSorted(parent1.Connections);
            EnsureSorted(parent2.Connections);

            int i = 0, j = 0;
            int len1 = parent1.Connections.Count;
            int len2 = parent2.Connections.Count;

            while (i < len1 || j < len2)
            {
                if (i < len1 && j < len2)
                {
                    var c1 = parent1.Connections[i];
                    var c2 = parent2.Connections[j];

                    if (c1.InnovationNumber == c2.InnovationNumber)
                    {
                        // Matching innovation number: homologous blend
                        double alpha = (0.35 + rng.NextDouble() * 0.30); // Blend coefficient in [0.35, 0.65]
                        double mixedWeight = c1.Weight * alpha + c2.Weight * (1.0 - alpha);
                        
                        // Add uniform micro-perturbation to break weight parity
                        mixedWeight += (rng.NextDouble() * 2.0 - 1.0) * (config.WeightPerturbPower * 0.25);

                        bool enabled = c1.Enabled;
                        // Disabled gene inheritance probability
                        if (!c1.Enabled || !c2.Enabled)
                        {
                            // If either copy is disabled, the child is enabled with probability 1
                            // - DisabledGeneInheritRate, whichever parent was disabled.
                            enabled = rng.NextDouble() >= config.DisabledGeneInheritRate;
                        }

                        childGenome.Connections.Add(new NeatConnectionGene(
                            c1.InnovationNumber, c1.InNodeId, c1.OutNodeId, mixedWeight, enabled, 1.0
                        ));

                        i++;
                        j++;
                    }
                    else if (c1.InnovationNumber < c2.InnovationNumber)
                    {
                        // Disjoint gene in Parent 1: inherit if P1 is fitter
                        if (parent1Fitter)
                        {
                            childGenome.Connections.Add(c1.Clone());
                        }
                        i++;
                    }
                    else
                    {
                        // Disjoint gene in Parent 2: inherit if P2 is fitter
                        if (!parent1Fitter)
                        {
                            childGenome.Connections.Add(c2.Clone());
                        }
                        j++;
                    }
                }
                else if (i < len1)
                {
                    // Excess genes in Parent 1
                    if (parent1Fitter)
                    {
                        childGenome.Connections.Add(parent1.Connections[i].Clone());
                    }
                    i++;
                }
                else
                {
                    // Excess genes in Parent 2
                    if (!parent1Fitter)
                    {
                        childGenome.Connections.Add(parent2.Connections[j].Clone());
                    }
                    j++;
                }
            }

            // Copy lineage
            childGenome.LineageId = primaryParent.LineageId;
            return childGenome;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void EnsureSorted(List<NeatConnectionGene> conns)
        {
            for (int k = 1; k < conns.Count; k++)
            {
                // The list is sorted only when an out-of-order pair is found, so already sorted
                // lists cost one linear pass.
                if (conns[k].InnovationNumber < conns[k - 1].InnovationNumber)
                {
                    conns.Sort((a, b) => a.InnovationNumber.CompareTo(b.InnovationNumber));
                    break;
                }
            }
        }

        /// <summary>
        /// Intermediate blending of CPG parameters between muscle pairs of two parents.
        /// </summary>
        public static void InterpolateCPGParameters(
            CPGOscillator[] childCPGs,
            CPGOscillator[] parentA_CPGs,
            CPGOscillator[] parentB_CPGs,
            double blendRatio,
            Random rng)
        {
            if (childCPGs == null || parentA_CPGs == null || parentB_CPGs == null) return;

            // Only indices present in all three arrays are blended; extra child oscillators keep
            // their values.
            int count = Math.Min(childCPGs.Length, Math.Min(parentA_CPGs.Length, parentB_CPGs.Length));
            double r = Math.Clamp(blendRatio, 0.0, 1.0);

            for (int i = 0; i < count; i++)
            {
                var cChild = childCPGs[i];
                var cA = parentA_CPGs[i];
                var cB = parentB_CPGs[i];

                // Blend tonic drive and amplitude gain parameters
                double blendedTonic = cA.TonicDrive * r + cB.TonicDrive * (1.0 - r);
                double blendedAmp = cA.AmplitudeGain * r + cB.AmplitudeGain * (1.0 - r);

                // Add minor uniform mutation perturbation
                blendedTonic += (rng.NextDouble() * 2.0 - 1.0) * 0.05;
                blendedAmp += (rng.NextDouble() * 2.0 - 1.0) * 0.05;

                // These bounds differ from CPGOscillator's own step-time gain clamp of [0.1, 2.0],
                // so a stored gain up to 2.5 acts as 2.0.
                cChild.TonicDrive = Math.Clamp(blendedTonic, 0.2, 3.0);
                cChild.AmplitudeGain = Math.Clamp(blendedAmp, 0.2, 2.5);
                cChild.Asymmetry = 0.0; // Re-baselined per generation
            }
        }
    }
}

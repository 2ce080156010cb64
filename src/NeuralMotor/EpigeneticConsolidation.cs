/*
 * Shifts an offspring genome's connection weights by the parents' epigenetic deltas, matched by
 * innovation number. Where one or both parents hold a delta for a connection, their mean times the
 * inheritance rate is added to the weight. The result is clamped to ±weight range. Connections
 * with no matching delta keep their weight, and if neither parent has any deltas the genome is not
 * touched.
 */
using System;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.NeuralMotor;

/// <summary>
/// Consolidates epigenetic methylation deltas into inherited genome weights (Lamarckian soft-inheritance).
/// </summary>
public static class EpigeneticConsolidation
{
    public const double DefaultEpigeneticInheritanceRate = 0.6;

    /// <summary>
    /// Blends methylation deltas from reproduction parents into the offspring genome baseline.
    /// </summary>
    public static void Consolidate(
        NeatGenome offspringGenome,
        CreatureAgent parentA,
        CreatureAgent? parentB,
        SimulationConfig? config,
        double inheritanceRate = DefaultEpigeneticInheritanceRate)
    {
        // A missing offspring or first parent leaves everything unchanged; a null second parent
        // simply contributes no deltas.
        if (offspringGenome == null || parentA == null) return;

        var deltasA = parentA.GetEpigeneticDeltas();
        var deltasB = parentB?.GetEpigeneticDeltas();
        bool hasA = deltasA.Count > 0;
        bool hasB = deltasB != null && deltasB.Count > 0;
        if (!hasA && !hasB) return;

        // Config values take precedence over the parameters; without a config, the rate argument
        // and a range of 5.0 apply.
        double rate = config?.EpigeneticInheritanceRate ?? inheritanceRate;
        double range = config?.WeightRange ?? 5.0;

        for (int i = 0; i < offspringGenome.Connections.Count; i++)
        {
            var connection = offspringGenome.Connections[i];
            int innovation = connection.InnovationNumber;
            double deltaSum = 0.0;
            int count = 0;

            if (hasA && deltasA.TryGetValue(innovation, out var deltaA))
            {
                deltaSum += deltaA;
                count++;
            }

            if (hasB && deltasB!.TryGetValue(innovation, out var deltaB))
            {
                deltaSum += deltaB;
                count++;
            }

            if (count <= 0) continue;

            // Example: deltas 0.4 and -0.2 average to 0.1, so at rate 0.6 the weight rises by
            // 0.06. With only one parent holding a delta, that delta is used as is.
            double averagedDelta = deltaSum / count;
            double consolidatedWeight = connection.Weight + rate * averagedDelta;
            connection.Weight = Math.Clamp(consolidatedWeight, -range, range);
        }
    }

    /// <summary>
    /// Linear scan that returns the weight of the first connection with the given innovation
    /// number, or the fallback when none matches.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static double FindInitialWeight(NeatGenome genome, int innovationNumber, double fallback)
    {
        for (int i = 0; i < genome.Connections.Count; i++)
        {
            if (genome.Connections[i].InnovationNumber == innovationNumber)
                return genome.Connections[i].Weight;
        }

        return fallback;
    }
}

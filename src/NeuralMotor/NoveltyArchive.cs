using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;


/// <summary>
/// 3D behavior descriptor capturing net directed locomotion, thrust efficiency,
/// and resource-seeking intensity.
/// </summary>
public struct BehaviorDescriptor
{
    public double NetForwardVelocity;
    public double ThrustEfficiency;
    public double ResourceForagingRate;

    /// <summary>
    /// These alias the three fields under other names; they return the same values.
    /// </summary>
    public double AverageForwardSpeed => NetForwardVelocity;
    public double GaitFrequency => ThrustEfficiency;
    public double LimbUsageEntropy => ResourceForagingRate;

    public BehaviorDescriptor(double netForwardVel, double thrustEff, double foragingRate)
    {
        // Negative components are clamped to zero, so backward or negative measurements all map to
        // the same descriptor value.
        NetForwardVelocity = Math.Max(0.0, netForwardVel);
        ThrustEfficiency = Math.Max(0.0, thrustEff);
        ResourceForagingRate = Math.Max(0.0, foragingRate);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Distance(in BehaviorDescriptor a, in BehaviorDescriptor b)
    {
        // Scale factors: forward propulsion 0.08, thrust efficiency 2.5, foraging 1.8
        double dVel = (a.NetForwardVelocity - b.NetForwardVelocity) * 0.08;
        double dEff = (a.ThrustEfficiency - b.ThrustEfficiency) * 2.5;
        double dFor = (a.ResourceForagingRate - b.ResourceForagingRate) * 1.8;
        
        return Math.Sqrt(dVel * dVel + dEff * dEff + dFor * dFor);
    }
}

/// <summary>
/// Struct entry stored inside the behavioral archive containing behavioral descriptor location and quality.
/// </summary>
public readonly struct ArchiveEntry
{
    public readonly BehaviorDescriptor Descriptor;
    public readonly double Quality;

    public ArchiveEntry(in BehaviorDescriptor desc, double quality)
    {
        Descriptor = desc;
        Quality = quality;
    }
}

/// <summary>
/// Value-type sorting entry for kNN neighborhood selection.
/// Avoids reference comparer boxing and heap allocations.
/// </summary>
public struct NeighborRecord : IComparable<NeighborRecord>
{
    public double Distance;
    public double Quality;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int CompareTo(NeighborRecord other) => Distance.CompareTo(other.Distance);
}

/// <summary>
/// Behavioral archive evaluating novelty across directional locomotion,
/// thrust efficacy, and resource intensity.
/// </summary>
public sealed partial class NoveltyArchive
{
    private readonly Random _rng;
    /// <summary>
    /// Builds a new list on every access; cache the result when reading it in a loop.
    /// </summary>
    public IReadOnlyList<BehaviorDescriptor> Archive => _archive.ConvertAll(e => e.Descriptor);
    public IReadOnlyList<ArchiveEntry> DetailedArchive => _archive;
    private readonly List<ArchiveEntry> _archive = new();

    public NoveltyArchive(Random? rng = null)
    {
        // Fixed seed 42 keeps runs reproducible when no generator is given.
        _rng = rng ?? new Random(42);
    }

    /// <summary>
    /// Calculates a biased 2D Pareto selection score using both Behavioral Novelty and Local Competition metrics.
    /// For each individual A in population:
    /// ParetoRank(A) = number of individuals j that dominate A,
    /// where j dominates A in 2D objective space (maximize Novelty, maximize Competition) if and only if
    /// j is at least as good in both objectives and strictly better in one.
    /// finalSelectionScore = 1 / (1 + ParetoRank) + 0.5 * NormalizedNovelty + 0.5 * Competition
    /// </summary>
    public static void ComputeParetoSelectionScores(
        ReadOnlySpan<double> noveltyScores,
        ReadOnlySpan<double> localCompetitionScores,
        Span<double> outputSelectionScores)
    {
        // localCompetitionScores and outputSelectionScores must be at least as long as
        // noveltyScores.
        int n = noveltyScores.Length;
        if (n == 0) return;

        // Pareto ranks counter, stack-allocated up to 512 entries, heap-allocated beyond that
        Span<int> paretoRanks = n <= 512 ? stackalloc int[n] : new int[n];
        paretoRanks.Clear();

        // Starting at 1e-6 avoids dividing by zero when every novelty is zero or negative.
        double maxNovelty = 1e-6;
        for (int i = 0; i < n; i++)
        {
            if (noveltyScores[i] > maxNovelty) maxNovelty = noveltyScores[i];
        }

        // O(n^2) pairwise dominance check; identical pairs do not dominate each other.
        for (int i = 0; i < n; i++)
        {
            double novA = noveltyScores[i];
            double compA = localCompetitionScores[i];

            for (int j = 0; j < n; j++)
            {
                if (i == j) continue;

                double novJ = noveltyScores[j];
                double compJ = localCompetitionScores[j];

                // Does j dominate A in 2D Pareto space?
                bool jDominatesA = novJ >= novA && compJ >= compA && (novJ > novA || compJ > compA);
                if (jDominatesA)
                {
                    paretoRanks[i]++;
                }
            }
        }

        for (int i = 0; i < n; i++)
        {
            int rank = paretoRanks[i];
            // Undominated entries get 1.0, one dominator gives 0.5, three give 0.25.
            double paretoBase = 1.0 / (1.0 + rank);
            double normNov = noveltyScores[i] / maxNovelty;
            double cmp = localCompetitionScores[i];
            
            // Biased by combined weights: rank order + 0.5 * novelty + 0.5 * competition
            outputSelectionScores[i] = paretoBase + 0.5 * normNov + 0.5 * cmp;
        }
    }

    /// <summary>
    /// Updates the behavioral archive from the population without quality scores.
    /// </summary>
    public void UpdateArchive(
        ReadOnlySpan<BehaviorDescriptor> population, 
        ReadOnlySpan<double> noveltyScores, 
        double rewardThreshold, 
        int maxSize = 400)
    {
        // Forwards an empty quality span to the full overload.
        UpdateArchive(population, ReadOnlySpan<double>.Empty, noveltyScores, rewardThreshold, maxSize);
    }

    /// <summary>
    /// Calculates the current, annealed exploration-to-exploitation blending weight (Lambda) from the SimulationConfig.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double GetAnnealedLambda(int generation, SimulationConfig config)
    {
        // Generation is clamped to 0..1 of the annealing span, so lambda stays fixed after the
        // annealing period and a zero span gives the final value from generation 1.
        double t = Math.Clamp((double)generation / Math.Max(1, config.NoveltyAnnealingGenerations), 0.0, 1.0);
        return config.NoveltyInitialLambda + (config.NoveltyFinalLambda - config.NoveltyInitialLambda) * t;
    }


    public void Clear() => _archive.Clear();
}

using System;
using System.Runtime.CompilerServices;

namespace Evolution.NeuralMotor;

public sealed partial class NoveltyArchive
{
    /// <summary>
    /// Novelty = mean behavioural distance to the k nearest neighbours among the current
    /// population and the archive.
    /// </summary>
    public double EvaluateNovelty(in BehaviorDescriptor descriptor, ReadOnlySpan<BehaviorDescriptor> population, int k)
        => EvaluateNoveltyAndLocalCompetition(in descriptor, 0.0, population, ReadOnlySpan<double>.Empty, k).novelty;

    /// <summary>
    /// Novelty Search with Local Competition: the novelty as in <see cref="EvaluateNovelty"/> and the
    /// share of those k nearest neighbours whose quality the individual's fitness exceeds (0..1).
    /// Population members without a fitness entry count with quality 0.
    /// </summary>
    public (double novelty, double localCompetition) EvaluateNoveltyAndLocalCompetition(
        in BehaviorDescriptor descriptor,
        double fitness,
        ReadOnlySpan<BehaviorDescriptor> population,
        ReadOnlySpan<double> populationFitness,
        int k)
    {
        int total = population.Length + _archive.Count;
        // Same stack budget idea as the Pareto ranks: large neighbourhoods fall back to the heap.
        Span<NeighborRecord> neighbors = total <= 1024 ? stackalloc NeighborRecord[total] : new NeighborRecord[total];
        int count = 0;

        for (int i = 0; i < population.Length; i++)
        {
            // The individual itself is recognised by reference (callers pass `in population[i]`),
            // so other individuals with an identical behaviour still count as neighbours.
            if (Unsafe.AreSame(ref Unsafe.AsRef(in descriptor), ref Unsafe.AsRef(in population[i]))) continue;
            neighbors[count++] = new NeighborRecord
            {
                Distance = BehaviorDescriptor.Distance(in descriptor, in population[i]),
                Quality = i < populationFitness.Length ? populationFitness[i] : 0.0
            };
        }

        for (int i = 0; i < _archive.Count; i++)
        {
            var entry = _archive[i];
            neighbors[count++] = new NeighborRecord
            {
                Distance = BehaviorDescriptor.Distance(in descriptor, in entry.Descriptor),
                Quality = entry.Quality
            };
        }

        int nearest = Math.Min(k, count);
        if (nearest <= 0) return (0.0, 0.0);

        neighbors = neighbors.Slice(0, count);
        neighbors.Sort();

        double distanceSum = 0.0;
        int outscored = 0;
        for (int i = 0; i < nearest; i++)
        {
            distanceSum += neighbors[i].Distance;
            if (fitness > neighbors[i].Quality) outscored++;
        }

        return (distanceSum / nearest, (double)outscored / nearest);
    }

    /// <summary>
    /// Adds every individual whose novelty exceeds the threshold, storing its quality score (0 when
    /// no quality scores are given). Once the archive holds more than maxSize entries, randomly
    /// chosen entries are dropped until it fits again.
    /// </summary>
    public void UpdateArchive(
        ReadOnlySpan<BehaviorDescriptor> population,
        ReadOnlySpan<double> qualityScores,
        ReadOnlySpan<double> noveltyScores,
        double rewardThreshold,
        int maxSize = 400)
    {
        for (int i = 0; i < population.Length; i++)
        {
            if (noveltyScores[i] > rewardThreshold)
            {
                _archive.Add(new ArchiveEntry(in population[i], i < qualityScores.Length ? qualityScores[i] : 0.0));
            }
        }

        while (_archive.Count > maxSize)
        {
            _archive.RemoveAt(_rng.Next(_archive.Count));
        }
    }
}

using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.Ecosystem;

/// <summary>
/// MAP-Elites grid: one elite per (body-plan bucket, Kuramoto band, velocity band) cell.
/// </summary>
public sealed class QDNicheGrid
{
    private readonly Dictionary<string, QDNicheCell> _cells = new();
    private readonly int _kuramotoBins;
    private readonly int _velocityBins;

    /// <summary>
    /// NoveltyEvolutionEngine builds the grid as a field initializer, before any config reaches it,
    /// so the band counts are the configuration's defaults.
    /// </summary>
    public QDNicheGrid()
    {
        var config = new SimulationConfig();
        _kuramotoBins = config.QDGridKuramotoBins;
        _velocityBins = config.QDGridVelocityBins;
    }

    public IReadOnlyDictionary<string, QDNicheCell> Cells => _cells;
    public int FilledNichesCount => _cells.Count;

    public void Clear() => _cells.Clear();

    public void LoadDirect(List<QDNicheCell> cells)
    {
        foreach (var cell in cells) _cells[cell.CellKey] = cell;
    }

    /// <summary>
    /// Places the creature in its cell when the cell is empty or its fitness is strictly higher
    /// than the stored elite's (a tie keeps the earlier elite, as in the Hall of Fame).
    /// </summary>
    public void UpdateNiche(CreatureAgent creature, int generation)
    {
        string bucket = PhylogenyTracker.DetermineBucket(creature);
        // Order parameter r in [0,1]; a creature without a CPG counts as fully coherent.
        double r = creature.CPG?.ComputeKuramotoOrderParameter() ?? 1.0;
        // Travel speed of the epoch on the 0-100 displacement pillar the fitness evaluator set
        // just before (net displacement and its rate over the epoch).
        double v = Math.Clamp(creature.Competency.DisplacementScore / 100.0, 0.0, 1.0);
        int kBand = Math.Min(_kuramotoBins - 1, (int)(r * _kuramotoBins));
        int vBand = Math.Min(_velocityBins - 1, (int)(v * _velocityBins));
        string key = $"{bucket}|K{kBand}|V{vBand}";

        double fitness = creature.Genome.Fitness;
        if (_cells.TryGetValue(key, out var elite) && fitness <= elite.Fitness) return;

        _cells[key] = new QDNicheCell
        {
            KuramotoBand = kBand,
            VelocityBand = vBand,
            CellKey = key,
            BodyPlanBucket = bucket,
            CreatureId = creature.Id,
            LineageId = creature.Genome.LineageId,
            Generation = generation,
            DenseReward = creature.CumulativeDenseReward,
            Fitness = fitness,
            Genome = creature.Genome.Clone(),
            Template = creature.AnatomyTemplate.Clone(),
            DiscoveredTimestamp = creature.Metabolism.Age
        };
    }

    /// <summary>
    /// Picks a random elite of the given body plan, preferring lineages the population no longer
    /// carries; null when the grid holds no elite of that body plan.
    /// </summary>
    public QDNicheCell? SampleEliteForInjection(List<CreatureAgent> population, string templateName, Random rng)
    {
        var living = new HashSet<int>();
        foreach (var c in population) living.Add(c.Genome.LineageId);

        var candidates = new List<QDNicheCell>();
        var lost = new List<QDNicheCell>();
        foreach (var cell in _cells.Values)
        {
            if (!cell.BodyPlanBucket.Equals(templateName, StringComparison.OrdinalIgnoreCase)) continue;
            candidates.Add(cell);
            if (!living.Contains(cell.LineageId)) lost.Add(cell);
        }

        var pool = lost.Count > 0 ? lost : candidates;
        return pool.Count > 0 ? pool[rng.Next(pool.Count)] : null;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Gene Persistence Tracker: Alelic diffusion credits to protect rare successful genetic lineages
    /// from being erased by dominant clonal bloom radiation inside the Hall of Fame.
    /// </summary>
    public sealed class GenePersistenceTracker
    {
        private readonly Dictionary<int, double> _diffusionCredits = new();

        public int TrackedLineagesCount => _diffusionCredits.Count;

        /// <summary>
        /// Call once per generation. Credits decay first, so credits granted this round start at
        /// full value.
        /// </summary>
        public void UpdateEndGeneration(List<CreatureAgent> creatures, HashSet<int> offspringParentLineages, SimulationConfig config)
        {
            if (creatures.Count == 0) return;

            // ─── 1. DECAY OLD CREDITS ──────────────────────────────────────────
            var keys = _diffusionCredits.Keys.ToList();
            foreach (var lineage in keys)
            {
                _diffusionCredits[lineage] *= config.GenePersistenceDecayRate;
                // Credits under 0.05 are removed, which keeps the dictionary from holding
                // near-zero lineages forever.
                if (_diffusionCredits[lineage] < 0.05)
                {
                    _diffusionCredits.Remove(lineage);
                }
            }

            // ─── 2. GRANT CREDITS TO UNDER-REPRESENTED ELITES ──────────────────
            var buckets = creatures.GroupBy(c => PhylogenyTracker.DetermineBucket(c));
            foreach (var bucketGroup in buckets)
            {
                // Get top percentile of this species
                var sorted = bucketGroup.OrderByDescending(c => c.CumulativeDenseReward).ToList();
                // Top share rounded up and at least one, e.g. 7 creatures at 0.2 gives 2 elites.
                int topCount = Math.Max(1, (int)Math.Ceiling(sorted.Count * config.GenePersistenceTopPercentile));
                
                for (int i = 0; i < topCount && i < sorted.Count; i++)
                {
                    var elite = sorted[i];
                    int lineage = elite.Genome.LineageId;
                    // Creatures with no lineage use their own id as lineage.
                    if (lineage == -1) lineage = elite.Id;

                    // If this lineage had NO offspring selected as parents to compete this season (under-represented)
                    if (!offspringParentLineages.Contains(lineage))
                    {
                        double current = _diffusionCredits.TryGetValue(lineage, out var credit) ? credit : 0.0;
                        // Increment credit (stacks up to a max cap of 3 for extreme diffusion boosts)
                        _diffusionCredits[lineage] = Math.Min(3.0, current + 1.0);
                    }
                }
            }
        }

        public double GetLineageSamplingMultiplier(int lineageId, SimulationConfig config)
        {
            if (lineageId == -1) return 1.0;
            if (_diffusionCredits.TryGetValue(lineageId, out var credit) && credit > 0.05)
            {
                // Boost selection chance per credit earned (capped at 3 credits)
                return 1.0 + config.GenePersistenceDiffusionStrength * Math.Min(3.0, credit);
            }
            return 1.0;
        }

        public double GetCredit(int lineageId)
        {
            if (lineageId == -1 || !_diffusionCredits.TryGetValue(lineageId, out var credit)) return 0.0;
            return credit;
        }

        public void Reset()
        {
            _diffusionCredits.Clear();
        }
    }
}

/*
 * Tracks, for each string key, the best fitness seen so far and a short cooldown; while the
 * cooldown is positive, the mutation scale drops from 1.0 to 0.25. RecordLineagePerformance
 * updates both values from a parent/offspring fitness pair, and GetLineageMutationScale reads the
 * cooldown. The module variants build the key "lineage_moduleType" and multiply efficiencies by
 * 1000, so they share the same 500 threshold. Both dictionaries are read and written only under
 * one lock.
 */
using System;
using System.Collections.Generic;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

public sealed class AdaptiveGaitProtection
{
    private readonly Dictionary<string, double> _lineagePeakAptitudes = new();
    private readonly Dictionary<string, int> _lineageRegressionCooldowns = new();
    private readonly object _lock = new();

    public const double SevereCollapseRatio = 0.40;
    public const double AnnealedMutationFactor = 0.25;

    public void RecordLineagePerformance(string lineageKey, double parentFitness, double offspringFitness)
    {
        if (string.IsNullOrWhiteSpace(lineageKey)) return;
        lock (_lock)
        {
            // On the first sighting of a key, the peak is seeded with the better of the two
            // values, so the tests below compare against it at once.
            if (!_lineagePeakAptitudes.TryGetValue(lineageKey, out var currentPeak))
            {
                currentPeak = Math.Max(parentFitness, offspringFitness);
                _lineagePeakAptitudes[lineageKey] = currentPeak;
            }

            // A new peak must beat the old one by more than 2% (peak 1000 needs more than 1020).
            // It clears the cooldown, and the return skips the decrement below.
            if (offspringFitness > currentPeak * 1.02)
            {
                _lineagePeakAptitudes[lineageKey] = offspringFitness;
                _lineageRegressionCooldowns[lineageKey] = 0;
                return;
            }

            // A collapse means the offspring fell below 40% of the parent or of the peak (parent
            // 800, offspring 300 < 320). It arms the cooldown only when parent or peak exceeds
            // 500; otherwise the call falls through to the decrement.
            if (offspringFitness < parentFitness * SevereCollapseRatio || offspringFitness < currentPeak * SevereCollapseRatio)
            {
                if (parentFitness > 500.0 || currentPeak > 500.0)
                {
                    _lineageRegressionCooldowns[lineageKey] = 3;
                    return;
                }
            }

            // Every other record counts the cooldown down by one, so an armed value of 3 lasts
            // through two ordinary records and is cleared by the third.
            if (_lineageRegressionCooldowns.TryGetValue(lineageKey, out var cd) && cd > 0)
            {
                _lineageRegressionCooldowns[lineageKey] = cd - 1;
            }
        }
    }

    public double GetLineageMutationScale(string lineageKey)
    {
        if (string.IsNullOrWhiteSpace(lineageKey)) return 1.0;
        lock (_lock)
        {
            if (_lineageRegressionCooldowns.TryGetValue(lineageKey, out var cd) && cd > 0)
            {
                return AnnealedMutationFactor;
            }
            return 1.0;
        }
    }

    public void RecordModulePerformance(string lineageKey, LocomotorModuleType moduleType, double parentEff, double offspringEff)
    {
        if (string.IsNullOrWhiteSpace(lineageKey)) return;
        string moduleSpecificKey = $"{lineageKey}_{moduleType}";
        // Scaling by 1000 lets efficiencies in roughly the 0–1 range reach the 500 gate;
        // efficiency 0.6 becomes 600.
        RecordLineagePerformance(moduleSpecificKey, parentEff * 1000.0, offspringEff * 1000.0);
    }

    public double GetModuleMutationScale(string lineageKey, LocomotorModuleType moduleType)
    {
        if (string.IsNullOrWhiteSpace(lineageKey)) return 1.0;
        string moduleSpecificKey = $"{lineageKey}_{moduleType}";
        return GetLineageMutationScale(moduleSpecificKey);
    }

    public void Clear()
    {
        lock (_lock)
        {
            _lineagePeakAptitudes.Clear();
            _lineageRegressionCooldowns.Clear();
        }
    }
}

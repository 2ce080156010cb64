/*
 * Decides whether one creature may hunt another, and derives the hunger and energy signals that go
 * with that choice. EvaluateKinshipAndPredation permits predation only for carnivore observers:
 * always against another species, and against their own species only when starving or very hungry.
 * GetPheromoneProfile repeats the same cannibalism-urge formula without needing a target.
 * GetPheromoneSignature maps species id and hunger to a single value between -1 and 1.
 */
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using System;
using System.Runtime.CompilerServices;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Optimized species recognition and kin recognition module.
    /// Uses cached SpeciesId integers to bypass string comparisons.
    /// </summary>
    public static class SpeciesRecognitionModule
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EvaluateKinshipAndPredation(
            CreatureAgent observer,
            CreatureAgent target,
            SimulationConfig config,
            out double kinshipScore,
            out bool isPredationPermitted,
            out double cannibalismUrge)
        {
            // Null, dead or identical targets yield zeros for all three outputs, so callers never
            // need to handle a half-set result.
            if (target == null || !target.IsAlive || target == observer)
            {
                kinshipScore = 0.0;
                isPredationPermitted = false;
                cannibalismUrge = 0.0;
                return;
            }

            // Kin Recognition: O(1) integer comparison
            bool sameSpecies = observer.SpeciesId == target.SpeciesId;

            // Kinship score outputs 1.0 for same lineage, 0.0 for alien
            kinshipScore = sameSpecies ? 1.0 : 0.0;

            // Kinship is already set at this point, so non-carnivores still report whether the
            // target shares their species.
            if (observer.Mouth.Type != MouthType.Carnivore)
            {
                // Constitutional baleen filter-feeders never predate organisms
                isPredationPermitted = false;
                cannibalismUrge = 0.0;
                return;
            }

            if (!sameSpecies)
            {
                // Match for hunting alien target creatures
                isPredationPermitted = true;
                cannibalismUrge = 0.0;
                return;
            }

            // Cannibalism constraints
            double hungerLevel = observer.LayeredBrain?.Neuromodulation.Hunger ?? 0.0;
            double energyRatio = observer.Metabolism.Energy / Math.Max(1.0, config.InitialEnergy);

            // Same-species predation opens when hunger is above 0.70 or energy is below 30 percent
            // of the initial energy. Either way, the urge scales linearly to 1 at its extreme:
            // hunger 0.85 gives (0.85 − 0.70) / 0.30 = 0.5, and energy ratio 0.15 gives 0.5. The
            // larger is kept, with a 0.05 floor so an open permission never reports zero urge.
            if (hungerLevel > 0.70 || energyRatio < 0.30)
            {
                // Extreme starvation or hunger causes cannibalistic consumption urges
                double cannUrgeH = hungerLevel > 0.70 ? (hungerLevel - 0.70) / 0.30 : 0.0;
                double cannUrgeE = energyRatio < 0.30 ? (0.30 - energyRatio) / 0.30 : 0.0;
                cannibalismUrge = System.Math.Clamp(System.Math.Max(cannUrgeH, cannUrgeE), 0.05, 1.0);
                isPredationPermitted = true;
            }
            else
            {
                cannibalismUrge = 0.0;
                isPredationPermitted = false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PheromoneProfile GetPheromoneProfile(CreatureAgent agent, SimulationConfig config)
        {
            if (agent == null)
            {
                // A null agent yields the default profile, with every field zero.
                return default;
            }

            double hungerLevel = agent.LayeredBrain?.Neuromodulation.Hunger ?? 0.0;
            double energyRatio = agent.Metabolism.Energy / Math.Max(1.0, config.InitialEnergy);
            
            double cannUrge = 0.0;
            // Non-carnivores always report zero urge, whatever their hunger or energy.
            if (agent.Mouth.Type == MouthType.Carnivore)
            {
                if (hungerLevel > 0.70 || energyRatio < 0.30)
                {
                    double cannUrgeH = hungerLevel > 0.70 ? (hungerLevel - 0.70) / 0.30 : 0.0;
                    double cannUrgeE = energyRatio < 0.30 ? (0.30 - energyRatio) / 0.30 : 0.0;
                    cannUrge = System.Math.Clamp(System.Math.Max(cannUrgeH, cannUrgeE), 0.05, 1.0);
                }
            }

            return new PheromoneProfile
            {
                SpeciesId = agent.SpeciesId,
                HungerLevel = hungerLevel,
                EnergyRatio = energyRatio,
                CannibalismUrge = cannUrge
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetPheromoneSignature(CreatureAgent agent)
        {
            // Map SpeciesId to an early fingerprint signature
            double speciesSig = (agent.SpeciesId % 8 - 4.0) / 4.0;
            
            // Incorporate low-variance neural chemical signature modulated by internal metabolic states
            double hungerLevel = agent.LayeredBrain?.Neuromodulation.Hunger ?? 0.0;
            double stateBias = hungerLevel * 0.15;
            
            return System.Math.Clamp(speciesSig + stateBias, -1.0, 1.0);
        }
    }
}

/*
 * Groups NEAT genomes into species and drives each generation's selection bookkeeping. Speciate
 * places each genome in the first species of matching body-plan bucket whose representative is
 * close enough, then adjusts the distance threshold toward a target species count.
 * ComputeAdjustedFitness shares fitness within each species; it must follow Speciate so member
 * counts are current. UpdateStagnation sorts members by fitness, picks new representatives and
 * culls stale species. UpdateEliteArchive treats Members[0] as the champion, so it is meant to run
 * after that sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Represents an independent evolutionary lineage (niche) within the population, protecting topological novelty.
    /// </summary>
    public sealed class Species
    {
        public readonly int Id;
        public readonly int BodyPlanBucket;
        public readonly List<NeatGenome> Members;
        public NeatGenome Representative;
        public double BestFitness;
        public int StagnationCounter;
        public int Age;

        /// <summary>
        /// The founding genome is both the first member and the representative, and its fitness
        /// seeds BestFitness.
        /// </summary>
        public Species(int id, NeatGenome representative, int bodyPlanBucket = 0)
        {
            Id = id;
            BodyPlanBucket = bodyPlanBucket;
            Representative = representative;
            Members = new List<NeatGenome> { representative };
            BestFitness = representative.Fitness;
            StagnationCounter = 0;
            Age = 0;
        }

        public void AddMember(NeatGenome genome)
        {
            Members.Add(genome);
        }

        public double GetAverageFitness()
        {
            if (Members.Count == 0) return 0.0;
            return Members.Average(m => m.Fitness);
        }

        public double GetTotalAdjustedFitness()
        {
            return Members.Sum(m => m.AdjustedFitness);
        }

        public void UpdateAfterGeneration(Random rng)
        {
            // The sort is descending, so Members[0] becomes the fittest. The representative is
            // then picked at random from all members, not taken as the champion.
            Members.Sort((a, b) => b.Fitness.CompareTo(a.Fitness));
            if (Members.Count > 0)
            {
                Representative = Members[rng.Next(Members.Count)];
                double currentBest = Members[0].Fitness;
                // Only a strict improvement resets the counter; a tie with the previous best
                // counts as a stagnant generation.
                if (currentBest > BestFitness)
                {
                    BestFitness = currentBest;
                    StagnationCounter = 0;
                }
                else
                {
                    StagnationCounter++;
                }
            }
            Age++;
        }

        public NeatGenome GetChampion()
        {
            // Returns null on an empty species. Otherwise the member list is cut down to the
            // single fittest genome, so call this only when the other members are no longer
            // needed.
            if (Members.Count == 0) return null!;
            Members.Sort((a, b) => b.Fitness.CompareTo(a.Fitness));
            var champ = Members[0];
            Members.Clear();
            Members.Add(champ);
            return champ;
        }
    }

    /// <summary>
    /// High-fidelity NEAT speciation and protection runtime controllers.
    /// </summary>
    public sealed class NeatController
    {
        public readonly List<Species> AllSpecies;
        public readonly InnovationTracker Tracker;
        public readonly List<NeatGenome> EliteArchive;

        private readonly Random _rng;
        private int _speciesIdCounter;
        private double _currentCompatibilityThreshold;

        public NeatController(Random rng, InnovationTracker tracker, Evolution.Config.SimulationConfig config)
        {
            _rng = rng;
            Tracker = tracker;
            AllSpecies = new List<Species>();
            EliteArchive = new List<NeatGenome>();
            _speciesIdCounter = 1;
            _currentCompatibilityThreshold = config.CompatibilityThreshold;
        }

        public static int GetBodyPlanBucket(NeatGenome g)
        {
            // A genome without a CPG goes to bucket 0. Otherwise 0 to 3 muscles give bucket 0, 4
            // to 7 give 1, and 8 or more give 2; genomes in different buckets never share a
            // species.
            int count = g.CPG != null ? g.CPG.MuscleCount : 0;
            if (count <= 3) return 0;
            if (count <= 7) return 1;
            return 2;
        }

        public void Speciate(List<NeatGenome> population, Evolution.Config.SimulationConfig config)
        {
            foreach (var s in AllSpecies)
            {
                // Species objects and their representatives survive the clearing, so this
                // generation's genomes are compared with representatives chosen earlier.
                s.Members.Clear();
            }

            foreach (var genome in population)
            {
                int bucket = GetBodyPlanBucket(genome);
                bool assigned = false;
                foreach (var s in AllSpecies)
                {
                    if (s.BodyPlanBucket != bucket) continue;
                    // The first species in list order under the threshold wins, even if a later
                    // one is closer. An unmatched genome founds a new species as its
                    // representative.
                    if (NeatGenome.Distance(genome, s.Representative, config) < _currentCompatibilityThreshold)
                    {
                        s.AddMember(genome);
                        assigned = true;
                        break;
                    }
                }

                if (!assigned)
                {
                    AllSpecies.Add(new Species(_speciesIdCounter++, genome, bucket));
                }
            }

            AllSpecies.RemoveAll(sp => sp.Members.Count == 0);

            if (AllSpecies.Count < config.TargetSpeciesCount)
            {
                // Too few species lowers the threshold, making splits more likely, down to a floor
                // of 0.5. Too many raises it with no ceiling.
                _currentCompatibilityThreshold = Math.Max(0.5, _currentCompatibilityThreshold - config.CompatibilityModifier);
            }
            else if (AllSpecies.Count > config.TargetSpeciesCount)
            {
                _currentCompatibilityThreshold += config.CompatibilityModifier;
            }
        }

        public void ComputeAdjustedFitness()
        {
            foreach (var sp in AllSpecies)
            {
                int n = sp.Members.Count;
                if (n == 0) continue;
                foreach (var genome in sp.Members)
                {
                    // Explicit fitness sharing: a genome with fitness 12 in a four-member species
                    // gets 3, so large species cannot dominate by size alone.
                    genome.AdjustedFitness = genome.Fitness / n;
                }
            }
        }

        public void UpdateStagnation(Evolution.Config.SimulationConfig config)
        {
            foreach (var sp in AllSpecies)
            {
                sp.UpdateAfterGeneration(_rng);
            }

            // Culling happens only when there are more than two species. The species with the
            // highest recorded best is never removed, however long it has stagnated.
            if (AllSpecies.Count > 2)
            {
                var best = AllSpecies.OrderByDescending(sp => sp.BestFitness).First();
                AllSpecies.RemoveAll(sp => sp != best && sp.StagnationCounter >= config.StagnationLimit);
            }
        }

        public void UpdateEliteArchive(int maxSize)
        {
            foreach (var sp in AllSpecies)
            {
                if (sp.Members.Count > 0)
                {
                    // One clone per non-empty species is added each call, then the archive is
                    // sorted and trimmed to the best maxSize entries.
                    EliteArchive.Add(sp.Members[0].Clone());
                }
            }

            EliteArchive.Sort((a, b) => b.Fitness.CompareTo(a.Fitness));
            if (EliteArchive.Count > maxSize)
            {
                EliteArchive.RemoveRange(maxSize, EliteArchive.Count - maxSize);
            }
        }

        public List<NeatGenome> GetEliteGenomes(int count)
        {
            return EliteArchive.Take(count).ToList();
        }
    }
}

/*
 * Scores one agent at the end of an epoch and records the result on the agent. Evaluate reads the
 * agent's metabolism, motion and behaviour accumulators and maps them into five 0-100 pillar
 * scores. It mixes these by the configured weights, then adds the average dense reward and a
 * survival bonus and subtracts damage and idleness penalties. The outcome goes to
 * agent.Competency, agent.Genome.Fitness and a telemetry record, and agent.Behavior is replaced.
 * EvaluatePopulation repeats this for each agent in list order.
 */
using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.Ecosystem
{
    public sealed class FitnessEvaluator
    {
        /// <summary>
        /// Evaluates the agent across five competency pillars and assigns a composite fitness score.
        /// </summary>
        public double Evaluate(
            CreatureAgent agent, 
            double epochDuration, 
            SimulationConfig config, 
            CurriculumStage stage,
            out CreatureTelemetry telemetry)
        {
            // Displacement is the straight line from spawn to the current centroid, while distance
            // is the whole path travelled, so an agent swimming in circles has high distance but
            // low displacement.
            Vector2D centroid = agent.GetCentroid();
            double displacement = Vector2D.Distance(agent.SpawnPosition, centroid);

            double distance = agent.Metabolism.TotalDistanceTraveled;
            // The 0.1 floor keeps every per-second rate below finite for a zero or negative epoch
            // length.
            double duration = Math.Max(0.1, epochDuration);

            // 1. Biomass & Reproductive Capability
            double biomass = agent.Metabolism.TotalBiomassGained * 2.0 + (agent.Metabolism.Energy * 0.4);

            // Adding 1 to the mechanical work keeps the ratio finite for an agent that did no
            // work.
            double efficiency = agent.TotalForwardThrust / (agent.Metabolism.TotalMechanicalWork + 1.0);
            double damage = agent.TotalDamageTaken;
            double idleTime = agent.Metabolism.TotalIdleTime;

            double idleRatio = Math.Clamp(idleTime / duration, 0.0, 1.0);
            // Dividing by at least one tick yields 0 instead of a division by zero for an agent
            // that never ticked.
            double avgVelocity = agent.AccumulatedForwardVelocity / Math.Max(1, agent.TicksAlive);

            // ─── PILLAR 1: HYDRODYNAMIC EFFICIENCY (0-100) ────────────────
            double hydroScore = Math.Clamp(efficiency * 45.0 + avgVelocity * 2.5, 0.0, 100.0);

            // ─── PILLAR 2: SPATIAL DISPLACEMENT (0-100) ───────────────────
            double avgDisplacementVelocity = displacement / duration;
            // Total displacement and its rate both count: 500 units over 50 s give 60 + 60, which
            // is clamped to 100.
            double dispScore = Math.Clamp(displacement * 0.12 + avgDisplacementVelocity * 6.0, 0.0, 100.0);

            // ─── PILLAR 3: BIOENERGETIC SUSTAINABILITY (0-100) ───────────
            double avgBiomassVelocity = (agent.Metabolism.TotalBiomassGained * 5.0) / duration;
            // Energy at or above the reproduction threshold earns the full 35, and a living agent
            // adds a flat 25.
            double reproReadiness = Math.Clamp(agent.Metabolism.Energy / config.ReproductionThreshold, 0.0, 1.0) * 35.0;
            double bioScore = Math.Clamp(avgBiomassVelocity * 25.0 + reproReadiness + (agent.IsAlive ? 25.0 : 0.0), 0.0, 100.0);

            // ─── PILLAR 4: MOTOR COORDINATION & PHASE SYMMETRY (0-100) ───
            double phaseSync = agent.CPG?.ComputeKuramotoOrderParameter() ?? 1.0;
            double gaitSym = agent.TicksAlive > 0 ? (agent.AccumulatedGaitSymmetry / agent.TicksAlive) : 0.5;
            double avgJerk = agent.TicksAlive > 0 ? (agent.AccumulatedJerk / agent.TicksAlive) : 0.0;
            
            // Phase sync scores best near 0.45. An agent without a CPG counts as fully
            // synchronised (1.0) and gets (1 - 0.55) * 35 = 15.75 from that term. Jerk subtracts
            // at most 20.
            double coordScore = Math.Clamp(gaitSym * 50.0 + (1.0 - Math.Abs(phaseSync - 0.45)) * 35.0 - Math.Min(20.0, avgJerk * 0.1), 0.0, 100.0);

            // ─── PILLAR 5: AGENTIC EXPLORATION & BEHAVIORAL COMPLEXITY (0-100) ──
            // Scores based on motor action diversity (entropy) and physical experiments (squirms/wriggles)
            double noveltyScore = Math.Clamp(
                (agent.Behavior.LimbUsageEntropy * 10.0) + 
                (agent.Exploration.TotalExperimentsInitiated * 5.0),
                0.0, 100.0);

            // CompositeFitness is filled in once the composite is computed below.
            var pillars = new CreatureCompetencyPillars
            {
                HydrodynamicsScore = hydroScore,
                DisplacementScore = dispScore,
                BioenergeticsScore = bioScore,
                CoordinationScore = coordScore,
                NoveltyScore = noveltyScore,
                CompositeFitness = 0.0
            };

            // ─── DENSE HIERARCHICAL DISTANCE-BASED REWARD (RL EPC) ─────────────────────────
            double totalTimeAlive = Math.Max(0.1, agent.TicksAlive * config.DeltaTime);
            // Time alive is ticks times the configured step, floored at 0.1 s, so the reward
            // becomes an average per second.
            double avgDenseReward = agent.CumulativeDenseReward / totalTimeAlive;

            double weightedSum = (hydroScore * config.PillarW_Hydrodynamics) 
                               + (dispScore * config.PillarW_Displacement) 
                               + (bioScore * config.PillarW_Bioenergetics)
                               + (coordScore * config.PillarW_Coordination)
                               + (noveltyScore * config.PillarW_Novelty);
            
            double totalWeights = config.PillarW_Hydrodynamics + config.PillarW_Displacement + config.PillarW_Bioenergetics + config.PillarW_Coordination + config.PillarW_Novelty;
            // With all weights at zero, the mix falls back to a neutral 50 instead of dividing by
            // zero.
            double mixedPillarScore = totalWeights > 0 ? (weightedSum / totalWeights) : 50.0;

            // fitness = 25 * PillarMix + 30 * avgDenseReward + SurvivalBonus - DamagePenalty - InertiaPenalty
            double composite = Math.Max(1.0, mixedPillarScore * 25.0 + (avgDenseReward * 30.0) + (agent.IsAlive ? 150.0 : 0.0) - (damage * 0.15) - (idleRatio * 80.0));
            // Example: a mix of 40, a dense reward of 2 per second, alive, damage 100 and an idle
            // ratio of 0.25 give 1000 + 60 + 150 - 15 - 20 = 1175. The composite is never below 1.
            pillars.CompositeFitness = composite;

            agent.Competency = pillars;

            telemetry = new CreatureTelemetry
            {
                CreatureId = agent.Id,
                SpeciesId = agent.SpeciesId,
                Displacement = displacement,
                TotalDistance = distance,
                Biomass = biomass,
                HydroEfficiency = efficiency,
                DamageTaken = damage,
                InertiaRatio = idleRatio,
                FinalFitness = composite,
                Pillars = pillars
            };

            // Update re-centered behavioral descriptor (Interspecific Niche)
            var goalDesc = GoalAlignedBehaviorDescriptor.Extract(agent, epochDuration);
            // The descriptor is rebuilt from three goal-aligned values extracted over the epoch.
            // This must stay after the novelty score, which reads the descriptor the agent held on
            // entry.
            agent.Behavior = new BehaviorDescriptor(
                goalDesc.NetForwardVelocity,
                goalDesc.ThrustEfficiency,
                goalDesc.ResourceForagingRate);

            agent.Genome.Fitness = composite;
            return composite;
        }

        /// <summary>
        /// Backwards-compatible wrapper.
        /// </summary>
        public double Evaluate(CreatureAgent agent, double epochDuration, SimulationConfig config, out CreatureTelemetry telemetry)
            => Evaluate(agent, epochDuration, config, CurriculumStage.StageC_FullEcologicalComplexity, out telemetry);

        /// <summary>
        /// Batch evaluate an entire population and collect the telemetry of each agent.
        /// </summary>
        public void EvaluatePopulation(
            List<CreatureAgent> creatures, 
            double epochDuration, 
            SimulationConfig config,
            List<CreatureTelemetry> telemetryOutput,
            CurriculumStage stage = CurriculumStage.StageC_FullEcologicalComplexity)
        {
            // Clearing first leaves the output with exactly one telemetry record per creature, in
            // the same order as creatures.
            telemetryOutput.Clear();

            // 1. Evaluate raw competency tensors
            for (int i = 0; i < creatures.Count; i++)
            {
                Evaluate(creatures[i], epochDuration, config, stage, out var telem);
                telemetryOutput.Add(telem);
            }
        }
    }
}

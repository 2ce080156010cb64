using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Integration bridge for advanced dynamic predatory hunting and gated frame-rate independent hydrodynamics.
    /// Injects pre-strike lunging bursts and terminal spiral energy dissipation.
    /// </summary>
    public static class CreatureAgentHuntingIntegration
    {
        /// <summary>
        /// Evaluates predatory intentions, acquires hunting targets, and modulates motor neural network states.
        /// Injects pre-strike lunge activation during terminal pursuit of meat/prey.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void UpdateCarnivoreHunting(
            CreatureAgent agent,
            List<CreatureAgent> creatures,
            SpatialHashGrid? creatureGrid,
            List<FoodPellet> foodList,
            SpatialHashGrid? foodGrid,
            double dt,
            SimulationConfig config,
            out PredatorHuntingTarget activeTarget)
        {
            activeTarget = default;
            if (agent.Mouth.Type != MouthType.Carnivore || !agent.IsAlive)
            {
                return;
            }

            // 1. Locate nearest meat
            // Try cached sensory perception first
            Vector2D mouthPos = agent.GetHeadPosition();
            Vector2D forwardDir = agent.GetForwardDirection();
            
            double bestFoodDist = double.MaxValue;
            
            // Meat counts only within 240 units. The cached sensor distance is used when it falls
            // inside that radius; otherwise all food is scanned.
            double searchRadius = 240.0;
            if (agent.Sensors != null && agent.Sensors.NearestFoodDistSq < searchRadius * searchRadius)
            {
                bestFoodDist = Math.Sqrt(agent.Sensors.NearestFoodDistSq);
            }
            else if (foodList != null)
            {
                // Brute force scan for meat pellets fallback
                for (int i = 0; i < foodList.Count; i++)
                {
                    var food = foodList[i];
                    if (food.IsConsumed || food.Type != FoodType.Meat) continue;
                    double dist = (food.Position - mouthPos).Length;
                    if (dist < searchRadius && dist < bestFoodDist)
                    {
                        bestFoodDist = dist;
                    }
                }
            }

            // 2. Locate active creature prey target via sensors, else via PredatorHuntingSensors
            if (creatureGrid != null && agent.Sensors != null && agent.Sensors.NearestPreyDistSq < 520.0 * 520.0)
            {
                double dist = Math.Sqrt(agent.Sensors.NearestPreyDistSq);
                Vector2D relPos = agent.Sensors.NearestPreyRel;
                // Approximate angle to target
                double angleToTarget = Math.Atan2(relPos.Y, relPos.X) - Math.Atan2(forwardDir.Y, forwardDir.X);
                while (angleToTarget > Math.PI) angleToTarget -= Math.PI * 2.0;
                while (angleToTarget < -Math.PI) angleToTarget += Math.PI * 2.0;

                activeTarget = new PredatorHuntingTarget
                {
                    HasTarget = true,
                    RelativePosition = relPos,
                    Distance = dist,
                    AngleToTarget = angleToTarget,
                    StrikeConfidence = Math.Clamp(1.0 - dist / 520.0, 0.2, 1.0)
                };
            }
            else
            {
                PredatorHuntingSensors.AcquireTarget(agent, creatures, creatureGrid, config, out activeTarget);
            }

            // If meat is closer/available and preferred or hunger is high, scavenge meat instead of chasing creature
            if (bestFoodDist < searchRadius && (!activeTarget.HasTarget || bestFoodDist < activeTarget.Distance * 0.85 || (agent.Metabolism.Energy < config.ReproductionThreshold * 0.85 && activeTarget.Distance > 120.0)))
            {
                agent.CurrentState = AgentBehaviorState.Scavenging;
                return;
            }

            // 3. Pre-Strike Neural Motor Lunge Activation
            if (activeTarget.HasTarget)
            {
                agent.CurrentState = AgentBehaviorState.Hunting;
                
                // Inject pre-strike lunge burst: raise CPG tonic drive in proportion to strike confidence
                double strikeMultiplier = 1.0 + activeTarget.StrikeConfidence * 1.5;
                
                for (int i = 0; i < agent.CPGOscillators.Length; i++)
                {
                    // Max keeps a drive that is already higher; this only raises it.
                    agent.CPGOscillators[i].TonicDrive = Math.Max(agent.CPGOscillators[i].TonicDrive, config.CPG_TonicDrive * strikeMultiplier);
                }
            }
        }

        /// <summary>
        /// Steps agent physics using gated level-set hydrodynamics and frame-rate independent background dissipation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void StepGatedHydrodynamics(
            CreatureAgent agent,
            SimulationConfig config,
            Vector2D ambientCurrent)
        {
            if (!agent.IsAlive) return;
            
            // Execute kinematic amplitude thrust projection using gated convolution and clamped spiral decay
            KinematicAmplitudeThrust.ApplyGatedHydrodynamics(agent.Joints, agent.Bones, config, ambientCurrent);
        }
    }
}

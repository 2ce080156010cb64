/*
 * Turns one creature's body state and surroundings into a fixed 41-slot vector of doubles, which a
 * caller reads through Sensors or the indexer after each UpdateSensors call. The method runs once
 * per update and writes every slot in a fixed order. Nearby food, creatures and alarm pheromone
 * come from spatial-grid queries when grids are given, and from full list scans otherwise. Targets
 * are reduced to head-relative forward and right components, scaled by closeness. The
 * nearest-target properties and two smoothed demand values keep state between calls. Slot 29 reads
 * slots 3, 11 and 12, so those are written first.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// 41-channel multi-modal sensory array for virtual marine creatures.
    /// </summary>
    public sealed class SensoryArray
    {
        /// <summary>
        /// Fixed vector length; every slot from 0 to 40 is written on each UpdateSensors call.
        /// </summary>
        public const int SensorCount = 41;
        private readonly double[] _sensors = new double[SensorCount];
        /// <summary>
        /// Scratch buffer that QueryRadius fills with list indices and returns a count for. The
        /// food, creature and pheromone queries each overwrite it, so each loop must finish using
        /// its results before the next query runs.
        /// </summary>
        private readonly int[] _queryBuffer = new int[1024];
        /// <summary>
        /// Smoothed state carried from one call to the next, behind slots 29 and 30. Sharing one
        /// instance between agents would blend their histories.
        /// </summary>
        private double _recentBurstDemand;
        private double _recentCruiseDemand;

        // Cached spatial targets for fast motor query
        public double NearestFoodDistSq { get; private set; } = double.MaxValue;
        public Vector2D NearestFoodRel { get; private set; } = Vector2D.Zero;
        public double NearestPreyDistSq { get; private set; } = double.MaxValue;
        public Vector2D NearestPreyRel { get; private set; } = Vector2D.Zero;
        public double NearestPredatorDistSq { get; private set; } = double.MaxValue;
        public Vector2D NearestPredatorRel { get; private set; } = Vector2D.Zero;
        public double NearestMateDistSq { get; private set; } = double.MaxValue;
        public Vector2D NearestMateRel { get; private set; } = Vector2D.Zero;

        /// <summary>
        /// Read-only view over the live array, so values change on the next UpdateSensors call.
        /// </summary>
        public ReadOnlySpan<double> Sensors => _sensors;

        public double this[int index]
        {
            get
            {
                // An index outside 0 to 40 reads as 0.0 rather than throwing.
                if (index < 0 || index >= SensorCount) return 0.0;
                return _sensors[index];
            }
        }

        /// <summary>
        /// Refreshes all sensory readings from environmental cues.
        /// </summary>
        public void UpdateSensors(
            CreatureAgent agent,
            List<FoodPellet> foodList,
            List<CreatureAgent> creatures,
            List<TrophicZone> upwellings,
            List<OceanObstacle> obstacles,
            Vector2D localFluidVelocity,
            SimulationConfig config,
            SpatialHashGrid? foodGrid = null,
            SpatialHashGrid? creatureGrid = null,
            double ambientLight = 1.0)
        {
            // The target and obstacle searches measure from the head, while the pheromone search
            // uses the centroid. headRight is the perpendicular used for every lateral slot.
            Vector2D headPos = agent.GetHeadPosition();
            Vector2D centroidPos = agent.GetCentroid();
            Vector2D headForward = agent.GetForwardDirection();
            Vector2D headRight = headForward.Perpendicular;
            Vector2D velocity = agent.GetCentroidVelocity();
            double speed = velocity.Length;

            // [0, 1, 2] Proprioceptive Self-State
            _sensors[0] = Math.Clamp(velocity.X / config.MaxVelocity, -1.0, 1.0);
            _sensors[1] = Math.Clamp(velocity.Y / config.MaxVelocity, -1.0, 1.0);
            _sensors[2] = Math.Clamp(Vector2D.Dot(velocity, headForward) / config.MaxVelocity, -1.0, 1.0);
            // Passed through unclamped, unlike the neighbouring slots, so it can fall outside -1
            // to 1.
            _sensors[3] = agent.GetAngularVelocity();

            // [4] Metabolic/Energy Reserve
            _sensors[4] = Math.Clamp(agent.Metabolism.Energy / config.ReproductionThreshold, 0.0, 1.0);

            // [5, 6] Thermocline/Upwelling gradients
            double upwellingX = 0.0;
            double upwellingY = 0.0;
            if (upwellings != null)
            {
                foreach (var zone in upwellings)
                {
                    Vector2D toZone = zone.Center - headPos;
                    double dist = toZone.Length;
                    // Zones count out to 1.5 times their radius. The dist > 1 guard avoids
                    // dividing by a near-zero length. Influence falls linearly to zero at the
                    // edge: with radius 100 and dist 75, the weight is (1 − 75/150) × flux = 0.5 ×
                    // flux.
                    if (dist < zone.Radius * 1.5 && dist > 1.0)
                    {
                        double influence = (1.0 - (dist / (zone.Radius * 1.5))) * zone.NutrientFlux;
                        Vector2D dir = toZone / dist;
                        upwellingX += Vector2D.Dot(dir, headForward) * influence;
                        upwellingY += Vector2D.Dot(dir, headRight) * influence;
                    }
                }
            }
            _sensors[5] = Math.Clamp(upwellingX, -1.0, 1.0);
            _sensors[6] = Math.Clamp(upwellingY, -1.0, 1.0);

            // [7, 8] NearestPelletVector: Optimal target food vector.
            double baseVisionRadius = 750.0;
            // Darkness shrinks sight, but never below 35 percent: ambientLight 0.5 gives 375, and
            // 0.1 gives 262.5.
            double effectiveVisionRadius = baseVisionRadius * Math.Clamp(ambientLight, 0.35, 1.0);

            double bestFoodDistSq = double.MaxValue;
            Vector2D bestFoodRel = Vector2D.Zero;
            // Carnivores look only for meat and every other mouth type looks only for
            // phytoplankton, so the wrong food type is never reported.
            FoodType targetFoodType = agent.Mouth.Type == MouthType.Carnivore ? FoodType.Meat : FoodType.Phytoplankton;

            if (foodGrid != null)
            {
                int fc = foodGrid.QueryRadius(headPos, effectiveVisionRadius, _queryBuffer);
                for (int k = 0; k < fc; k++)
                {
                    int fi = _queryBuffer[k];
                    // Indices from the grid that fall past the current list length are skipped
                    // rather than read.
                    if (fi < foodList.Count)
                    {
                        var f = foodList[fi];
                        if (!f.IsConsumed && f.Type == targetFoodType)
                        {
                            double dSq = Vector2D.DistanceSquared(headPos, f.Position);
                            if (dSq < bestFoodDistSq)
                            {
                                bestFoodDistSq = dSq;
                                bestFoodRel = f.Position - headPos;
                            }
                        }
                    }
                }
            }
            else if (foodList != null)
            {
                for (int i = 0; i < foodList.Count; i++)
                {
                    var f = foodList[i];
                    if (!f.IsConsumed && f.Type == targetFoodType)
                    {
                        double dSq = Vector2D.DistanceSquared(headPos, f.Position);
                        if (dSq < bestFoodDistSq && dSq < effectiveVisionRadius * effectiveVisionRadius)
                        {
                            bestFoodDistSq = dSq;
                            bestFoodRel = f.Position - headPos;
                        }
                    }
                }
            }

            NearestFoodDistSq = bestFoodDistSq;
            NearestFoodRel = bestFoodRel;

            // Only this check, against the effective radius, decides whether a target shows in the
            // slots. Magnitude is 0.5 at the edge and rises to 1 at contact: at d = 375 with
            // radius 750 it is 0.75, so food dead ahead gives slot 7 = 0.75 and slot 8 = 0.
            if (bestFoodDistSq < effectiveVisionRadius * effectiveVisionRadius)
            {
                double d = Math.Sqrt(bestFoodDistSq);
                // The 0.0001 floor keeps a target at the head's exact position from dividing by
                // zero; it then gives a zero vector.
                var uv = bestFoodRel / Math.Max(0.0001, d);
                double mag = 0.5 + 0.5 * Math.Clamp(1.0 - (d / effectiveVisionRadius), 0.0, 1.0);
                _sensors[7] = Math.Clamp(Vector2D.Dot(uv, headForward) * mag, -1.0, 1.0);
                _sensors[8] = Math.Clamp(Vector2D.Dot(uv, headRight) * mag, -1.0, 1.0);
            }
            else
            {
                _sensors[7] = 0.0;
                _sensors[8] = 0.0;
            }

            // [9, 10, 11, 12, 13] Creature vectors
            double bestPreyDistSq = double.MaxValue;
            double bestPredatorDistSq = double.MaxValue;
            double bestMateDistSq = double.MaxValue;
            Vector2D bestPreyRel = Vector2D.Zero;
            Vector2D bestPredatorRel = Vector2D.Zero;
            Vector2D bestMateRel = Vector2D.Zero;

            // Each neighbour is tested for the predator, prey and mate slots independently. The
            // same creature can fill more than one of them, for example a starving carnivore of
            // the agent's own species.
            if (creatureGrid != null)
            {
                int cc = creatureGrid.QueryRadius(headPos, effectiveVisionRadius, _queryBuffer);
                for (int k = 0; k < cc; k++)
                {
                    int ci = _queryBuffer[k];
                    if (ci < creatures.Count)
                    {
                        var other = creatures[ci];
                        if (other.IsAlive && other != agent)
                        {
                            Vector2D oHead = other.GetHeadPosition();
                            double dSq = Vector2D.DistanceSquared(headPos, oHead);
                            Vector2D rel = oHead - headPos;

                            if (other.Mouth.Type == MouthType.Carnivore && dSq < bestPredatorDistSq)
                            {
                                // Predation is judged from the other creature's point of view,
                                // with it as observer. It counts as a predator only if that rule
                                // lets it hunt this agent.
                                SpeciesRecognitionModule.EvaluateKinshipAndPredation(other, agent, config, out double _, out bool otherChasesMe, out double _);
                                if (otherChasesMe)
                                {
                                    bestPredatorDistSq = dSq;
                                    bestPredatorRel = rel;
                                }
                            }

                            if (agent.Mouth.Type == MouthType.Carnivore && dSq < bestPreyDistSq)
                            {
                                // Here the agent is the observer. Prey includes other species, and
                                // its own species only when the module's hunger or energy test
                                // allows it.
                                SpeciesRecognitionModule.EvaluateKinshipAndPredation(agent, other, config, out double _, out bool weChaseOther, out double _);
                                if (weChaseOther)
                                {
                                    bestPreyDistSq = dSq;
                                    bestPreyRel = rel;
                                }
                            }

                            // A mate must share the species id, be receptive and have no cooldown
                            // left. The agent's own readiness is not checked here; it appears
                            // separately in slot 18.
                            if (other.SpeciesId == agent.SpeciesId && other.Metabolism.IsReceptiveToMating(config) && other.MatingCooldownTimer <= 0.0 && dSq < bestMateDistSq)
                            {
                                bestMateDistSq = dSq;
                                bestMateRel = rel;
                            }
                        }
                    }
                }
            }
            else if (creatures != null)
            {
                for (int i = 0; i < creatures.Count; i++)
                {
                    var other = creatures[i];
                    if (!other.IsAlive || other == agent) continue;

                    Vector2D oHead = other.GetHeadPosition();
                    double dSq = Vector2D.DistanceSquared(headPos, oHead);
                    // The list scan drops anything beyond sight before testing roles. The grid
                    // branch instead relies on its radius query and the later checks.
                    if (dSq > effectiveVisionRadius * effectiveVisionRadius) continue;

                    Vector2D rel = oHead - headPos;

                    if (other.Mouth.Type == MouthType.Carnivore && dSq < bestPredatorDistSq)
                    {
                        SpeciesRecognitionModule.EvaluateKinshipAndPredation(other, agent, config, out double _, out bool otherChasesMe, out double _);
                        if (otherChasesMe)
                        {
                            bestPredatorDistSq = dSq;
                            bestPredatorRel = rel;
                        }
                    }

                    if (agent.Mouth.Type == MouthType.Carnivore && dSq < bestPreyDistSq)
                    {
                        SpeciesRecognitionModule.EvaluateKinshipAndPredation(agent, other, config, out double _, out bool weChaseOther, out double _);
                        if (weChaseOther)
                        {
                            bestPreyDistSq = dSq;
                            bestPreyRel = rel;
                        }
                    }

                    if (other.SpeciesId == agent.SpeciesId && other.Metabolism.IsReceptiveToMating(config) && other.MatingCooldownTimer <= 0.0 && dSq < bestMateDistSq)
                    {
                        bestMateDistSq = dSq;
                        bestMateRel = rel;
                    }
                }
            }

            // Cache for motor bridge targets
            NearestPreyDistSq = bestPreyDistSq;
            NearestPreyRel = bestPreyRel;
            NearestPredatorDistSq = bestPredatorDistSq;
            NearestPredatorRel = bestPredatorRel;
            NearestMateDistSq = bestMateDistSq;
            NearestMateRel = bestMateRel;

            // [9, 10] NearestPreyVector
            if (bestPreyDistSq < effectiveVisionRadius * effectiveVisionRadius)
            {
                double dPrey = Math.Sqrt(bestPreyDistSq);
                var uvPrey = bestPreyRel / Math.Max(0.0001, dPrey);
                // Each target kind has its own floor at the edge of sight: prey 0.45, predator
                // 0.50 and mate 0.40, all rising to 1 at contact.
                double magPrey = 0.45 + 0.55 * Math.Clamp(1.0 - (dPrey / effectiveVisionRadius), 0.0, 1.0);
                _sensors[9] = Math.Clamp(Vector2D.Dot(uvPrey, headForward) * magPrey, -1.0, 1.0);
                _sensors[10] = Math.Clamp(Vector2D.Dot(uvPrey, headRight) * magPrey, -1.0, 1.0);
            }
            else
            {
                _sensors[9] = 0.0;
                _sensors[10] = 0.0;
            }

            // [11, 12] PredatorVector
            if (bestPredatorDistSq < effectiveVisionRadius * effectiveVisionRadius)
            {
                double dPred = Math.Sqrt(bestPredatorDistSq);
                var uvPred = bestPredatorRel / Math.Max(0.0001, dPred);
                double magPred = 0.50 + 0.50 * Math.Clamp(1.0 - (dPred / effectiveVisionRadius), 0.0, 1.0);
                _sensors[11] = Math.Clamp(Vector2D.Dot(uvPred, headForward) * magPred, -1.0, 1.0);
                _sensors[12] = Math.Clamp(Vector2D.Dot(uvPred, headRight) * magPred, -1.0, 1.0);
            }
            else
            {
                _sensors[11] = 0.0;
                _sensors[12] = 0.0;
            }

            // [13] MateVector Forward projection
            if (bestMateDistSq < effectiveVisionRadius * effectiveVisionRadius)
            {
                double dMate = Math.Sqrt(bestMateDistSq);
                var uvMate = bestMateRel / Math.Max(0.0001, dMate);
                // Only the forward component of the mate is exposed here; slots 39 and 40 carry
                // both axes on a different distance scale.
                double magMate = 0.40 + 0.60 * Math.Clamp(1.0 - (dMate / effectiveVisionRadius), 0.0, 1.0);
                _sensors[13] = Math.Clamp(Vector2D.Dot(uvMate, headForward) * magMate, -1.0, 1.0);
            }
            else
            {
                _sensors[13] = 0.0;
            }

            // [14] NearestSubstrate
            double bestObstacleDist = double.MaxValue;
            Vector2D bestObstacleVec = Vector2D.Zero;
            if (obstacles != null && obstacles.Count > 0)
            {
                for (int i = 0; i < obstacles.Count; i++)
                {
                    var o = obstacles[i];
                    double dx = o.Position.X - headPos.X;
                    double dy = o.Position.Y - headPos.Y;
                    // Obstacles are considered when their surface is within 300 units. Clearance
                    // is distance minus radius and goes negative when the head is inside an
                    // obstacle.
                    double searchRadius = 300.0 + o.Radius;
                    if (dx * dx + dy * dy >= searchRadius * searchRadius) continue;

                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    double clearance = dist - o.Radius;
                    if (clearance < bestObstacleDist && clearance < 300.0)
                    {
                        bestObstacleDist = clearance;
                        bestObstacleVec = dist > 0.0001 ? new Vector2D(dx / dist, dy / dist) : Vector2D.Zero;
                    }
                }
            }
            // Only the sideways part of the direction to the obstacle is kept, so an obstacle
            // straight ahead reads 0. With clearance 150 and the obstacle directly to the right,
            // the value is 1 × (1 − 150/300) = 0.5. Negative clearance pushes the factor above 1
            // before the clamp.
            _sensors[14] = bestObstacleDist < 300.0 ? Math.Clamp((bestObstacleVec.X * headRight.X + bestObstacleVec.Y * headRight.Y) * (1.0 - bestObstacleDist / 300.0), -1.0, 1.0) : 0.0;

            // [15] Pain/Damage Sensor
            _sensors[15] = Math.Clamp(agent.LastDamageReceived, 0.0, 1.0);

            // [16] Normalized Speed Sensor
            _sensors[16] = Math.Clamp(speed / config.MaxVelocity, 0.0, 1.0);

            // [17] Age (Normalized up to 120.0s)
            _sensors[17] = Math.Clamp(agent.Metabolism.Age / 120.0, 0.0, 1.0);

            // [18] MatingEligibility
            _sensors[18] = agent.Metabolism.IsReceptiveToMating(config) ? 1.0 : 0.0;

            // [19] MouthSense (100% constant saturation)
            _sensors[19] = 1.0;

            // [20–23] Optics
            var leftEye = agent.PrimaryLeftEye;
            var rightEye = agent.PrimaryRightEye;
            if (leftEye != null && leftEye.IsOperational)
            {
                // Eye and antenna values are copied without clamping; their range is whatever
                // those parts produce.
                _sensors[20] = leftEye.DetectedDistanceNorm;
                _sensors[21] = leftEye.DetectedPolarAngle;
            }
            else
            {
                _sensors[20] = 0.0;
                _sensors[21] = 0.0;
            }

            if (rightEye != null && rightEye.IsOperational)
            {
                _sensors[22] = rightEye.DetectedDistanceNorm;
                _sensors[23] = rightEye.DetectedPolarAngle;
            }
            else
            {
                _sensors[22] = 0.0;
                _sensors[23] = 0.0;
            }

            // [24, 25] Antennae
            var leftAnt = agent.PrimaryLeftAntenna;
            var rightAnt = agent.PrimaryRightAntenna;
            if (leftAnt != null && leftAnt.IsOperational)
            {
                // A contact reading stronger than 0.01 in size takes priority; otherwise the
                // chemical reading is used.
                _sensors[24] = Math.Abs(leftAnt.ContactSignal) > 0.01 ? leftAnt.ContactSignal : leftAnt.ChemicalSignal;
            }
            else
            {
                _sensors[24] = 0.0;
            }

            if (rightAnt != null && rightAnt.IsOperational)
            {
                _sensors[25] = Math.Abs(rightAnt.ContactSignal) > 0.01 ? rightAnt.ContactSignal : rightAnt.ChemicalSignal;
            }
            else
            {
                _sensors[25] = 0.0;
            }

            // [26, 27] Cilia Average
            double cilForward = 0.0;
            double cilLateral = 0.0;
            int opCil = 0;
            for (int i = 0; i < agent.Cilia.Count; i++)
            {
                var cil = agent.Cilia[i];
                if (cil.IsOperational)
                {
                    cilForward += cil.FlowForward;
                    cilLateral += cil.FlowLateral;
                    opCil++;
                }
            }
            // The average covers operational cilia only, so damaged cilia do not pull the result
            // toward zero. With none working, both slots are 0.
            if (opCil > 0)
            {
                _sensors[26] = Math.Clamp(cilForward / opCil, -1.0, 1.0);
                _sensors[27] = Math.Clamp(cilLateral / opCil, -1.0, 1.0);
            }
            else
            {
                _sensors[26] = 0.0;
                _sensors[27] = 0.0;
            }

            // [28] Alarm Pheromone
            double maxAlarmPheromone = 0.0;
            double pheromoneRadius = 500.0;
            
            if (creatureGrid != null && creatures != null)
            {
                // The grid branch trusts the query radius and has no separate distance check,
                // while the list branch checks the centroid distance itself. Self is excluded by
                // Id, and only the strongest same-species signal is kept.
                int cPher = creatureGrid.QueryRadius(centroidPos, pheromoneRadius, _queryBuffer);
                for (int k = 0; k < cPher; k++)
                {
                    int ci = _queryBuffer[k];
                    if (ci >= 0 && ci < creatures.Count)
                    {
                        var other = creatures[ci];
                        if (other != null && other.IsAlive && other.Id != agent.Id && other.SpeciesId == agent.SpeciesId)
                        {
                            if (other.AlarmPheromone > maxAlarmPheromone) maxAlarmPheromone = other.AlarmPheromone;
                        }
                    }
                }
            }
            else if (creatures != null)
            {
                for (int i = 0; i < creatures.Count; i++)
                {
                    var other = creatures[i];
                    if (other == null || !other.IsAlive || other.Id == agent.Id || other.SpeciesId != agent.SpeciesId) continue;
                    double dSq = Vector2D.DistanceSquared(centroidPos, other.GetCentroid());
                    if (dSq <= pheromoneRadius * pheromoneRadius)
                    {
                        if (other.AlarmPheromone > maxAlarmPheromone) maxAlarmPheromone = other.AlarmPheromone;
                    }
                }
            }
            _sensors[28] = Math.Clamp(maxAlarmPheromone, 0.0, 1.0);
            
            double predatorForward = Math.Abs(_sensors[11]);
            double predatorLateral = Math.Abs(_sensors[12]);
            double actTurn = Math.Abs(_sensors[3]);
            double fearVal = agent.LayeredBrain == null ? 0.0 : agent.LayeredBrain.Neuromodulation.Fear;

            // Instant burst demand is the largest of predator closeness in either axis, 40 percent
            // of the turn rate, and fear. Because slot 3 is unclamped, this can exceed 1 before
            // smoothing.
            double instBurst = Math.Max(Math.Max(predatorForward, predatorLateral), Math.Max(actTurn * 0.4, fearVal));
            double dt = config.DeltaTime > 0.0 ? config.DeltaTime : 0.016;
            // First-order smoothing with a one-second time constant. At dt 0.016, alpha is about
            // 0.0159, so a steady input reaches about 63 percent of its value after one second.
            double alphaSlow = 1.0 - Math.Exp(-dt / 1.0);
            _recentBurstDemand += alphaSlow * (instBurst - _recentBurstDemand);
            _sensors[29] = Math.Clamp(_recentBurstDemand, 0.0, 1.0);

            // Backward motion counts as zero cruise. Cruise is discounted by burst demand just
            // updated above: forward speed at half the maximum with burst demand 0.2 gives 0.5 ×
            // 0.8 = 0.4 before smoothing.
            double instCruise = Math.Clamp(Vector2D.Dot(velocity, headForward) / Math.Max(1.0, config.MaxVelocity), 0.0, 1.0);
            double instIdle = Math.Max(0.0, 1.0 - _recentBurstDemand) * instCruise;
            _recentCruiseDemand += alphaSlow * (instIdle - _recentCruiseDemand);
            _sensors[30] = Math.Clamp(_recentCruiseDemand, 0.0, 1.0);
            
            // === [31–38] EMERGENT NEUROMODULATION STATES ===
            if (agent.LayeredBrain != null)
            {
                // Read by reference so the neuromodulation fields come straight from the brain's
                // own storage. DopamineTrace alone keeps a signed range.
                ref var neuro = ref agent.LayeredBrain.Neuromodulation;
                _sensors[31] = Math.Clamp(neuro.Hunger, 0.0, 1.0);
                _sensors[32] = Math.Clamp(neuro.Fear, 0.0, 1.0);
                _sensors[33] = Math.Clamp(neuro.Boredom, 0.0, 1.0);
                _sensors[34] = Math.Clamp(neuro.DopamineTrace, -1.0, 1.0);
                _sensors[35] = Math.Clamp(neuro.Contentment, 0.0, 1.0);
                _sensors[36] = Math.Clamp(neuro.Aggression, 0.0, 1.0);
                _sensors[37] = Math.Clamp(neuro.Familiarity, 0.0, 1.0);
                _sensors[38] = Math.Clamp(neuro.SocialCohesion, 0.0, 1.0);
            }
            else
            {
                for (int i = 31; i <= 38; i++) _sensors[i] = 0.0;
            }

            // === [39, 40] MATE SOCIAL BONDING BEARING ===
            if (bestMateDistSq < double.MaxValue)
            {
                double dMate = Math.Sqrt(bestMateDistSq);
                var uvMate = bestMateRel / Math.Max(0.0001, dMate);
                // Closeness is measured against a fixed 520 units with a 0.35 floor. At 260 units
                // the magnitude is 0.35 + 0.65 × 0.5 = 0.675, and beyond 520 it stays at 0.35.
                double magMate = 0.35 + 0.65 * Math.Clamp(1.0 - (dMate / 520.0), 0.0, 1.0);
                
                _sensors[39] = Math.Clamp(Vector2D.Dot(uvMate, headForward) * magMate, -1.0, 1.0);
                _sensors[40] = Math.Clamp(Vector2D.Dot(uvMate, headRight) * magMate, -1.0, 1.0);
            }
            else
            {
                _sensors[39] = 0.0;
                _sensors[40] = 0.0;
            }
        }
    }
}

/*
 * Detects when a creature's muscles keep working but its body barely moves, and answers with a
 * brief untangling command. Each EvaluateForaging call adds dt to a window timer and adds the
 * time-weighted absolute signal of the active muscles. Every 1.5 seconds it compares the
 * centroid's average speed over that window with a threshold. A stall starts a 0.45-second
 * untangle phase with zero steering and doubled tonic drive. Reset should get the agent's starting
 * centroid so the first window measures from there. Only agent and dt affect the result.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Ecosystem;
using Evolution.Config;

namespace Evolution.NeuralMotor
{
    public sealed class UniversalForagingBrain
    {
        /// <summary>
        /// Distance units per second, compared with the window's average centroid speed.
        /// </summary>
        private const double StallVelocityThreshold = 3.2;
        private const double StallWindowDuration = 1.5;
        private const double UntangleDuration = 0.45;

        private double _windowTimer;
        private Vector2D _windowStartPos = Vector2D.Zero;
        /// <summary>
        /// The sum of |NeuralSignal| × dt. For example, two active muscles at 0.5 for a full 1.5 s
        /// window give 1.5, which passes the 0.6 workload gate.
        /// </summary>
        private double _activeMuscleWorkSum;
        /// <summary>
        /// Set to 1 on a stall and lowered by 0.35 per non-stalled window: 1 → 0.65 → 0.30 → 0,
        /// clamped at zero.
        /// </summary>
        private double _currentStallRatio;
        private double _untangleTimer;

        public bool IsUntangling => _untangleTimer > 0;

        public void Reset(Vector2D initialPos)
        {
            _windowTimer = 0;
            _windowStartPos = initialPos;
            _activeMuscleWorkSum = 0;
            _currentStallRatio = 0;
            _untangleTimer = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public ForagingCommand EvaluateForaging(
            CreatureAgent agent,
            List<FoodPellet>? foodList = null, // Unused for foraging steering
            List<CreatureAgent>? creatures = null, // Unused for foraging steering
            double dt = 0.016,
            SimulationConfig? config = null,
            SpatialHashGrid? foodGrid = null, // Unused for foraging steering
            SpatialHashGrid? creatureGrid = null) // Unused for foraging steering
        {
            var command = new ForagingCommand
            {
                Steering = 0.0,
                TonicDrive = 1.0,
                TargetDistance = 9999.0,
                HasTarget = false,
                IsUntangling = false
            };

            // A dead or jointless agent gets the defaults, and the window state stays frozen.
            if (!agent.IsAlive || agent.Joints.Count == 0)
            {
                return command;
            }

            // 1. Track sliding-window displacement delta and sum of physical muscle workload
            _windowTimer += dt;

            double muscleWork = 0.0;
            for (int i = 0; i < agent.Muscles.Count; i++)
            {
                if (agent.Muscles[i].IsActive)
                {
                    muscleWork += Math.Abs(agent.Muscles[i].NeuralSignal);
                }
            }
            _activeMuscleWorkSum += muscleWork * dt;

            if (_windowTimer >= StallWindowDuration)
            {
                // For example, moving 4 units over 1.5 s gives about 2.67, below 3.2, so this
                // counts as a stall if the workload also exceeds 0.6.
                double displacement = (agent.GetCentroid() - _windowStartPos).Length;
                double avgSpeed = displacement / _windowTimer;

                // Detect stall: high workload but low forward velocity
                if (avgSpeed < StallVelocityThreshold && _activeMuscleWorkSum > 0.6)
                {
                    _currentStallRatio = 1.0;
                    // A new stall restarts the full 0.45 s, even if an untangle is already
                    // running.
                    _untangleTimer = UntangleDuration; // Trigger untangling pirouette
                }
                else
                {
                    _currentStallRatio = Math.Max(0.0, _currentStallRatio - 0.35);
                }

                // Reset sliding window
                _windowTimer = 0.0;
                // The next window measures from where this one ended.
                _windowStartPos = agent.GetCentroid();
                _activeMuscleWorkSum = 0.0;
            }

            // 2. Trigger Demand-Driven Spatial Untangling Pirouette
            if (_untangleTimer > 0)
            {
                // The timer is decremented inside the flagged call. At dt 0.016, the untangle
                // covers about 29 calls, counting the one that triggered it.
                _untangleTimer -= dt;

                command.IsUntangling = true;
                command.Steering = 0.0; // Neutralize steering manifold to keep body stiff and centered
                command.TonicDrive = 2.0; // Boost tonic drive to maximum to generate high torque oscillations

                return command;
            }

            return command;
        }
    }
}

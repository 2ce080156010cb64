using System;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Integration bridge between layered drives, anti-loop tracking, exploration stimuli,
    /// and the dual-timescale neural architecture.
    /// </summary>
    public static class CreatureAgentNeuralIntegration
    {
        /// <summary>
        /// Runs one neural step: anti-loop tracking, exploration stimuli, the cascaded
        /// LayeredDrivesBrain, and dual-timescale neural locomotion.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void ExecuteNeuralStep(
            CreatureAgent agent,
            double dt,
            SimulationConfig config,
            Random rng)
        {
            if (!agent.IsAlive) return;

            // 1. Update unified spatio-temporal anti-loop and stall-ratio trackers
            agent.AntiLooping.Update(agent, dt, rng, config);

            // 2. Inject exploration stimuli
            agent.Exploration.ApplyExplorationStimuli(agent, dt, config, rng);

            // Advance the creature's Kuramoto oscillators before the brain reads their phases; no
            // deltas or gates are given, so each takes its neutral value.
            agent.CPG.StepKuramoto(default, default, default, default, dt);

            // 3. Compute top-level drives and sub-network policies using LayeredDrivesBrain
            BrainMotorCommand command = agent.LayeredBrain.Process(
                agent,
                agent.Sensors.Sensors,
                agent.AntiLooping.CurrentStallRatio,
                dt,
                config);

            // Update agent behavior state
            if (agent.CurrentState != command.SuggestedState)
            {
                // The timer restarts only on an actual state change; otherwise it accumulates.
                agent.PreviousState = agent.CurrentState;
                agent.CurrentState = command.SuggestedState;
                agent.StateTimer = 0.0;
            }
            else
            {
                agent.StateTimer += dt;
            }

            // 4. Invoke CPG dual-timescale locomotion steps (untangling or standard slow path)
            bool isUntangling = agent.ForagingBrain.IsUntangling;
            double steering = isUntangling ? 0.0 : command.Steering;
            // While untangling, steering is zeroed and drive is fixed at 2.2, ignoring the brain
            // command and the configured tonic drive.
            double tonicDrive = isUntangling ? 2.2 : config.CPG_TonicDrive * command.TonicDrive;

            CreatureAgentLocomotionIntegration.UpdateNeuralLocomotion(
                agent,
                steering,
                tonicDrive,
                dt,
                isUntangling);

            // 5. Temporal decay of received damage
            agent.LastDamageReceived = Math.Max(0.0, agent.LastDamageReceived - dt * 2.5);
        }
    }
}

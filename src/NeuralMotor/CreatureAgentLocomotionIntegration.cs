using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor
{
    /// <summary>
    /// Integration bridge between embodied discrete/physical locomotion and CreatureAgent.
    /// Directly steps archetype controllers, injects CPG amplitudes dynamically,
    /// and invokes the advanced lift-drag hydrodynamics engine.
    /// </summary>
    public static class CreatureAgentLocomotionIntegration
    {
        /// <summary>
        /// Steps the morphological archetype controllers to process CPG and cilia.
        /// Handles dynamically adapting locomotor couplings after limb amputations.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void UpdateNeuralLocomotion(
            CreatureAgent agent,
            double steering,
            double tonicDrive,
            double dt,
            bool isUntangling = false)
        {
            if (!agent.IsAlive) return;

            // Adapt CPG oscillators if limbs have been amputated
            if (agent.HasAmputations)
            {
                // Amputation modulation runs before the archetype update, so the controller sees
                // the adjusted oscillators.
                agent.LocomotionAdapter.ModulateCPGUnderAmputation(
                    agent.CPGOscillators,
                    agent.Muscles,
                    tonicDrive);
            }

            agent.ArchetypeController.UpdateCPG(
                agent,
                steering,
                tonicDrive,
                dt,
                isUntangling);
        }

        /// <summary>
        /// Steps body physics using the advanced hydrodynamics engine (lift/drag forces and
        /// clap-and-fling propulsion), tracking the stroke cavity area between steps.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void StepPhysics(
            CreatureAgent agent,
            List<OceanObstacle> obstacles,
            double dt,
            SimulationConfig config,
            Vector2D ambientCurrent,
            AdvancedHydrodynamicsEngine hydroEngine)
        {
            if (!agent.IsAlive) return;

            double cavityArea = agent.ArchetypeController.CurrentCavityArea;
            // The current area is passed in as the previous area and, by ref, as newCavityArea;
            // the solver writes the new area back into newCavityArea.
            double newCavityArea = cavityArea;
            Vector2D forward = agent.GetForwardDirection();

            // Invoke advanced hydrodynamic solver (handles lift/drag, static/dynamic ground contacts,
            // and clapHalfCycleProgress fling acceleration)
            hydroEngine.StepPhysics(
                agent.Joints,
                agent.Bones,
                agent.Muscles,
                agent.Cilia,
                obstacles,
                agent.ArchetypeController.Params,
                agent.ArchetypeController.CurrentStrokePhase,
                cavityArea,
                ref newCavityArea,
                forward,
                dt,
                config,
                ambientCurrent);

            // Save tracking state
            agent.ArchetypeController.PreviousCavityArea = cavityArea;
            // After the call, newCavityArea holds the solver's updated area, which becomes the
            // current area. The old current area is kept as the previous one.
            agent.ArchetypeController.CurrentCavityArea = newCavityArea;
        }
    }
}

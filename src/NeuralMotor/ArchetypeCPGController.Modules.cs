using System;
using System.Runtime.CompilerServices;
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.NeuralMotor;

public sealed partial class ArchetypeCPGController
{
    /// <summary>
    /// Configura o controlador para o corpo do agente: arquétipo do template, um oscilador por módulo
    /// locomotor detectado (asas → remada bilateral, cadeia → ondulação anguiliforme) e a tabela de
    /// membros indexada por músculo (lado do LimbGroupDetector, posição rostro-caudal a partir da cabeça).
    /// </summary>
    public void Initialize(CreatureAgent agent)
    {
        Params = ArchetypeClassifier.GetDefaultParams(ArchetypeClassifier.DetectArchetype(agent.AnatomyTemplate));
        // The coupling strength is the evolvable gene of the creature's CPG genome.
        InterModuleCouplingGain = agent.Genome.CPG?.InterModuleCouplingGain ?? InterModuleCouplingGain;

        var modules = agent.LimbDetector.Modules;
        ModuleParams = new ArchetypeKinematicParams[modules.Length];
        ModuleMasterPhases = new double[modules.Length];
        ModuleEffectiveFrequencies = new double[modules.Length];
        ModuleStrokePhases = new BiomechanicalStrokePhase[modules.Length];
        for (int i = 0; i < modules.Length; i++)
        {
            ModuleParams[i] = modules[i].ModuleType switch
            {
                LocomotorModuleType.OscillatoryWing => ArchetypeClassifier.GetDefaultParams(LocomotionArchetype.BilateralRowing),
                LocomotorModuleType.UndulatoryChain => ArchetypeClassifier.GetDefaultParams(LocomotionArchetype.AnguilliformUndulation),
                _ => Params
            };
            ModuleEffectiveFrequencies[i] = ModuleParams[i].BaseFrequency;
        }

        // Limb table: entry m describes muscle m (the gaits index it by muscle). Ranks are the
        // muscles' nose-to-tail order along the heading, spread evenly over [0, 1].
        _limbCount = Math.Min(agent.Muscles.Count, MaxLimbBranches);
        Vector2D head = agent.GetHeadPosition();
        Vector2D forward = agent.GetForwardDirection();
        Vector2D centroid = agent.GetCentroid();
        var assignments = agent.LimbDetector.Assignments;
        Span<double> behindHead = stackalloc double[_limbCount];
        for (int m = 0; m < _limbCount; m++)
        {
            var muscle = agent.Muscles[m];
            behindHead[m] = -Vector2D.Dot((muscle.JointA.Position + muscle.JointB.Position) * 0.5 - head, forward);
            // The joint nearer the centroid is the limb's root, the other its distal tip.
            bool aIsRoot = (muscle.JointA.Position - centroid).LengthSquared <= (muscle.JointB.Position - centroid).LengthSquared;
            _limbs[m] = new LimbBranchInfo
            {
                LimbId = m,
                Side = Math.Sign(assignments[m].LateralMultiplier),
                RootJointIndex = aIsRoot ? muscle.JointA.Id : muscle.JointB.Id,
                TipJointIndex = aIsRoot ? muscle.JointB.Id : muscle.JointA.Id,
                PrimaryMuscleIndex = m
            };
        }

        for (int m = 0; m < _limbCount; m++)
        {
            int ahead = 0;
            for (int j = 0; j < _limbCount; j++)
            {
                // Ties keep muscle order, so every limb gets its own rank.
                if (behindHead[j] < behindHead[m] || (behindHead[j] == behindHead[m] && j < m)) ahead++;
            }
            _limbs[m].RostroCaudalRank = _limbCount > 1 ? (double)ahead / (_limbCount - 1) : 0.0;
        }
    }

    /// <summary>
    /// Versão multi-oscilador de UpdateCPG: cada módulo avança a sua fase mestra com a sua própria
    /// frequência, puxada fracamente (InterModuleCouplingGain, acoplamento de Kuramoto) em direção às
    /// fases dos módulos vizinhos, e aciona apenas os seus músculos com a marcha do seu arquétipo,
    /// escalada pelo gating suavizado do módulo.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void UpdateHeterogeneousCPG(CreatureAgent agent, double steering, double tonicDrive, double dt, bool isUntangling)
    {
        var modules = agent.LimbDetector.Modules;
        int moduleCount = ModuleParams.Length;
        double calibratedTonic = Math.Clamp(tonicDrive, 0.35, 2.8);

        // 1. Phase steps are computed from the old phases of all modules before any is moved.
        Span<double> phaseAdvance = stackalloc double[moduleCount];
        for (int i = 0; i < moduleCount; i++)
        {
            ModuleEffectiveFrequencies[i] = ModuleParams[i].BaseFrequency * calibratedTonic;
            double advance = ModuleEffectiveFrequencies[i] * Math.PI * 2.0 * dt;
            // Untangling runs the rhythm backwards at 1.5 times speed, as in the single-phase path;
            // the coupling still pulls towards the neighbours.
            if (isUntangling) advance = -advance * 1.5;
            double pull = 0.0;
            if (i > 0) pull += Math.Sin(ModuleMasterPhases[i - 1] - ModuleMasterPhases[i]);
            if (i < moduleCount - 1) pull += Math.Sin(ModuleMasterPhases[i + 1] - ModuleMasterPhases[i]);
            phaseAdvance[i] = advance + InterModuleCouplingGain * pull * dt;
        }

        for (int i = 0; i < moduleCount; i++)
        {
            var p = ModuleParams[i];
            double phase = (ModuleMasterPhases[i] + phaseAdvance[i]) % (Math.PI * 2.0);
            if (phase < 0.0) phase += Math.PI * 2.0;
            ModuleMasterPhases[i] = phase;

            // Same power/recovery split of the cycle as the single-phase path.
            double powerStrokeDutyThreshold = p.PowerStrokeDutyCycle * Math.PI * 2.0;
            bool inPowerStroke = phase < powerStrokeDutyThreshold;
            ModuleStrokePhases[i] = inPowerStroke ? BiomechanicalStrokePhase.PowerStroke : BiomechanicalStrokePhase.RecoveryStroke;
            double strokePhase = inPowerStroke
                ? Math.PI * (phase / powerStrokeDutyThreshold)
                : Math.PI + Math.PI * ((phase - powerStrokeDutyThreshold) / (Math.PI * 2.0 - powerStrokeDutyThreshold));

            // 2. Module muscles: undulatory archetypes run a travelling wave on the raw phase
            // (ApplyAnguilliformGait), the others the bilateral stroke (ApplyBilateralRowingGait).
            bool undulatory = p.Archetype is LocomotionArchetype.AnguilliformUndulation or LocomotionArchetype.CarangiformFlap;
            double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, undulatory ? 0.65 : 0.45);
            double gating = i < agent.SmoothedModuleGating.Length ? agent.SmoothedModuleGating[i] : 1.0;
            double effectiveLag = p.TotalLongitudinalPhaseLag > 0.0 ? p.TotalLongitudinalPhaseLag : (Math.PI / 2.0);
            double frontalProtractionDrive = Math.Clamp(steering, -1.0, 1.0);
            int[] muscleIndices = modules[i].MuscleIndices;

            for (int k = 0; k < muscleIndices.Length; k++)
            {
                int m = muscleIndices[k];
                if (m >= agent.Muscles.Count || m >= agent.CPGOscillators.Length) continue;
                var muscle = agent.Muscles[m];
                // Rank along this module's own chain, as the detector lays out its phase offsets.
                double rostroCaudalFrac = (double)k / Math.Max(1, muscleIndices.Length - 1);

                double drive;
                if (undulatory)
                {
                    double envelope = 0.4 + 0.6 * Math.Pow(rostroCaudalFrac, Math.Max(1.0, p.TailAmplitudeGrowth));
                    double steerBias = steering * (1.0 - rostroCaudalFrac * 0.5);
                    FastMathLUT.SinCos(phase - rostroCaudalFrac * p.TotalLongitudinalPhaseLag, out var sinPhase, out _);
                    drive = (sinPhase * envelope + steerBias) * Math.Clamp(tonicDrive, 0.4, 2.0);
                }
                else
                {
                    int side = Math.Sign(agent.LimbDetector.Assignments[m].LateralMultiplier);
                    double phaseShift = side != 0 ? rostroCaudalFrac * effectiveLag : (3.0 * Math.PI / 4.0) + rostroCaudalFrac * Math.PI * 0.5;
                    FastMathLUT.SinCos(strokePhase - phaseShift, out var sinPhase, out var currentProtraction);
                    // Left (-1) gains with positive drive, right (+1) loses, within [0.15, 1.9].
                    double sideGain = side != 0 ? Math.Clamp(1.0 - side * frontalProtractionDrive * 0.85, 0.15, 1.9) : 1.0;
                    drive = (-currentProtraction * sideGain + sinPhase * 0.25 + side * frontalProtractionDrive * 0.3) * Math.Clamp(tonicDrive, 0.5, 2.5);
                }

                agent.CPGOscillators[m].Update(dt);
                // A closed gate (0) lets the module's signal decay towards rest.
                double cpgRaw = Math.Clamp(drive, -1.0, 1.0) * gating;
                muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + cpgRaw * adaptiveCpgWeight, -1.0, 1.0);
            }
        }

        // The body-wide readouts follow module 0, so the hydrodynamics step (which reads
        // CurrentStrokePhase) keeps a live stroke phase.
        MasterPhase = ModuleMasterPhases[0];
        EffectiveFrequency = ModuleEffectiveFrequencies[0];
        CurrentStrokePhase = ModuleStrokePhases[0];
    }
}

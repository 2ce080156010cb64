using System;
using System.Runtime.CompilerServices;
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.NeuralMotor;

/// <summary>
/// Controlador Central Puro Multimorfológico (Gerador de Padrão Central CPG genérico).
/// Mapeia dinamicamente a fase mestre (master phase) diretamente para sinais ativos das células musculares do esqueleto
/// usando as equações fisiológicas independentes de cada arquétipo.
/// </summary>
public sealed partial class ArchetypeCPGController
{
    /// <summary>Arquétipo de locomoção ativo e parâmetros cinemáticos fisiológicos.</summary>
    public ArchetypeKinematicParams Params { get; private set; }
    /// <summary>
    /// Archetype is taken from Params, so replacing Params changes the gait used by UpdateCPG.
    /// </summary>
    public LocomotionArchetype Archetype => Params.Archetype;

    /// <summary>Fase biomecânica instantânea (Thrust, Feathering automático, Recovery).</summary>
    public BiomechanicalStrokePhase CurrentStrokePhase { get; private set; }

    /// <summary>Fase mestre rítmica [0, 2π).</summary>
    public double MasterPhase { get; private set; } = 0.0;

    // Métricas de monitoramento explorativo multimorfológico
    public double PreviousCavityArea { get; set; }
    public double CurrentCavityArea { get; set; }
    public double CurrentThrustForce { get; set; }
    public double EffectiveFrequency { get; private set; } = 1.5;

    // ── Generalização Limb-Guided Multi-Oscillator ────────────────────────
    /// <summary>Array de parâmetros cinemáticos físicos por módulo de fusão autônomo.</summary>
    public ArchetypeKinematicParams[] ModuleParams { get; private set; } = Array.Empty<ArchetypeKinematicParams>();
    /// <summary>Array de fases mestras independentes por módulo de fusão autônomo.</summary>
    public double[] ModuleMasterPhases { get; private set; } = Array.Empty<double>();
    /// <summary>Array de frequências efetivas por módulo de fusão autônomo.</summary>
    public double[] ModuleEffectiveFrequencies { get; private set; } = Array.Empty<double>();
    /// <summary>Array de fases de assimetria biomecânica por módulo autônomo.</summary>
    public BiomechanicalStrokePhase[] ModuleStrokePhases { get; private set; } = Array.Empty<BiomechanicalStrokePhase>();
    /// <summary>Ganho de acoplamento fraco lateral de sincronização interosciladora.</summary>
    public double InterModuleCouplingGain { get; set; } = 0.35;

    public const int MaxLimbBranches = 16;
    private int _limbCount;
    private double _leadAngle;
    /// <summary>
    /// This is a fixed-size buffer; only the first _limbCount entries are valid, and muscles at or
    /// beyond that index fall back to index-based ranks.
    /// </summary>
    private readonly LimbBranchInfo[] _limbs = new LimbBranchInfo[MaxLimbBranches];

    public ArchetypeCPGController()
    {
        Params = ArchetypeClassifier.GetDefaultParams(LocomotionArchetype.CarangiformFlap);
    }

    /// <summary>
    /// Avança a fase interna do CPG, determinando o envelope rítmico da contração dos músculos do organismo.
    /// Totalmente desacoplado de steering direcional artificial ou forçamento posicional de centroide.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public void UpdateCPG(CreatureAgent agent, double steering, double tonicDrive, double dt, bool isUntangling = false)
    {
        // Dead creatures or bodies with no muscles leave the phase frozen.
        if (!agent.IsAlive || agent.Muscles.Count == 0) return;

        // Dispatcher de Generalização Multi-Oscilador para corpos anisométricos/heterogêneos
        if ((agent.LimbDetector?.IsHeterogeneousMorphology ?? false) && ModuleParams.Length >= 2)
        {
            // The heterogeneous path needs at least two modules. Otherwise the single master phase
            // below drives the whole body.
            UpdateHeterogeneousCPG(agent, steering, tonicDrive, dt, isUntangling);
            return;
        }

        // 1. AVALIAÇÃO DE FREQUÊNCIA EFETIVA DE CARGA (TONIC DRIVE HOMEOSTÁTICO)
        double calibratedTonic = System.Math.Clamp(tonicDrive, 0.35, 2.8);
        // Example: a base frequency of 1.2 with a tonic drive of 5 is clamped to 2.8, giving 3.36
        // Hz.
        EffectiveFrequency = Params.BaseFrequency * calibratedTonic;

        // 2. AVANÇA FASE MESTRA
        double phaseAdvance = EffectiveFrequency * System.Math.PI * 2.0 * dt;
        // Untangling runs the phase backwards at 1.5 times speed.
        if (isUntangling) phaseAdvance = -phaseAdvance * 1.5;
        // The C# % operator keeps the sign of the dividend, so a backward step can go negative and
        // is wrapped on the next line.
        MasterPhase = (MasterPhase + phaseAdvance) % (System.Math.PI * 2.0);
        if (MasterPhase < 0.0) MasterPhase += (System.Math.PI * 2.0);

        // Determinar o estágio temporal biomecânico (Protração/Power Stroke vs Retração/Recovery Stroke)
        double powerStrokeDutyThreshold = Params.PowerStrokeDutyCycle * System.Math.PI * 2.0;
        if (MasterPhase < powerStrokeDutyThreshold)
        {
            CurrentStrokePhase = BiomechanicalStrokePhase.PowerStroke;
        }
        else
        {
            CurrentStrokePhase = BiomechanicalStrokePhase.RecoveryStroke;
        }

        // Projetar a fase mestre rítmica no eixo de protração tencional rostrocaudal do musculoesquelético
        double strokePhase;
        if (MasterPhase < powerStrokeDutyThreshold)
        {
            // The power stroke is stretched over [0, π) and recovery over [π, 2π). Example: a duty
            // cycle of 0.3 maps a master phase of 0.3π to a stroke phase of π/2.
            strokePhase = System.Math.PI * (MasterPhase / System.Math.Max(0.00001, powerStrokeDutyThreshold));
        }
        else
        {
            double recoveryDuration = (System.Math.PI * 2.0) - powerStrokeDutyThreshold;
            // The 0.00001 floor avoids dividing by zero when the duty cycle is 0 or 1.
            strokePhase = System.Math.PI + System.Math.PI * ((MasterPhase - powerStrokeDutyThreshold) / System.Math.Max(0.00001, recoveryDuration));
        }

        // 3. DISTRIBUIÇÃO FÍSICA DOS PADRÕES DE ONDA DIRETAMENTE PARA AS CÉLULAS MUSCULARES DO DNA
        switch (Archetype)
        {
            case LocomotionArchetype.RadialBellPulsation:
                ApplyRadialBellGait(agent, strokePhase, tonicDrive, steering, dt);
                break;

            case LocomotionArchetype.SiphonJetBurst:
                ApplySiphonJetGait(agent, strokePhase, tonicDrive, steering, dt);
                break;

            case LocomotionArchetype.AnguilliformUndulation:
                // The undulatory gaits use the raw master phase because their waves are not split
                // into stroke phases.
                ApplyAnguilliformGait(agent, MasterPhase, tonicDrive, steering, dt);
                break;

            case LocomotionArchetype.CarangiformFlap:
                ApplyCarangiformGait(agent, MasterPhase, tonicDrive, steering, dt);
                break;

            case LocomotionArchetype.BilateralRowing:
                ApplyBilateralRowingGait(agent, strokePhase, tonicDrive, steering, dt);
                break;

            case LocomotionArchetype.AmoeboidPeristalticWave:
                ApplyAmoeboidGait(agent, strokePhase, tonicDrive, steering, dt);
                break;

            default:
                ApplyCarangiformGait(agent, MasterPhase, tonicDrive, steering, dt);
                break;
        }
    }

    /// <summary>
    /// Calcula peso adaptativo do CPG para monitoramento interno de throughput sem gradientes locomotivos artificiais.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double ComputeAdaptiveCpgWeight(CreatureAgent agent, double defaultCpgWeight)
    {
        // Peso fixo do CPG (sem rampas forçadas por tempo de geração)
        bool gaitLocked = HierarchicalMotorControl.ShouldLockGait(agent.TotalForwardThrust / (agent.Metabolism.TotalMechanicalWork + 1.0));
        
        if (!gaitLocked)
        {
            // Enquanto a marcha não estiver travada, o CPG deve guiar a postura e deslocamento
            // com peso elevado para sobrepor a reatividade contínua das células alostáticas reflexas.
            double balancedCpgWeight = defaultCpgWeight >= 0.6 ? 0.8 : Math.Min(0.55, defaultCpgWeight + 0.1);
            // While the gait is not locked the weight is raised but never lowered. Example: a
            // default of 0.45 becomes 0.55, and 0.65 becomes 0.8.
            return Math.Max(defaultCpgWeight, balancedCpgWeight);
        }

        return defaultCpgWeight;
    }

    /// <summary>Coordenação rostro-caudal/lateral coletiva bell muscular (hidrozoários).</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplyRadialBellGait(CreatureAgent agent, double strokePhase, double tonicDrive, double steering, double dt)
    {
        double currentProtraction, cosProtraction;
        FastMathLUT.SinCos(strokePhase, out currentProtraction, out cosProtraction);
        // The drive is positive only for stroke phases in (π/2, 3π/2).
        double generatorDrive = -cosProtraction;
        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.45);

        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            // Muscles without an oscillator are skipped and keep their previous signal.
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            double moduLat = 1.0;
            if (Math.Abs(steering) > 0.05)
            {
                // A cosine gradient around the muscle index lets steering strengthen one side of
                // the bell and weaken the other.
                double gradient = Math.Cos((double)m / agent.Muscles.Count * Math.PI * 2.0);
                moduLat = Math.Clamp(1.0 + gradient * steering * 0.6, 0.2, 1.8);
            }
            // Metachrony costal morfológico de estímulo: condicional de fase contrátil bidimensional
            double cpgRaw = generatorDrive > 0.0 ? Math.Clamp(generatorDrive * moduLat * tonicDrive, -1.0, 1.0) : -0.15;
            osc.Update(dt);
            // The CPG output is blended with the current signal rather than replacing it, so other
            // controllers' input decays gradually.
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + cpgRaw * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>Coordenação rostro-caudal em pulsos rítmicos de sucção (caixas de jato hidrostatical).</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplySiphonJetGait(CreatureAgent agent, double strokePhase, double tonicDrive, double steering, double dt)
    {
        // Seno da protração define a descarga do jato.
        double discharge, sinStroke, cosProtraction;
        FastMathLUT.SinCos(strokePhase, out sinStroke, out cosProtraction);
        discharge = Math.Max(0.0, sinStroke);
        // The 2.5 power sharpens the peak. Example: 0.5 becomes about 0.177, which is below the
        // 0.1 threshold only for smaller values.
        discharge = Math.Pow(discharge, 2.5); // Amplifica o pico de ejeção do torso

        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.45);

        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            double moduLat = 1.0;
            if (Math.Abs(steering) > 0.05)
            {
                double grad = (double)m / agent.Muscles.Count * Math.PI * 2.0;
                moduLat = Math.Clamp(1.0 + Math.Sin(grad) * steering * 0.7, 0.2, 1.8);
            }
            // Jatos modulados lateralmente pelo steering
            double cpgRaw = discharge > 0.1 ? Math.Clamp(discharge * moduLat * tonicDrive, -1.0, 1.0) : -0.2;
            osc.Update(dt);
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + cpgRaw * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>Ondulação propulsiva lateral progressiva para ventre verticalizado (eixo X denso) e planificado (eixo Y).</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplyAnguilliformGait(CreatureAgent agent, double masterPhase, double tonicDrive, double steering, double dt)
    {
        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.65);
        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            // The rank falls back to the muscle index over count - 1. The Max(1, …) keeps a single
            // muscle from dividing by zero.
            double rostroCaudalFrac = m < _limbCount ? _limbs[m].RostroCaudalRank : (double)m / Math.Max(1, agent.Muscles.Count - 1);
            double phaseLag = rostroCaudalFrac * Params.TotalLongitudinalPhaseLag;
            
            // TAIL AMPLITUDE GROWTH: envelope de propulsão cumulativa morfológica
            double envelope = 0.4 + 0.6 * Math.Pow(rostroCaudalFrac, Math.Max(1.0, Params.TailAmplitudeGrowth));

            // Mesclagem dinâmica de viés rotatório lateral modulado pelo arco biomecânico (Eixo X vs Eixo Y)
            double steerBias = steering * (1.0 - rostroCaudalFrac * 0.5);
            FastMathLUT.SinCos(masterPhase - phaseLag, out var sinPhase, out _);
            double generatorDrive = Math.Clamp((sinPhase * envelope + steerBias) * Math.Clamp(tonicDrive, 0.4, 2.0), -1.0, 1.0);
            osc.Update(dt);
            // Blending de overlay com decaimento morfológico em 0
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + generatorDrive * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>Ondulação caudal propulsiva com amplitude crescente nos peixes (BCF).</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplyCarangiformGait(CreatureAgent agent, double masterPhase, double tonicDrive, double steering, double dt)
    {
        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.4);
        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            double rostroCaudalFrac = m < _limbCount ? _limbs[m].RostroCaudalRank : (double)m / Math.Max(1, agent.Muscles.Count - 1);
            // Crescimento multiplicativo elástico do envelope caudal para propulsão superior (PeakCurvature)
            double envelope = Math.Pow(rostroCaudalFrac, 1.5);
            double phaseLag = rostroCaudalFrac * Params.TotalLongitudinalPhaseLag;
            FastMathLUT.SinCos(masterPhase - phaseLag, out var sinPhase, out _);
            double steerBias = steering * 0.6;
            double rawDrive = Math.Clamp((sinPhase * envelope + steerBias) * Math.Clamp(tonicDrive, 0.4, 2.2), -1.0, 1.0);
            osc.Update(dt);
            // Blending de overlay com decaimento morfológico em 0
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + rawDrive * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>Protração/Retração bilateral alternada por lados opostos de remos limbs morfológicos (Daphnia paradoxical).</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplyBilateralRowingGait(CreatureAgent agent, double strokePhase, double tonicDrive, double steering, double dt)
    {
        int leftEffectors = 0, rightEffectors = 0;
        for (int i = 0; i < _limbCount && i < agent.Muscles.Count; i++)
        {
            var muscle = agent.Muscles[i];
            if (!muscle.IsActive || muscle.JointA.IsIsolated || muscle.JointB.IsIsolated) continue;
            if (_limbs[i].Side < 0) leftEffectors++;
            else if (_limbs[i].Side > 0) rightEffectors++;
        }

        double lateralBias = 0.0;
        // When all effective limbs are on one side, a bias of ±0.45 steers against the missing
        // side.
        if (leftEffectors > 0 && rightEffectors == 0) lateralBias = -0.45;
        else if (rightEffectors > 0 && leftEffectors == 0) lateralBias = 0.45;

        double frontalProtractionDrive = Math.Clamp(steering + lateralBias, -1.0, 1.0);
        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.45);

        // A non-positive lag falls back to π/2 so the paired limbs do not all fire in phase.
        double effectiveLag = Params.TotalLongitudinalPhaseLag > 0.0 ? Params.TotalLongitudinalPhaseLag : (Math.PI / 2.0);
        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            int side = m < _limbCount ? _limbs[m].Side : 0;
            double rostroCaudalFrac = m < _limbCount ? _limbs[m].RostroCaudalRank : (double)m / Math.Max(1, agent.Muscles.Count - 1);
            double phaseShift;
            if (side != 0)
            {
                phaseShift = rostroCaudalFrac * effectiveLag;
            }
            else
            {
                // Axial muscles are offset by at least 3π/4 from the limbs.
                phaseShift = (3.0 * Math.PI / 4.0) + rostroCaudalFrac * Math.PI * 0.5;
            }
            FastMathLUT.SinCos(strokePhase - phaseShift, out var sinPhase, out var currentProtraction);
            
            double sideGain = 1.0;
            // Left and right gains move in opposite directions with the drive and are kept within
            // [0.15, 1.9].
            if (side < 0) sideGain = Math.Clamp(1.0 + frontalProtractionDrive * 0.85, 0.15, 1.9);
            else if (side > 0) sideGain = Math.Clamp(1.0 - frontalProtractionDrive * 0.85, 0.15, 1.9);

            double modulatedDrive = Math.Clamp((-currentProtraction * sideGain + sinPhase * 0.25 + side * frontalProtractionDrive * 0.3) * Math.Clamp(tonicDrive, 0.5, 2.5), -1.0, 1.0);
            osc.Update(dt);
            // Blending de overlay com decaimento morfológico em 0
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + modulatedDrive * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>Onda peristáltica de transporte de massa epitelial amoeboide.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private void ApplyAmoeboidGait(CreatureAgent agent, double strokePhase, double tonicDrive, double steering, double dt)
    {
        // Dispara o avanço peristáltico seguindo a bússola externa alvo
        double targetRelAngle = WrapToPi(steering * (3.0 * Math.PI / 4.0) - _leadAngle);
        double maxTurnRate = 1.35; // rad/s
        // The lead angle turns toward the target at no more than 1.35 rad/s. Example: with dt =
        // 0.016 that is about 0.0216 rad per frame.
        _leadAngle = WrapToPi(_leadAngle + Math.Clamp(targetRelAngle, -maxTurnRate * dt, maxTurnRate * dt));

        Vector2D centroid = agent.GetCentroid();
        Vector2D bodyFwd = agent.GetForwardDirection();
        double bodyHeading = Math.Atan2(bodyFwd.Y, bodyFwd.X);

        double adaptiveCpgWeight = ComputeAdaptiveCpgWeight(agent, 0.35);
        for (int m = 0; m < agent.Muscles.Count; m++)
        {
            if (m >= agent.CPGOscillators.Length) continue;
            var muscle = agent.Muscles[m];
            var osc = agent.CPGOscillators[m];

            double d1 = (muscle.JointA.Position - centroid).LengthSquared;
            double d2 = (muscle.JointB.Position - centroid).LengthSquared;
            // The joint farther from the centroid sets the muscle's outward direction.
            Vector2D anchor = (d1 >= d2 ? muscle.JointA.Position : muscle.JointB.Position) - centroid;
            double anchorAngle = Math.Atan2(anchor.Y, anchor.X);
            
            double relativeAngle = WrapToPi(WrapToPi(anchorAngle - bodyHeading) - _leadAngle);
            double cosRel = Math.Cos(relativeAngle);
            // Vetores na direção frontal (cos > 0) disparam pseudopódio; para trás (cos < 0) relaxam
            double tonicStimulusProtraction = 0.5 * (1.0 - cosRel) * Math.PI;

            FastMathLUT.SinCos(strokePhase - tonicStimulusProtraction, out _, out var currentProtraction);

            // Retração basal passiva proporcional à orientação relativa
            double passiveRetraction = -cosRel * 0.45;
            
            double sidePhaseModifier = Math.Clamp(1.0 + Math.Sin(relativeAngle) * steering * 0.45, 0.2, 1.8);
            
            double rawProtractionDrive = (currentProtraction * 0.65 + passiveRetraction * 0.35) * sidePhaseModifier;
            double clampedTonic = Math.Clamp(tonicDrive, 0.4, 1.5);
            // Positive drive is capped at 0.45; otherwise there is a constant slight relaxation of
            // -0.1.
            double rawDrive = rawProtractionDrive > 0.0 ? Math.Clamp(rawProtractionDrive * clampedTonic * 0.45, -0.15, 0.45) : -0.1;

            osc.Update(dt);
            // Blending de overlay com decaimento morfológico em 0
            muscle.NeuralSignal = Math.Clamp(muscle.NeuralSignal * (1.0 - adaptiveCpgWeight) + rawDrive * adaptiveCpgWeight, -1.0, 1.0);
        }
    }

    /// <summary>
    /// The loops assume finite input; an infinite angle would never leave them.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double WrapToPi(double angle)
    {
        while (angle > Math.PI) angle -= 2.0 * Math.PI;
        while (angle < -Math.PI) angle += 2.0 * Math.PI;
        return angle;
    }

    public void Reset()
    {
        MasterPhase = 0.0;
        CurrentStrokePhase = BiomechanicalStrokePhase.PowerStroke;
        PreviousCavityArea = 0.0;
        CurrentCavityArea = 0.0;
        CurrentThrustForce = 0.0;
        // Module phase arrays and limb data are not cleared here.
        _leadAngle = 0.0;
    }
}

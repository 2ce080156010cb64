using System;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// Controlador Anti-Looping que detecta órbitas mecânicas.
/// Se detectar que o agente está movimentando-se em loops sem avançar no espaço (Stall Ratio alto),
/// injeta ruído de Ornstein-Uhlenbeck (Babbling Motor) para escapar de atratores limites e colapso rítmico.
/// </summary>
public sealed class AntiLoopingController
{
    // Janela de detecção
    private double _windowTimer;
    /// <summary>
    /// Position and work are snapshotted at the start of each window; Update compares against them
    /// once the window closes.
    /// </summary>
    private Vector2D _lastSnapshotPosition;
    private double _lastSnapshotWork;

    // Ruído de babbling
    public readonly OrnsteinUhlenbeckNoise BabbleNoise = new(theta: 1.1, sigma: 0.65);
    
    public bool IsBabblingActive { get; private set; }
    public double BabbleTimeRemaining { get; private set; }
    public double CurrentStallRatio { get; private set; }
    public BabblingMode CurrentMode { get; private set; }

    public AntiLoopingController()
    {
        _lastSnapshotPosition = Vector2D.Zero;
        _lastSnapshotWork = 0.0;
        _windowTimer = 0.0;
        CurrentStallRatio = 0.0;
        IsBabblingActive = false;
        BabbleTimeRemaining = 0.0;
        CurrentMode = BabblingMode.None;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public void Update(CreatureAgent agent, double dt, Random rng, SimulationConfig config)
    {
        Vector2D currentPos = agent.GetCentroid();
        // Work is read as a running total, so the per-window cost is the difference from the
        // snapshot.
        double currentWork = agent.Metabolism.TotalMechanicalWork;
        
        _windowTimer += dt;

        // Janela de 2 segundos para avaliação da trajetória
        if (_windowTimer >= 2.0)
        {
            double dist = Vector2D.Distance(_lastSnapshotPosition, currentPos);
            // A drop in the total, for example after a reset, is treated as zero work rather than
            // a negative amount.
            double deltaWork = Math.Max(0.0, currentWork - _lastSnapshotWork);
            
            // Stall ratio = work / (dist + 12)
            // Se o organismo gastou bastante energia mas não percorreu distância, o índice sobe.
            CurrentStallRatio = deltaWork / (dist + 12.0);
            
            double boredom = agent.LayeredBrain?.Neuromodulation.Boredom ?? 0.0;
            double damping = agent.LayeredBrain?.Neuromodulation.GetContentmentDamping() ?? 1.0;
            // With no brain, the chance is a flat 0.12 per window. Boredom raises it and
            // contentment damping scales it.
            double chance = (0.12 + boredom * 0.25) * damping;

            // Dispara ruído de babbling caso detecte estagnação ou os neuromoduladores indiquem tédio
            if ((deltaWork > 8.0 && dist < 35.0) || CurrentStallRatio > 0.85 || boredom > 0.70 || rng.NextDouble() < chance)
            {
                // A new trigger while babbling is already active restarts the duration and may
                // switch to a different mode.
                TriggerMotorBabbling(rng);
            }

            // Snapshots advance every window whether or not babbling fired, so each window is
            // judged on its own.
            _lastSnapshotPosition = currentPos;
            _lastSnapshotWork = currentWork;
            _windowTimer = 0.0;
        }

        // Se babbling está ativo, atualiza a duração e aplica o ruído
        if (IsBabblingActive)
        {
            BabbleTimeRemaining -= dt;
            // Forces are still applied on the frame when the remaining time reaches zero; the
            // babbling is cleared only after that.
            ApplyBabblingForces(agent, dt, rng, config);

            if (BabbleTimeRemaining <= 0.0)
            {
                IsBabblingActive = false;
                CurrentMode = BabblingMode.None;
            }
        }
    }

    private void TriggerMotorBabbling(Random rng)
    {
        IsBabblingActive = true;
        // The duration is uniform in [1.4, 3.0) seconds.
        BabbleTimeRemaining = 1.4 + rng.NextDouble() * 1.6;
        
        // Seleciona estocasticamente um modo biomecânico de quebra de órbita.
        CurrentMode = (BabblingMode)(rng.Next(4) + 1); // Seleciona entre Mode 1..4
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ApplyBabblingForces(CreatureAgent agent, double dt, Random rng, SimulationConfig config)
    {
        // Elapsed time is measured from the 3-second upper bound, so for shorter bursts it starts
        // above zero.
        double elapsed = 3.0 - BabbleTimeRemaining;
        // The noise is advanced every frame in every mode, even in modes that do not use it.
        double noise = BabbleNoise.Update(dt, rng);

        switch (CurrentMode)
        {
            case BabblingMode.MetachronalPhaseShift:
                // Quebra de fase desfasando ondulações rostro-caudais entre osciladores
                for (int i = 0; i < agent.CPGOscillators.Length && i < agent.Muscles.Count; i++)
                {
                    var osc = agent.CPGOscillators[i];
                    double breakShift = Math.Sin(elapsed * 6.2 + i * 0.95) * 0.85;
                    osc.Asymmetry = Math.Clamp(osc.Asymmetry + breakShift * 0.4, -1.5, 1.5);
                    // TonicDrive grows by 0.6 on every frame of this mode, up to the burst-mode
                    // drive of 2.4, and is not restored afterwards.
                    osc.TonicDrive = Math.Clamp(osc.TonicDrive + 0.6, 0.5, 2.4); // Eleva a amplitude de varredura ciliar
                }
                break;

            case BabblingMode.CaudalWhipStroke:
                // Estalo caudal: pulso síncrono em todos os músculos
                double pulse = Math.Sin(elapsed * 5.0) > 0.0 ? 0.95 : -0.4;
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    // Each frame blends the signal half and half with the pulse, so the muscles
                    // converge toward the pulse over a few frames.
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.5 + pulse * 0.5, -1.0, 1.0);
                }
                break;

            case BabblingMode.AlternatingLateralThrust:
                // Alternar contração lateral
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    // Even and odd muscles get opposite signs, which makes neighbouring muscles
                    // contract in antiphase.
                    double phaseSign = (i % 2 == 0) ? 1.0 : -1.0;
                    double lateralTorque = Math.Sin(elapsed * 7.0) * phaseSign * 0.8;
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.55 + lateralTorque * 0.45, -1.0, 1.0);
                }
                break;

            case BabblingMode.BurstEscapePulse:
                // Ejeção rápida
                for (int i = 0; i < agent.CPGOscillators.Length; i++)
                {
                    // These values are set outright rather than blended, and are not restored when
                    // babbling ends.
                    agent.CPGOscillators[i].TonicDrive = 2.4 + noise * 0.5;
                    agent.CPGOscillators[i].AmplitudeGain = 1.7;
                }
                break;
        }
    }

    public void Reset(Vector2D startPos)
    {
        _lastSnapshotPosition = startPos;
        _lastSnapshotWork = 0.0;
        _windowTimer = 0.0;
        CurrentStallRatio = 0.0;
        IsBabblingActive = false;
        BabbleTimeRemaining = 0.0;
        CurrentMode = BabblingMode.None;
        // The noise state is cleared too, so a reused creature does not inherit the previous
        // drift.
        BabbleNoise.Reset();
    }
}

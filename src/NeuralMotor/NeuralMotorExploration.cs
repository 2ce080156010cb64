using System;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// Structural motor experimentation engine.
/// Manages active probing gaits, temporally correlated OU actuation noise,
/// and thrust-directed reward accumulation.
/// </summary>
public sealed class NeuralMotorExploration
{
    /// <summary>
    /// One noise process per muscle, indexed like agent.Muscles; the constructor's muscleCount must
    /// be at least the muscle count or the injection loop overruns this array.
    /// </summary>
    public readonly OrnsteinUhlenbeckNoise[] MuscleNoises;
    public readonly OrnsteinUhlenbeckNoise TonicNoise = new(0.9, 0.45, 0.0);
    public readonly OrnsteinUhlenbeckNoise SteeringNoise = new(0.8, 0.5, 0.0);

    public bool IsExperimenting { get; private set; }
    public double ExperimentTimer { get; private set; }
    public MotorExperimentStrategy CurrentStrategy { get; private set; }
    public double SuccessfulThrustSeconds { get; private set; }
    public int TotalExperimentsInitiated { get; private set; }

    private double _snapshotTimer = 0;
    private Vector2D _positionSnapshot = Vector2D.Zero;
    private double _workSnapshot = 0;

    // Instant actuation metrics (for emotional state & reward tracking)
    public double InstantaneousThrustEfficiency { get; private set; } = 0; // forward share of centroid speed
    public double AverageMuscleStrain { get; private set; } = 0;     // deviation from rest lengths

    /// <summary>
    /// Muscle count is fixed here; an agent that gains muscles later indexes past MuscleNoises.
    /// </summary>
    public NeuralMotorExploration(int muscleCount)
    {
        MuscleNoises = new OrnsteinUhlenbeckNoise[muscleCount];
        for (int i = 0; i < muscleCount; i++)
        {
            MuscleNoises[i] = new OrnsteinUhlenbeckNoise(0.85, 0.35, 0.0);
        }
    }

    /// <summary>
    /// Evaluates kinematic velocity traces to schedule exploratory gait experiments,
    /// triggers motor exploration episodes, and updates strain/efficiency metrics.
    /// </summary>
    public void ApplyExplorationStimuli(CreatureAgent agent, double dt, Config.SimulationConfig config, Random rng)
    {
        if (!agent.IsAlive) return;

        // 1. Measure instantaneous net forward thrust efficiency and muscle strain
        Vector2D centroid = agent.GetCentroid();
        Vector2D velocity = agent.GetCentroidVelocity();
        Vector2D forward = agent.GetForwardDirection();
        double netForwardVel = Vector2D.Dot(velocity, forward);

        // Snapshot periodically to evaluate net forward progress
        _snapshotTimer += dt;
        // Progress is judged over 2-second windows rather than per frame, so single-step jitter
        // cannot trigger experiments.
        if (_snapshotTimer >= 2.0)
        {
            double displacement = Vector2D.Distance(_positionSnapshot, centroid);
            double workDelta = agent.Metabolism.TotalMechanicalWork - _workSnapshot;

            // Scheduling exploration: when locomotion efficiency is low, work is high but displacement is low,
            // OR at random stochastic intervals (epsilon-greedy probe)
            double stallProbeProbability = 0.18 * (1.0 - 0.6 * Math.Clamp(InstantaneousThrustEfficiency, 0, 1));
            // Uses the efficiency left over from the previous step, since it is only recomputed at
            // the end of this method.
            if ((workDelta > 15.0 && displacement < 45.0) || rng.NextDouble() < stallProbeProbability)
            {
                InitiateMotorExperiment(rng);
            }

            // Snapshots are refreshed every window whether or not an experiment started, so the
            // next window measures only its own work and travel.
            _positionSnapshot = centroid;
            _workSnapshot = agent.Metabolism.TotalMechanicalWork;
            _snapshotTimer = 0.0;
        }

        // 2. Update structured probing experiment trial
        if (IsExperimenting)
        {
            ExperimentTimer -= dt;
            ApplyExperimentalGait(agent, dt, rng);

            // Boost exploration reward if net forward velocity increases during trial
            if (netForwardVel > 14.0)
            {
                // Accumulates seconds spent above 14 forward speed; it is never reset by a new
                // experiment, only by Reset.
                SuccessfulThrustSeconds += dt;
            }

            if (ExperimentTimer <= 0.0)
            {
                IsExperimenting = false;
            }
        }

        // 3. Add stochastic OU actuation noise natively inside CPG activations
        double currentTonicNoise = TonicNoise.Update(dt, rng) * config.MotorNoiseIntensity;
        double currentSteerNoise = SteeringNoise.Update(dt, rng) * config.MotorNoiseIntensity;

        // Inject into oscillators dynamically
        for (int i = 0; i < agent.CPGOscillators.Length && i < agent.Muscles.Count; i++)
        {
            var osc = agent.CPGOscillators[i];
            // Noise is added to the stored TonicDrive each step, so it drifts as a random walk
            // with a floor of 0.1 rather than wobbling about a base value.
            osc.TonicDrive = Math.Max(0.1, osc.TonicDrive + currentTonicNoise * 0.4);
            osc.Asymmetry = Math.Clamp(osc.Asymmetry + currentSteerNoise * 0.3, -1.0, 1.0);

            // Muscle noise is scaled to 35% of the configured intensity so per-muscle jitter stays
            // weaker than the shared tonic and steering drift.
            double muscleNoise = MuscleNoises[i].Update(dt, rng) * (config.MotorNoiseIntensity * 0.35);
            agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal + muscleNoise, -1.0, 1.0);
        }

        // 4. Measure Muscle Strain metric (deviation from rest length, normalized)
        double totalStrain = 0.0;
        for (int i = 0; i < agent.Muscles.Count; i++)
        {
            var m = agent.Muscles[i];
            // RestLength is floored at 1 so very short or zero-length muscles do not blow the
            // ratio up.
            double strain = Math.Abs(m.GetCurrentLength() - m.RestLength) / Math.Max(1.0, m.RestLength);
            totalStrain += strain;
        }
        AverageMuscleStrain = agent.Muscles.Count > 0 ? totalStrain / agent.Muscles.Count : 0.0;

        // 5. Calculate instantaneous thrust efficiency (forward velocity relative to total centroid speed)
        InstantaneousThrustEfficiency = Math.Max(0.0, netForwardVel) / Math.Max(1.0, velocity.Length);
    }

    /// <summary>
    /// Initiates a structured motor gait experiment strategy:
    /// - Metachronal Wave
    /// - Synchronous Whip Thrust
    /// - Alternating Limb Flap
    /// - Burst and Glide
    /// </summary>
    private void InitiateMotorExperiment(Random rng)
    {
        IsExperimenting = true;
        TotalExperimentsInitiated++;
        // Trials run for 1.6 to 3.0 s; elapsed time in the gait is measured against the 3.0 upper
        // bound.
        ExperimentTimer = 1.6 + rng.NextDouble() * 1.4; // Trial lasts 1.6 - 3.0s
        // Next(4) picks among the four strategies, so the enum's first four values must stay the
        // ones handled in ApplyExperimentalGait.
        CurrentStrategy = (MotorExperimentStrategy)rng.Next(4);
    }

    private void ApplyExperimentalGait(CreatureAgent agent, double dt, Random rng)
    {
        // Elapsed starts above zero for trials shorter than 3 s, so each gait begins partway
        // through its cycle.
        double elapsed = 3.0 - ExperimentTimer;

        switch (CurrentStrategy)
        {
            case MotorExperimentStrategy.MetachronalWave:
                // Sweeping phase offset along long sagittal axis
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    double phase = Math.Sin(elapsed * 5.0 + i * 0.85);
                    // Blends 60% of the current signal with a sine whose phase shifts by 0.85 rad
                    // per muscle index, producing a wave travelling along the muscle order.
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.6 + phase * 0.4, -1.0, 1.0);
                }
                break;

            case MotorExperimentStrategy.SynchronousWhip:
                // Global synchronous contraction bursts
                double syncWave = Math.Sin(elapsed * 4.0) > 0.0 ? 0.85 : -0.35;
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.5 + syncWave * 0.5, -1.0, 1.0);
                }
                break;

            case MotorExperimentStrategy.AlternatingFlap:
                // Symmetric left/right opposite-phase probing
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    // Even and odd muscle indices are driven in opposite phase.
                    double side = (i % 2 == 0) ? 1.0 : -1.0;
                    double flap = Math.Sin(elapsed * 6.0) * side * 0.75;
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.6 + flap * 0.4, -1.0, 1.0);
                }
                break;

            case MotorExperimentStrategy.BurstAndGlide:
                // Short, high-torque explosive bursts followed by quiet kinetic gliding
                double pulse = (elapsed % 1.2 < 0.4) ? 1.0 : 0.0;
                for (int i = 0; i < agent.Muscles.Count; i++)
                {
                    agent.Muscles[i].NeuralSignal = Math.Clamp(agent.Muscles[i].NeuralSignal * 0.6 + pulse * 0.4, -1.0, 1.0);
                }
                break;
        }
    }

    /// <summary>
    /// Without a start position the first progress window measures distance from the origin and can
    /// wrongly look like large travel.
    /// </summary>
    public void Reset(Vector2D? initialPos = null)
    {
        TonicNoise.Reset();
        SteeringNoise.Reset();
        foreach (var noise in MuscleNoises) noise.Reset();

        IsExperimenting = false;
        ExperimentTimer = 0;
        _snapshotTimer = 0;
        _positionSnapshot = initialPos ?? Vector2D.Zero;
        _workSnapshot = 0;
        // CurrentStrategy and TotalExperimentsInitiated are kept across resets.
        SuccessfulThrustSeconds = 0;
    }
}

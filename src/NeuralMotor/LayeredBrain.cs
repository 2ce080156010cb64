using Evolution.Config;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.NeuralMotor;

/// <summary>
/// Integrated layered bio-robotic control stack: neuromodulation, competitive readout arbitration, dopaminergic plasticity.
/// </summary>
public sealed class LayeredBrain
{
    public readonly NeatNetwork Network;
    public NeuromodulationState Neuromodulation;
    public readonly DopaminergicPlasticity Plasticity;

    private readonly double[] _modulatedSensorsBuffer;
    private readonly double[] _predictedSensorsBuffer;
    /// <summary>
    /// Fixed size of the modulated sensor buffer; more sensors than this do not fit.
    /// </summary>
    public const int MaxSensorsWithPhase = 297;

    public LayeredBrain(NeatGenome genome, double learningRate = 0.045)
    {
        Network = new NeatNetwork(genome);
        Neuromodulation = default;
        // Traces are sized from the network built here, so one trace exists per fast connection.
        Plasticity = new DopaminergicPlasticity(Network.FastConnectionCount, learningRate);

        _modulatedSensorsBuffer = new double[MaxSensorsWithPhase];
        _predictedSensorsBuffer = new double[SensoryArray.SensorCount];
    }

    /// <summary>
    /// One brain step. The limbic layer is updated from the body and from how far the sensors moved
    /// since the last step; the sensors, weighted by the genome's attention gains, by hunger (food and
    /// prey bearings) and by fear (predator, substrate, pain, alarm), go with the CPG phase channels
    /// into the network, whose three leading outputs become drive, steering and amplitude. The
    /// strongest weighted drive picks the behaviour state, and dopamine then adjusts the weights.
    /// </summary>
    public BrainMotorCommand Process(CreatureAgent agent, ReadOnlySpan<double> sensors, double stallRatio, double dt, SimulationConfig config)
    {
        // The predicted buffer holds the previous reading, so the error is the mean change per sensor.
        int count = Math.Min(sensors.Length, _predictedSensorsBuffer.Length);
        double predictionError = 0.0;
        for (int i = 0; i < count; i++)
        {
            predictionError += Math.Abs(sensors[i] - _predictedSensorsBuffer[i]);
            _predictedSensorsBuffer[i] = sensors[i];
        }

        double forwardSpeed = Vector2D.Dot(agent.GetCentroidVelocity(), agent.GetForwardDirection());
        // Sensor 28 is the conspecific alarm pheromone.
        Neuromodulation.Update(agent.Metabolism.Energy, agent.Metabolism.MaxEnergy, forwardSpeed, agent.Metabolism.BiomassGainedThisTick,
            agent.LastDamageReceived, stallRatio, dt, predictionError / Math.Max(1, count), agent.Mouth.Type == MouthType.Carnivore, sensors[28]);

        double foodGain = Neuromodulation.GetFoodSensoryGain();
        double threatGain = Neuromodulation.GetThreatSensoryGain();
        for (int i = 0; i < count; i++)
        {
            double affect = i is >= 7 and <= 10 ? foodGain : i is 11 or 12 or 14 or 15 or 28 ? threatGain : 1.0;
            _modulatedSensorsBuffer[i] = sensors[i] * affect * agent.Genome.SensorAttentionGains[i];
        }
        agent.CPG.WritePhaseProprioception(_modulatedSensorsBuffer, count);
        Network.SetInputs(_modulatedSensorsBuffer);
        Network.Activate(config.ActivationSteepness);
        ReadOnlySpan<double> outputs = Network.GetOutputs();
        Plasticity.StepPlasticity(Network, Neuromodulation.Dopamine, dt, Neuromodulation.GetPlasticityGain(config.PlasticityGainMin, config.PlasticityGainMax));

        // Competing drives: food [7, 8], prey [9, 10], predator [11, 12], receptive mate [39, 40] while receptive [18].
        var state = AgentBehaviorState.Foraging;
        double best = Drive(7, 8);
        if (Drive(9, 10) > best) { state = AgentBehaviorState.Hunting; best = Drive(9, 10); }
        double courtship = Drive(39, 40) * _modulatedSensorsBuffer[18] * config.CourtshipPriorityBonus;
        if (courtship > best) { state = AgentBehaviorState.Courtship; best = courtship; }
        if (Drive(11, 12) > best) state = AgentBehaviorState.Evading;

        // Outputs are tanh (-1..1); an evading creature swims at full drive.
        return new BrainMotorCommand
        {
            TonicDrive = state == AgentBehaviorState.Evading ? 1.0 : (outputs[0] + 1.0) * 0.5,
            Steering = outputs[1],
            Amplitude = Math.Clamp((1.0 + outputs[2]) * Neuromodulation.GetAggressionGain(), 0.0, 2.0),
            SuggestedState = state
        };

        double Drive(int a, int b) => Math.Abs(_modulatedSensorsBuffer[a]) + Math.Abs(_modulatedSensorsBuffer[b]);
    }

    public void Reset()
    {
        Network.ResetState();
        Neuromodulation.Reset();
        Plasticity.ResetTraces();
        // Only the predicted buffer is cleared; the modulated buffer is left as is.
        System.Array.Clear(_predictedSensorsBuffer, 0, _predictedSensorsBuffer.Length);
    }
}

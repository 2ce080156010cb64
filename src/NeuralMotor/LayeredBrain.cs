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
        _predictedSensorsBuffer = new double[41];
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

/*
 * Applies reward-gated Hebbian learning. On each step, every shared connection's trace decays
 * exponentially and then adds the product of pre- and post-synaptic activity. The weight then
 * moves by learning rate × dopamine × gain × dt × the connection's plasticity coefficient × trace,
 * clamped to ±max weight. ResetTraces zeroes all traces.
 */
using System;

namespace Evolution.NeuralMotor;

/// <summary>
/// Prediction-error gated, eligibility-trace dopaminergic learning.
/// </summary>
public sealed class DopaminergicPlasticity
{
    private readonly double[] _eligibilityTraces;
    private readonly double _learningRate;
    private readonly double _traceDecayTau;
    private readonly double _maxWeightMagnitude;

    public DopaminergicPlasticity(int connectionCount, double learningRate = 0.045, double traceDecayTau = 0.85, double maxWeight = 4.0)
    {
        _eligibilityTraces = new double[connectionCount];
        _learningRate = learningRate;
        // The 0.05 floor keeps -dt/tau finite and bounded when a zero or tiny tau is passed.
        _traceDecayTau = Math.Max(0.05, traceDecayTau);
        _maxWeightMagnitude = maxWeight;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    public void StepPlasticity(NeatNetwork network, double dopamine, double dt, double plasticityGain = 1.0)
    {
        if (_eligibilityTraces.Length == 0) return;

        // With dt 0.1 and tau 0.85 this is about 0.889, so a trace keeps roughly 89% of its value
        // per step.
        double decayFactor = Math.Exp(-dt / _traceDecayTau);
        double modulationBase = _learningRate * dopamine * plasticityGain * dt;

        // Only indices present in both the network and the trace array are updated; any
        // connections beyond that are left untouched.
        int connCap = Math.Min(network.FastConnectionCount, _eligibilityTraces.Length);
        for (int c = 0; c < connCap; c++)
        {
            network.GetConnectionSignals(c, out double preNeural, out double postNeural, out double currentWeight, out double plasticityCoefficient);
            double hebbian = preNeural * postNeural;

            _eligibilityTraces[c] = _eligibilityTraces[c] * decayFactor + hebbian;

            // Dopamine sets the sign: negative dopamine moves the weight against the trace and
            // weakens correlated pairs.
            double weightDelta = modulationBase * plasticityCoefficient * _eligibilityTraces[c];
            double newWeight = Math.Clamp(currentWeight + weightDelta, -_maxWeightMagnitude, _maxWeightMagnitude);
            network.SetConnectionWeight(c, newWeight);
        }
    }

    public void ResetTraces()
    {
        Array.Clear(_eligibilityTraces, 0, _eligibilityTraces.Length);
    }
}

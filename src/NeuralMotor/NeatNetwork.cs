/*
 * Turns a NeatGenome into an array-based network that is stepped once per tick. The constructor
 * sorts nodes by Layer into index slots, keeps enabled connections whose end nodes exist, and
 * marks a connection recurrent when its source slot is not before its target. Callers SetInputs,
 * then Activate, then read GetOutputs. Recurrent links and the leaky update read the previous
 * tick's values from a snapshot taken at the start of Activate. The connection accessors expose
 * per-connection signals and let weights change on the network without touching the genome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evolution.NeuralMotor
{
    public sealed class NeatNetwork
    {
        public readonly int InputCount;
        public readonly int OutputCount;
        public readonly int TotalNodeCount;

        private readonly double[] _nodeValues;
        /// <summary>
        /// Snapshot of _nodeValues taken at the start of each Activate; recurrent connections and
        /// the leaky updates read from it.
        /// </summary>
        private readonly double[] _prevNodeValues;

        private struct FastConnection
        {
            public int InnovationNumber;
            public int InIndex;
            public int OutIndex;
            public double Weight;
            public bool IsRecurrent;
            public double PlasticityCoefficient;
        }

        private readonly NodeType[] _nodeTypes;
        private readonly ActivationType[] _nodeActivations;
        /// <summary>
        /// Per-node decay, read only for Memory nodes.
        /// </summary>
        private readonly double[] _memoryDecays;
        private readonly FastConnection[] _fastConnections;
        /// <summary>
        /// Connection indices sorted by target slot, so Activate can finish each node's sum before
        /// applying its activation.
        /// </summary>
        private readonly int[] _connOrder;

        private const double TimeConstantAlpha = 0.65; // Time-step hyperparameter for continuous-time RNNs

        public NeatNetwork(NeatGenome genome)
        {
            // OrderBy is stable, so nodes on equal layers keep genome order. SetInputs and
            // GetOutputs assume inputs and bias fill the first slots and outputs the last, which
            // holds when they sit on the lowest and highest layers.
            var sortedNodes = genome.Nodes.OrderBy(n => n.Layer).ToList();
            TotalNodeCount = sortedNodes.Count;
            _nodeValues = new double[TotalNodeCount];
            _prevNodeValues = new double[TotalNodeCount];
            _nodeTypes = new NodeType[TotalNodeCount];
            _nodeActivations = new ActivationType[TotalNodeCount];
            _memoryDecays = new double[TotalNodeCount];

            var idToIndex = new Dictionary<int, int>();
            int inputCount = 0, outputCount = 0;

            for (int i = 0; i < TotalNodeCount; i++)
            {
                var node = sortedNodes[i];
                idToIndex[node.Id] = i;
                _nodeTypes[i] = node.Type;
                _nodeActivations[i] = node.Activation;
                _memoryDecays[i] = node.MemoryDecay;

                if (node.Type is NodeType.Input or NodeType.Bias) inputCount++;
                else if (node.Type == NodeType.Output) outputCount++;
            }

            InputCount = inputCount;
            OutputCount = outputCount;

            // Drops disabled genes and genes that name a node absent from the genome.
            var activeConns = genome.Connections
                .Where(c => c.Enabled && idToIndex.ContainsKey(c.InNodeId) && idToIndex.ContainsKey(c.OutNodeId))
                .ToList();

            _fastConnections = new FastConnection[activeConns.Count];
            for (int i = 0; i < activeConns.Count; i++)
            {
                var conn = activeConns[i];
                int inIdx = idToIndex[conn.InNodeId];
                int outIdx = idToIndex[conn.OutNodeId];

                // Self-loops and links to an earlier or equal slot read last tick's value; for
                // example, a link from slot 5 to slot 3 is recurrent.
                bool isRecurrent = inIdx >= outIdx;

                _fastConnections[i] = new FastConnection
                {
                    InnovationNumber = conn.InnovationNumber,
                    InIndex = inIdx,
                    OutIndex = outIdx,
                    Weight = conn.Weight,
                    IsRecurrent = isRecurrent,
                    PlasticityCoefficient = conn.PlasticityCoefficient
                };
            }

            _connOrder = Enumerable.Range(0, _fastConnections.Length).OrderBy(k => _fastConnections[k].OutIndex).ToArray();
        }

        public void SetInputs(ReadOnlySpan<double> inputs)
        {
            // Extra input values are ignored, and missing ones leave earlier values in place. The
            // bias slot gets whatever the span holds.
            int count = Math.Min(InputCount, inputs.Length);
            for (int i = 0; i < count; i++)
            {
                _nodeValues[i] = inputs[i];
            }
        }

        public void Activate(double steepness = 4.9)
        {
            Array.Copy(_nodeValues, _prevNodeValues, TotalNodeCount);

            // Non-input nodes restart from zero each tick, while input slots keep what SetInputs
            // wrote.
            for (int i = InputCount; i < TotalNodeCount; i++)
            {
                _nodeValues[i] = 0;
            }

            int k = 0;
            // Connections that target input slots add onto the sensor values, with no activation
            // applied.
            for (; k < _connOrder.Length && _fastConnections[_connOrder[k]].OutIndex < InputCount; k++)
            {
                ref var c = ref _fastConnections[_connOrder[k]];
                double value = c.IsRecurrent ? _prevNodeValues[c.InIndex] : _nodeValues[c.InIndex];
                _nodeValues[c.OutIndex] += value * c.Weight;
            }

            for (int i = InputCount; i < TotalNodeCount; i++)
            {
                // Connections run grouped by target node, so a forward source is read only after
                // its own sum and activation are complete.
                for (; k < _connOrder.Length && _fastConnections[_connOrder[k]].OutIndex == i; k++)
                {
                    ref var c = ref _fastConnections[_connOrder[k]];
                    double value = c.IsRecurrent ? _prevNodeValues[c.InIndex] : _nodeValues[c.InIndex];
                    _nodeValues[i] += value * c.Weight;
                }

                double rawInput = _nodeValues[i];

                if (_nodeTypes[i] == NodeType.Memory)
                {
                    double decay = Math.Clamp(_memoryDecays[i], 0.0, 0.98);
                    // Memory blend: decay 0.9, previous 0.5 and raw 1.0 give 0.45 + 0.10 = 0.55.
                    // The raw input is not passed through an activation function.
                    _nodeValues[i] = _prevNodeValues[i] * decay + rawInput * (1.0 - decay);
                }
                else
                {
                    double computed = ComputeActivation(_nodeActivations[i], rawInput, steepness);
                    // The two weights sum to 1, so a steady activation value f becomes the fixed
                    // point; for example, previous 0 and tanh(1) ≈ 0.762 give about 0.495.
                    _nodeValues[i] = (0.35 * _prevNodeValues[i]) + (TimeConstantAlpha * computed);
                }
            }
        }

        /// <summary>
        /// Any unlisted ActivationType falls back to a sigmoid with slope steepness, which gives
        /// 0.5 at x = 0. Gaussian peaks at 1 for x = 0, and Sinusoidal has period 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double ComputeActivation(ActivationType type, double x, double steepness)
        {
            return type switch
            {
                ActivationType.Tanh => Math.Tanh(x),

                // Capped ReLU: eliminates training-collapse explosions without clipping within core operating range
                ActivationType.ReLU => x > 0.0 ? (x < 4.0 ? x : 4.0) : 0.0,

                ActivationType.Gaussian => Math.Exp(-x * x * 2.5),
                ActivationType.Sinusoidal => Math.Sin(x * Math.PI),
                _ => 1.0 / (1.0 + Math.Exp(-steepness * x)) // Default to Sigmoid
            };
        }

        public ReadOnlySpan<double> GetOutputs()
        {
            // A view over the last OutputCount slots of the live array, so the values it shows
            // change on the next Activate.
            return new ReadOnlySpan<double>(_nodeValues, TotalNodeCount - OutputCount, OutputCount);
        }

        public int FastConnectionCount => _fastConnections.Length;

        /// <summary>
        /// The index is into the enabled-connection array in genome order, not into _connOrder. The
        /// pre-signal uses the same current-or-previous choice that Activate made.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetConnectionSignals(int index, out double preSignal, out double postSignal, out double weight, out double plasticityCoeff)
        {
            ref var c = ref _fastConnections[index];
            preSignal = c.IsRecurrent ? _prevNodeValues[c.InIndex] : _nodeValues[c.InIndex];
            postSignal = _nodeValues[c.OutIndex];
            weight = c.Weight;
            plasticityCoeff = c.PlasticityCoefficient;
        }

        /// <summary>
        /// Changes only the network's copy; the genome's connection gene keeps its weight.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetConnectionWeight(int index, double weight)
        {
            _fastConnections[index].Weight = weight;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void GetFastConnectionInfo(int index, out int innovationNumber, out double weight)
        {
            ref var c = ref _fastConnections[index];
            innovationNumber = c.InnovationNumber;
            weight = c.Weight;
        }

        /// <summary>
        /// Linear scan that returns the first connection with this number, or weight 0 and false
        /// when none matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetConnectionWeightByInnovation(int innovationNumber, out double weight)
        {
            for (int i = 0; i < _fastConnections.Length; i++)
            {
                if (_fastConnections[i].InnovationNumber == innovationNumber)
                {
                    weight = _fastConnections[i].Weight;
                    return true;
                }
            }
            weight = 0;
            return false;
        }

        /// <summary>
        /// Clears both current and previous values, inputs included, so the next Activate starts
        /// from an all-zero history.
        /// </summary>
        public void ResetState()
        {
            Array.Clear(_nodeValues, 0, _nodeValues.Length);
            Array.Clear(_prevNodeValues, 0, _prevNodeValues.Length);
        }
    }
}

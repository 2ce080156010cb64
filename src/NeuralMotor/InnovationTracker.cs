using System.Collections.Generic;

namespace Evolution.NeuralMotor;

/// <summary>
/// Tracks NEAT innovation numbers so identical structural mutations within
/// a generation are assigned the same historical marker.
/// </summary>
public sealed class InnovationTracker
{
    private int _innovationCounter;
    private int _nodeIdCounter;
    /// <summary>
    /// Keyed by the ordered (in, out) pair, so A to B and B to A get different innovations.
    /// </summary>
    private readonly Dictionary<(int, int), int> _connectionInnovations;

    public InnovationTracker(int startInnovation = 0, int startNodeId = 0)
    {
        _innovationCounter = startInnovation;
        _nodeIdCounter = startNodeId;
        _connectionInnovations = new Dictionary<(int, int), int>();
    }

    public int GetConnectionInnovation(int inNode, int outNode)
    {
        var key = (inNode, outNode);
        if (_connectionInnovations.TryGetValue(key, out int id))
            return id;

        // The counter never resets, so after the cache is cleared the same pair can receive a new,
        // higher number.
        int newId = _innovationCounter++;
        _connectionInnovations[key] = newId;
        return newId;
    }

    public int GetNextNodeId() => _nodeIdCounter++;

    /// <summary>
    /// Clears the structural innovation cache between generations.
    /// </summary>
    public void ResetGenerationCache()
    {
        // Node ids and the innovation counter are kept so numbering stays unique across
        // generations.
        _connectionInnovations.Clear();
    }
}

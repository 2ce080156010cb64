/*
 * Holds one node gene whose id and type are fixed, while layer, activation and memory decay can
 * change; Clone passes every field to a new instance.
 */
using System;

namespace Evolution.NeuralMotor;

public sealed class NeatNodeGene
{
    public readonly int Id;
    public readonly NodeType Type;
    public double Layer;
    public ActivationType Activation;
    public double MemoryDecay;

    public NeatNodeGene(int id, NodeType type, double layer, ActivationType activation = ActivationType.Sigmoid, double memoryDecay = 0.0)
    {
        Id = id;
        Type = type;
        Layer = layer;
        Activation = activation;
        MemoryDecay = memoryDecay;
    }

    public NeatNodeGene Clone() => new NeatNodeGene(Id, Type, Layer, Activation, MemoryDecay);
}

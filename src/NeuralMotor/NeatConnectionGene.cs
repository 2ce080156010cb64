/*
 * Holds one connection gene: the innovation number and both node ids are fixed at construction,
 * while weight, enabled flag and plasticity coefficient stay mutable; Clone builds a new gene from
 * the current values.
 */
using System;

namespace Evolution.NeuralMotor;

public sealed class NeatConnectionGene
{
    public readonly int InnovationNumber;
    public readonly int InNodeId;
    public readonly int OutNodeId;
    public double Weight;
    public bool Enabled;
    public double PlasticityCoefficient;

    public NeatConnectionGene(int innovation, int inNode, int outNode, double weight, bool enabled = true, double plasticityCoefficient = 1.0)
    {
        InnovationNumber = innovation;
        InNodeId = inNode;
        OutNodeId = outNode;
        Weight = weight;
        Enabled = enabled;
        // Clamped only here; later writes to the field are not limited to 0..2.
        PlasticityCoefficient = Math.Clamp(plasticityCoefficient, 0.0, 2.0);
    }

    public NeatConnectionGene Clone() => new NeatConnectionGene(InnovationNumber, InNodeId, OutNodeId, Weight, Enabled, PlasticityCoefficient);
}

/*
 * Five neural node roles; Input is value zero and the default.
 */
namespace Evolution.NeuralMotor;

public enum NodeType
{
    Input,
    Hidden,
    Output,
    Bias,
    Memory
}

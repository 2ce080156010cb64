/*
 * Byte-backed enum naming five neuron activation functions, explicitly numbered zero to four.
 */
namespace Evolution.NeuralMotor;

public enum ActivationType : byte
{
    Sigmoid  = 0,
    Tanh     = 1,
    ReLU     = 2,
    Gaussian = 3,
    Sinusoidal = 4
}

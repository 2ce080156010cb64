/*
 * Four epoch phases, numbered from Simulating at zero to Respawning at three.
 */
namespace Evolution.Ecosystem;

public enum EpochPhase
{
    Simulating,
    Evaluating,
    Selecting,
    Respawning
}

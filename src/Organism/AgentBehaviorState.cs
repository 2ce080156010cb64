/*
 * Five behavior states, also carried in BrainMotorCommand.SuggestedState; Foraging is zero.
 */
namespace Evolution.Organism;

public enum AgentBehaviorState
{
    Foraging,
    Hunting,
    Scavenging,
    Courtship,
    Evading
}

/*
 * Six locomotion archetypes numbered zero to five, RadialBellPulsation being the default.
 */
namespace Evolution.Physics2D;

public enum LocomotionArchetype
{
    RadialBellPulsation,
    SiphonJetBurst,
    AnguilliformUndulation,
    CarangiformFlap,
    BilateralRowing,
    AmoeboidPeristalticWave
}

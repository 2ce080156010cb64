/*
 * Three stroke phases, with PowerStroke first at value zero as default.
 */
namespace Evolution.Physics2D;

public enum BiomechanicalStrokePhase
{
    PowerStroke,
    RecoveryStroke,
    CoastingGlide
}

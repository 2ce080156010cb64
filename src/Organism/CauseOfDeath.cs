/*
 * Death causes, with None at zero, so an unset value reads as None.
 */
namespace Evolution.Organism;

public enum CauseOfDeath
{
    None,
    Starvation,
    Predation,
    OldAge,
    Fission
}

/*
 * Two mouth kinds; Herbivore is value zero and the default.
 */
namespace Evolution.Organism;

public enum MouthType
{
    Herbivore,
    Carnivore
}

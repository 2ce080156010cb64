/*
 * Three sensor organ kinds, with Eye first at value zero.
 */
namespace Evolution.Organism;

public enum SensorOrganType
{
    Eye,
    Antenna,
    Cilium
}

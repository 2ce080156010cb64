/*
 * Byte-backed enum with three detail levels, numbered 0 (Close) to 2 (Far).
 */
namespace Evolution.Config;

public enum LODLevel : byte
{
    Close  = 0,
    Medium = 1,
    Far    = 2
}

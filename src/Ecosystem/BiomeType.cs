/*
 * Four biome kinds; PelagicOpenWater is value zero and so the default.
 */
namespace Evolution.Ecosystem;

public enum BiomeType
{
    PelagicOpenWater,
    CoralReef,
    AbyssalTrench,
    KelpForest
}

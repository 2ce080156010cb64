/*
 * Four seasons numbered zero to three, with Spring as the default.
 */
namespace Evolution.Ecosystem;

public enum Season
{
    Spring,
    Summer,
    Autumn,
    Winter
}

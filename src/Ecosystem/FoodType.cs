/*
 * Two food kinds; an unset FoodType defaults to Phytoplankton, value zero.
 */
namespace Evolution.Ecosystem;

public enum FoodType
{
    Phytoplankton,
    Meat
}

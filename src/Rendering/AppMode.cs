/*
 * Three application modes, with Intro at value zero as the default.
 */
namespace Evolution.Rendering;

public enum AppMode
{
    Intro,
    Editor,
    Simulation
}

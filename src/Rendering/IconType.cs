/*
 * Flat list of icon ids numbered in declaration order from None at zero.
 */
namespace Evolution.Rendering;

public enum IconType
{
    None, Play, Pause, Dna, Config, Food, Skull,
    Save, Reset, Plus, Minus, Trash, Check, Edit,
    ChevronRight, ChevronDown, Clock, Infinity, Eye, Speed,
    Model, Info, Fullscreen, Antenna, Cilia, Brain,
    List, Copy, Close, Sparkle, Meat, Plant, Lightning, Target,
    Sound,
    /// <summary>
    /// Numbered implicitly, so inserting entries earlier would shift these values.
    /// </summary>
    Gamepad, Touch, ButtonA, ButtonB, ButtonX, ButtonY
}

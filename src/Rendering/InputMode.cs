namespace Evolution.Rendering;

/// <summary>
/// Representa o modo de entrada atualmente ativo.
/// Auto: detecção automática baseada no último input.
/// ForceKeyboardMouse: força modo teclado/mouse.
/// ForceGamepad: força modo gamepad.
/// ForceTouch: força modo touch.
/// </summary>
public enum InputMode
{
    /// <summary>
    /// The detected mode; forcing lives in InputOverrideMode, not here.
    /// </summary>
    KeyboardMouse,
    Gamepad,
    Touch
}

public enum InputOverrideMode
{
    /// <summary>
    /// Auto is the zero value, so detection by last input is the default.
    /// </summary>
    Auto,
    ForceKeyboardMouse,
    ForceGamepad,
    ForceTouch
}

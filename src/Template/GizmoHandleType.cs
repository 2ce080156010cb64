using System.Numerics;
using Evolution.Physics2D;

namespace Evolution.Template;

/// <summary>
/// Gizmo handle kinds, with None at value zero as the default.
/// </summary>
public enum GizmoHandleType
{
    None,
    SensorTip,
    EyeRangeTip,
    EyeFovLeft,
    EyeFovRight
}

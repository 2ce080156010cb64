/*
 * Nine editor tools, with Move first at value zero and therefore the default.
 */
using System.Numerics;
using Evolution.Physics2D;
using Evolution.Rendering;

namespace Evolution.Template;

public enum EditorTool
{
    Move,
    Joint,
    Bone,
    Muscle,
    Mouth,
    Eye,
    Antenna,
    FlowCilia,
    Delete
}

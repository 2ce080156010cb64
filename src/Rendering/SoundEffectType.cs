using System.Numerics;
using Raylib_cs;

namespace Evolution.Rendering;

/// <summary>Tipos de efeitos sonoros disponíveis.</summary>
public enum SoundEffectType
{
    /// <summary>
    /// PredationAttack is the zero value and the default effect.
    /// </summary>
    PredationAttack,
    CourtshipStart,
    HallOfFameRecord,
    DisruptionStart
}

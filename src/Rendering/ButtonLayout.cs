namespace Evolution.Rendering;

public enum ButtonLayout
{
    /// <summary>Ícone à esquerda + texto (padrão).</summary>
    IconAndText,
    /// <summary>Apenas ícone, centralizado.</summary>
    IconOnly,
    /// <summary>Apenas texto, centralizado.</summary>
    TextOnly,
    /// <summary>Ícone + texto centralizados verticalmente.</summary>
    Centered
}

/// <summary>
/// FitnessAndGenetics is the default graph view.
/// </summary>
public enum GraphViewMode
{
    FitnessAndGenetics,
    LocomotionAndHydrodynamics,
    PredatorPreyArmsRace
}

namespace Evolution.Ecosystem;

/// <summary>
/// None is the zero value, so a default field means no disruption is active.
/// </summary>
public enum DisruptionEventType
{
    None,
    MassExtinction,      // Zera metade das criaturas aleatoriamente
    ThermalShock,        // Altera parâmetros de drag/viscosidade temporariamente
    BiomeCollapse        // Destrói recursos prioritários de um bioma
}

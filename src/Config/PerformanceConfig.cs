using System;

namespace Evolution.Config;

/// <summary>
/// Parâmetros de performance, caching e Level-of-Detail (LOD).
/// </summary>
public sealed class PerformanceConfig
{
    /// <summary>
    /// Meta de taxa de quadros em Hz (frames por segundo).
    /// </summary>
    public int TargetFramerate { get; set; } = 60;

    /// <summary>
    /// Teto calculado do orçamento do quadro em milissegundos (ex: 16.666 ms para 60Hz).
    /// </summary>
    public double MaxFrameBudgetMs => 1000.0 / TargetFramerate;

    /// <summary>
    /// Orçamento máximo reservado exclusivamente à renderização gráfica.
    /// </summary>
    public double MaxRenderBudgetMs { get; set; } = 4.0;

    /// <summary>
    /// Número de indivíduos (população operacional) em que o sistema entra em colapso de orçamento.
    /// </summary>
    public int CalibratedBottleneckPopulation { get; set; } = 450;

    /// <summary>
    /// Margem de segurança de unidades para garantir operação suave sob carga máxima.
    /// </summary>
    public int SafetyMarginUnits { get; set; } = 30;

    /// <summary>
    /// Retorna o teto populacional seguro calculado com margem de sessão.
    /// </summary>
    public int MaxSafePopulation => Math.Max(20, CalibratedBottleneckPopulation - SafetyMarginUnits);

    /// <summary>
    /// Limiares de Zoom para economia progressiva do Level-of-Detail (LOD).
    /// </summary>
    public float ZoomLODClose { get; set; } = 0.7f;
    /// <summary>
    /// Zoom below this value drops to the Far level; it must stay below ZoomLODClose for the Medium
    /// band to exist.
    /// </summary>
    public float ZoomLODFar { get; set; } = 0.22f;

    /// <summary>
    /// Habilita tabela pré-calculada (LUT 2π) no evaluator de ativação para aliviar carga de CPU da ULA.
    /// </summary>
    public bool UseTrigonometricLUT { get; set; } = true;

    /// <summary>
    /// Habilita agrupamento de lotes (batching) da grelha de hash espacial nas novas estruturas composicionais avançadas.
    /// </summary>
    public bool UseSpatialHashBatching { get; set; } = true;

    /// <summary>
    /// Habilita desenrolamento de laços restritivos na solver de restrições hidráulicas (upper-triangle Gauss-Seidel).
    /// </summary>
    public bool UseUnrolledConstraints { get; set; } = true;

    /// <summary>
    /// Chave do sistema dinâmico de Level-of-Detail baseado no nível de Zoom da câmera.
    /// </summary>
    public bool EnableDynamicLOD { get; set; } = true;

    /// <summary>
    /// Determina o nível de sofisticação matemática e visor aplicado no quadro com base no Zoom.
    /// </summary>
    public LODLevel EvaluateLOD(float cameraZoom)
    {
        // With dynamic LOD off, every zoom level renders at full detail.
        if (!EnableDynamicLOD) return LODLevel.Close;

        // Checks run from the closest level down, which assumes ZoomLODClose is at least
        // ZoomLODFar. With the defaults, a zoom of 0.7 or more is Close, 0.22 up to 0.7 is Medium,
        // and anything lower is Far.
        if (cameraZoom >= ZoomLODClose) return LODLevel.Close;
        if (cameraZoom >= ZoomLODFar) return LODLevel.Medium;
        return LODLevel.Far;
    }
}

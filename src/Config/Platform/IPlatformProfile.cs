using Evolution.Rendering;
namespace Evolution.Config.Platform;

/// <summary>
/// Perfil específico de cada plataforma
/// Encapsula comportamentos que variam entre desktop, mobile, console, web
/// </summary>
public interface IPlatformProfile
{
    /// <summary>
    /// Nome da plataforma (desktop, android, ios, console, web)
    /// </summary>
    string PlatformName { get; }
    
    /// <summary>
    /// Se suporta modo mobile (true para Android/iOS)
    /// </summary>
    bool IsMobile { get; }
    
    /// <summary>
    /// Budget de substeps em milissegundos para controle adaptativo
    /// </summary>
    double MaxSubStepsBudgetMs { get; }
    
    /// <summary>
    /// Se suporta controle adaptativo de velocidade (Auto Speed)
    /// </summary>
    bool SupportsAdaptiveSpeedBudget { get; }
    
    /// <summary>
    /// Se suporta alternância de janela/fullscreen
    /// </summary>
    bool SupportsWindowToggling { get; }
    
    /// <summary>
    /// Alterna modo de janela/fullscreen
    /// </summary>
    void ToggleFullscreen(GraphicsSettings settings);
    
    /// <summary>
    /// Consulta estado atual de janela/fullscreen
    /// </summary>
    bool QueryFullscreenState();
}

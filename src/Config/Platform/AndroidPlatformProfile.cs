using Evolution.Rendering;

namespace Evolution.Config.Platform;

/// <summary>
/// The Android profile reports the window as always fullscreen and allows a larger sub-step budget
/// (65 ms) than the desktop profile (35 ms).
/// </summary>
public sealed class AndroidPlatformProfile : IPlatformProfile
{
    public string PlatformName => "Android";

    public bool IsMobile => true;

    public double MaxSubStepsBudgetMs => 65.0;

    public bool SupportsAdaptiveSpeedBudget => true;

    public bool SupportsWindowToggling => false;

    /// <summary>
    /// This only updates the logical flag; the window itself is not touched.
    /// </summary>
    public void ToggleFullscreen(GraphicsSettings settings)
    {
        // Em Android, o app roda fullscreen imersivo sempre — estado lógico permanece fullscreen
        settings.IsFullscreen = true;
    }

    public bool QueryFullscreenState()
    {
        return true;
    }
}

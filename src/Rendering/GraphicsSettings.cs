/*
 * Holds rendering toggles plus a target frame rate and a fullscreen flag, with presets that switch
 * groups of visual effects at once. Fullscreen switching is handed to the current platform
 * profile. The low, medium and ultra presets touch only the five effect flags, leaving
 * ShowSensorOverlays, TargetFPS and IsFullscreen as they were.
 */
namespace Evolution.Rendering;

public sealed class GraphicsSettings {
    public bool RenderParticles { get; set; } = true;
    public bool RenderCilia { get; set; } = true;
    public bool RenderOceanStimuli { get; set; } = true;
    public bool RenderAurasAndGlow { get; set; } = true;
    public bool RenderFoodPulsing { get; set; } = true;
    public bool ShowSensorOverlays { get; set; } = true;
    public int TargetFPS { get; set; } = 60;
    public bool IsFullscreen { get; set; } = false;

    /// <summary>
    /// Passes this instance to the platform profile's ToggleFullscreen; nothing in this class
    /// writes IsFullscreen itself.
    /// </summary>
    public void ToggleFullscreen() {
        Config.Platform.PlatformProfile.Current.ToggleFullscreen(this);
    }

    public void ApplyPresetLow() {
        RenderParticles = false;
        RenderCilia = false;
        RenderOceanStimuli = false;
        RenderAurasAndGlow = false;
        RenderFoodPulsing = false;
    }

    /// <summary>
    /// Same as Medium except auras and food pulsing are off, and it is the only preset that also
    /// sets ShowSensorOverlays.
    /// </summary>
    public void ApplyPresetMobile() {
        RenderParticles = true;
        RenderCilia = true;
        RenderOceanStimuli = false;
        RenderAurasAndGlow = false;
        RenderFoodPulsing = false;
        ShowSensorOverlays = true;
    }

    public void ApplyPresetMedium() {
        RenderParticles = true;
        RenderCilia = true;
        RenderOceanStimuli = false;
        RenderAurasAndGlow = true;
        RenderFoodPulsing = true;
    }

    public void ApplyPresetUltra() {
        RenderParticles = true;
        RenderCilia = true;
        RenderOceanStimuli = true;
        RenderAurasAndGlow = true;
        RenderFoodPulsing = true;
    }
}

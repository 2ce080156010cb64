/*
 * Holds the process-wide platform profile, picked by OS at type initialization. Assigning null
 * re-selects that OS default rather than storing null.
 */
using System;
using Evolution.Rendering;

namespace Evolution.Config.Platform;

public static class PlatformProfile
{
    private static IPlatformProfile s_current;

    public static IPlatformProfile Current
    {
        get => s_current;
        set => s_current = value ?? (OperatingSystem.IsAndroid() ? new AndroidPlatformProfile() : new DesktopPlatformProfile());
    }

    static PlatformProfile()
    {
        s_current = OperatingSystem.IsAndroid() ? new AndroidPlatformProfile() : new DesktopPlatformProfile();
    }
}

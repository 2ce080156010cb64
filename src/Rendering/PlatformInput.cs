/*
 * Opens a URL through a host-set CustomOpenUrl callback when one is set, and otherwise through
 * raylib's OpenURL. Blank URLs are ignored, and any exception ends as a console message instead of
 * reaching the caller.
 */
using System;

namespace Evolution.Rendering
{
    public static class PlatformInput
    {
        public static Action<string, string, Action<string>>? RequestTextInput { get; set; }
        public static Action<string>? CustomOpenUrl { get; set; }

        public static void OpenURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;

            try
            {
                if (CustomOpenUrl != null)
                {
                    CustomOpenUrl(url);
                    return;
                }

                // Native PC platform browser executor fallback
                if (OperatingSystem.IsWindows())
                {
                    // On Windows, a throw from Raylib.OpenURL falls back to launching the URL
                    // through the shell. A failure there reaches the outer catch.
                    try
                    {
                        Raylib_cs.Raylib.OpenURL(url);
                    }
                    catch
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = url,
                            UseShellExecute = true
                        });
                    }
                }
                else
                {
                    Raylib_cs.Raylib.OpenURL(url);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[PlatformInput] OpenURL error: {ex.Message}");
            }
        }
    }
}

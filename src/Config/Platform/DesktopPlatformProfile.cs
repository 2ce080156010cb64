/*
 * Supplies the desktop platform's fixed capability values and its fullscreen toggle. On Windows,
 * entering fullscreen saves the window style, replaces it with a borderless popup style and
 * stretches the window over the nearest monitor. Leaving fullscreen restores the saved style and
 * maximizes the window. If the handle is zero, monitor info cannot be read, a Win32 call throws,
 * or the OS is not Windows, control falls through to Raylib's borderless toggle, then to Raylib's
 * own fullscreen toggle. settings.IsFullscreen selects the direction and records the resulting
 * state.
 */
using System;
using System.Runtime.InteropServices;
using Raylib_cs;
using Evolution.Rendering;

namespace Evolution.Config.Platform;

public sealed class DesktopPlatformProfile : IPlatformProfile
{
    public string PlatformName => "Desktop-Windows";

    public bool IsMobile => false;

    public double MaxSubStepsBudgetMs => 35.0;

    public bool SupportsAdaptiveSpeedBudget => false;

    public bool SupportsWindowToggling => true;

    // Constantes Win32
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;
    private const int WS_OVERLAPPEDWINDOW = 0x00CF0000;
    private const int WS_POPUP = unchecked((int)0x80000000);
    private const int WS_VISIBLE = 0x10000000;
    private const int WS_CLIPCHILDREN = 0x02000000;
    private const int WS_CLIPSIBLINGS = 0x04000000;
    private const int WS_EX_APPWINDOW = 0x00040000;
    private const uint SWP_NOSIZE = 1;
    private const uint SWP_NOMOVE = 2;
    private const uint SWP_NOZORDER = 4;
    private const uint SWP_FRAMECHANGED = 0x0020;
    private const uint SWP_SHOWWINDOW = 0x0040;
    private const int SW_MAXIMIZE = 3;
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private static readonly IntPtr HWND_TOP = IntPtr.Zero;

    /// <summary>
    /// Holds the style read on entering fullscreen, for use on leaving. Zero means nothing was
    /// saved, so restoring falls back to the overlapped-window style. The value lives per profile
    /// instance.
    /// </summary>
    private int _prevWindowStyle;

    /// <summary>
    /// Sequential layout mirrors the user32 structure. cbSize must hold the struct size before
    /// GetMonitorInfoA is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MONITORINFO
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLongA(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int SetWindowLongA(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfoA(IntPtr hMonitor, ref MONITORINFO lpmi);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern IntPtr SetActiveWindow(IntPtr hWnd);

    public unsafe void ToggleFullscreen(GraphicsSettings settings)
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                IntPtr hwnd = (IntPtr)Raylib.GetWindowHandle();
                if (hwnd != IntPtr.Zero)
                {
                    // The direction comes from the logical settings flag, not from querying the
                    // window itself.
                    if (!settings.IsFullscreen)
                    {
                        // Saved before any change so leaving fullscreen can return to the same
                        // style.
                        _prevWindowStyle = GetWindowLongA(hwnd, GWL_STYLE);

                        IntPtr hMonitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                        MONITORINFO mi = new()
                        {
                            cbSize = Marshal.SizeOf<MONITORINFO>()
                        };

                        // If this call fails, no style is changed and execution continues to the
                        // Raylib fallback below. In that case only the saved style has been
                        // updated.
                        if (GetMonitorInfoA(hMonitor, ref mi))
                        {
                            // Taken from the monitor rectangle in virtual-screen coordinates. For
                            // example, Left -1920 and Right 0 give width 1920 for a monitor placed
                            // left of the primary one.
                            int width = mi.rcMonitor.Right - mi.rcMonitor.Left;
                            int height = mi.rcMonitor.Bottom - mi.rcMonitor.Top;

                            int fullscreenStyle = WS_POPUP | WS_VISIBLE | WS_CLIPCHILDREN | WS_CLIPSIBLINGS;
                            SetWindowLongA(hwnd, GWL_STYLE, fullscreenStyle);
                            SetWindowLongA(hwnd, GWL_EXSTYLE, WS_EX_APPWINDOW);

                            // Aplicar nova janela estrita cobrindo 100% do monitor atual
                            SetWindowPos(hwnd, HWND_TOP, mi.rcMonitor.Left, mi.rcMonitor.Top, width, height, SWP_SHOWWINDOW | SWP_FRAMECHANGED);
                            // Bringing the window forward and activating it after the resize gives
                            // the fullscreen window focus.
                            SetForegroundWindow(hwnd);
                            SetActiveWindow(hwnd);
                            settings.IsFullscreen = true;
                            // Returning here skips the Raylib fallback. The flag is set only after
                            // the Win32 calls have run.
                            return;
                        }
                    }
                    else
                    {
                        // Restaurar o estilo de janela anterior, maximizada
                        int restoredStyle = _prevWindowStyle != 0 ? _prevWindowStyle : WS_OVERLAPPEDWINDOW;
                        // The visible and clipping flags are added on top of the restored style.
                        // The SetWindowPos call below uses SWP_FRAMECHANGED to apply the new
                        // style, with no-move, no-size and no-z-order flags so the maximized
                        // placement is kept.
                        SetWindowLongA(hwnd, GWL_STYLE, restoredStyle | WS_VISIBLE | WS_CLIPCHILDREN | WS_CLIPSIBLINGS);
                        SetWindowLongA(hwnd, GWL_EXSTYLE, WS_EX_APPWINDOW);

                        ShowWindow(hwnd, SW_MAXIMIZE);
                        SetWindowPos(hwnd, HWND_TOP, 0, 0, 0, 0, SWP_SHOWWINDOW | SWP_FRAMECHANGED | SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE);
                        SetForegroundWindow(hwnd);
                        SetActiveWindow(hwnd);

                        settings.IsFullscreen = false;
                        return;
                    }
                }
            }
            catch
            {
                // Fallback seguro nativo do Raylib
            }
        }

        // Reached off Windows, with a zero handle, after a failed monitor query, or after a
        // swallowed Win32 exception. The flag is flipped rather than read back. If the borderless
        // toggle throws, exclusive fullscreen is toggled and the flag is taken from Raylib.
        try
        {
            Raylib.ToggleBorderlessWindowed();
            settings.IsFullscreen = !settings.IsFullscreen;
        }
        catch
        {
            Raylib.ToggleFullscreen();
            settings.IsFullscreen = Raylib.IsWindowFullscreen();
        }
    }

    /// <summary>
    /// Reads Raylib's fullscreen flag directly, independent of settings.IsFullscreen.
    /// </summary>
    public bool QueryFullscreenState()
    {
        return Raylib.IsWindowFullscreen();
    }
}

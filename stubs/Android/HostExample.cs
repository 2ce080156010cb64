// Stands in for the Android host: does Android's part for MainActivity and no more. It creates the
// activity, runs OnCreate, lays out its SurfaceView and hands it a surface (MainActivity's game thread
// then opens the window through Raylib-cs and the desktop raylib), sends a tap, a two-finger pinch and a
// gamepad key, pauses and resumes it, and destroys it when the window is closed or after a set time.
// Usage: dotnet run --project stubs/Android [seconds (default 30)] [assets folder]
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Views;
using Evolution.Android;
using Raylib_cs;

namespace AndroidHost;

/// <summary>Resolves MainActivity's "android" and "raylib" imports to libandroid_standin.so; Raylib-cs keeps the desktop raylib.</summary>
public static class NativeStandIn
{
    private static int s_installed;

    public static void Install()
    {
        if (Interlocked.Exchange(ref s_installed, 1) == 1) return;
        string lib = Path.Combine(Path.GetDirectoryName(typeof(NativeStandIn).Assembly.Location)!, "libandroid_standin.so");
        NativeLibrary.SetDllImportResolver(typeof(MainActivity).Assembly, (name, assembly, searchPath) =>
            name is "android" or "raylib" ? NativeLibrary.Load(lib) : IntPtr.Zero);
    }
}

public static class Program
{
    private const int Width = 1280, Height = 720;

    public static int Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 30;
        Application.AssetsFolder = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
        Resources.System.DisplayMetrics.WidthPixels = Width;
        Resources.System.DisplayMetrics.HeightPixels = Height;
        NativeStandIn.Install();

        var activity = new MainActivity();
        activity.PerformCreate(null);
        activity.PerformResume();
        var view = (SurfaceView)activity.ContentView!;
        view.Layout(0, 0, Width, Height);
        view.CreateSurface();

        var clock = Stopwatch.StartNew();
        bool windowSeen = false;
        // The UI thread's loop until the given second: runs posted UI work, watches for the window closing.
        bool RunUntil(double second)
        {
            while (clock.Elapsed.TotalSeconds < second)
            {
                activity.RunPendingUiWork();
                bool ready = Raylib.IsWindowReady();
                windowSeen |= ready;
                if (ready && Raylib.WindowShouldClose()) return false;
                Thread.Sleep(15);
            }
            return true;
        }

        // The intro (3.4 s after the window opens) gives way to the editor before the input arrives.
        while (!windowSeen && clock.Elapsed.TotalSeconds < seconds) RunUntil(clock.Elapsed.TotalSeconds + 0.1);
        double t = clock.Elapsed.TotalSeconds;
        bool open = RunUntil(t + 5);
        if (open)
        {
            Console.WriteLine("[host] tap at the centre");
            Touch(view, MotionEventActions.Down, 0, (0, Width / 2f, Height / 2f));
            Touch(view, MotionEventActions.Up, 0, (0, Width / 2f, Height / 2f));
            open = RunUntil(t + 6);
        }
        if (open)
        {
            Console.WriteLine("[host] two-finger pinch");
            Touch(view, MotionEventActions.Down, 0, (0, 540, 360));
            Touch(view, MotionEventActions.PointerDown, 1, (0, 540, 360), (1, 740, 360));
            for (int i = 1; i <= 5; i++) Touch(view, MotionEventActions.Move, 0, (0, 540 - 20 * i, 360), (1, 740 + 20 * i, 360));
            Touch(view, MotionEventActions.PointerUp, 1, (0, 440, 360), (1, 840, 360));
            Touch(view, MotionEventActions.Up, 0, (0, 440, 360));
            Console.WriteLine("[host] key: gamepad Start");
            view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.ButtonStart));
            view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.ButtonStart));
            open = RunUntil(t + 7);
        }
        if (open)
        {
            Console.WriteLine("[host] pause");
            activity.PerformPause();
            RunUntil(t + 8);
            Console.WriteLine("[host] resume");
            activity.PerformResume();
            open = RunUntil(seconds);
        }

        Console.WriteLine(open ? "[host] time is up: destroy" : "[host] window closed: destroy");
        activity.PerformDestroy();
        for (int i = 0; i < 300 && Raylib.IsWindowReady(); i++) Thread.Sleep(10);
        return 0;
    }

    private static void Touch(View view, MotionEventActions action, int index, params (int, float, float)[] pointers) =>
        view.DispatchTouchEvent(new MotionEvent(action, index, pointers));
}

/*
 * Runs the simulation game on Android by hosting raylib inside a plain SurfaceView. OnCreate hooks
 * crash capture, loads the native raylib library, sets storage paths and copies the APK's bundled
 * assets into internal storage. The surface callbacks turn the Surface into a native window, pass
 * it to raylib and start a background thread. That thread builds the ecosystem, renderer and
 * audio, then loops: input, simulation sub-steps, render. The thread and the UI-thread callbacks
 * share _nativeWindow, _surfaceReady and _isAppPaused, and each frame runs under _surfaceLock so
 * the window cannot be released mid-frame. Touch, joystick and key events are forwarded to native
 * injection entry points and to InputState.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using Evolution.Rendering;
using Evolution.Ecosystem;
using Evolution.Config;
using Evolution.Config.Platform;
using Evolution.Template;
using Path = System.IO.Path;

namespace Evolution.Android
{
    /// <summary>
    /// ConfigurationChanges lists orientation, screen size, UI mode and keyboard changes so Android
    /// delivers them to this activity instead of recreating it, which keeps the surface, the game
    /// thread and the static native state alive across rotations and keyboard changes.
    /// </summary>
    [Activity(
        Label = "Abyssal Learning",
        MainLauncher = true,
        Icon = "@mipmap/appicon",
        RoundIcon = "@mipmap/appicon_round",
        Theme = "@android:style/Theme.NoTitleBar.Fullscreen",
        ScreenOrientation = ScreenOrientation.SensorLandscape,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.UiMode | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden
    )]
    public class MainActivity : Activity, ISurfaceHolderCallback, View.IOnTouchListener, View.IOnGenericMotionListener, View.IOnKeyListener
    {
        /// <summary>
        /// Created in OnCreate. Its Width and Height are read both by SurfaceCreated on the UI
        /// thread and by the game thread, and either may see 0 before layout.
        /// </summary>
        private SurfaceView? _surfaceView;
        /// <summary>
        /// Started only from SurfaceCreated, and only when there is no thread yet or the previous
        /// one has ended.
        /// </summary>
        private Thread? _gameThread;
        /// <summary>
        /// Volatile so the game thread sees the UI thread's write. Set true just before the thread
        /// starts and cleared only in OnDestroy, which ends the loop at its next check.
        /// </summary>
        private volatile bool _isRunning;
        /// <summary>
        /// Set by OnPause, OnStop and OnDestroy and cleared by OnResume. While it is true the loop
        /// shuts the renderer down and idles.
        /// </summary>
        private volatile bool _isAppPaused;
        /// <summary>
        /// True from the end of SurfaceCreated until SurfaceDestroyed. It is cleared before the
        /// lock is taken, so the loop sees it at its next frame check.
        /// </summary>
        private volatile bool _surfaceReady;
        /// <summary>
        /// Native window reference obtained in SurfaceCreated and released only in
        /// SurfaceDestroyed. Zero means there is currently no window to draw into.
        /// </summary>
        private IntPtr _nativeWindow = IntPtr.Zero;
        /// <summary>
        /// Held by the game loop for one whole frame and by SurfaceDestroyed while it detaches and
        /// releases the window. This is what keeps release from overlapping a frame.
        /// </summary>
        private readonly object _surfaceLock = new object();

        // --------------------------------------------------------
        // --- NATIVE PINVOKES & HELPERS ---
        // --------------------------------------------------------
        [DllImport("android", EntryPoint = "ANativeWindow_fromSurface")]
        private static extern IntPtr ANativeWindow_fromSurface(IntPtr env, IntPtr surface);

        /// <summary>
        /// Drops the reference taken by ANativeWindow_fromSurface. Each window obtained must be
        /// released once, and here that happens only in SurfaceDestroyed.
        /// </summary>
        [DllImport("android", EntryPoint = "ANativeWindow_release")]
        private static extern void ANativeWindow_release(IntPtr window);

        /// <summary>
        /// Converts the Java AssetManager object into the native AAssetManager pointer. It needs
        /// the current thread's JNI environment handle.
        /// </summary>
        [DllImport("android", EntryPoint = "AAssetManager_fromJava")]
        private static extern IntPtr AAssetManager_fromJava(IntPtr env, IntPtr assetManager);

        /// <summary>
        /// Entry point exported by the bundled raylib build. It receives the native asset manager
        /// plus the writable files directory.
        /// </summary>
        [DllImport("raylib", EntryPoint = "Android_InitAssetManager")]
        private static extern void Android_InitAssetManager(IntPtr manager, string dataPath);

        /// <summary>
        /// Passing IntPtr.Zero with size 0×0, as SurfaceDestroyed does, detaches raylib from any
        /// window.
        /// </summary>
        [DllImport("raylib", EntryPoint = "Android_SetNativeWindow")]
        private static extern void Android_SetNativeWindow(IntPtr window, int width, int height);

        /// <summary>
        /// Action codes come from OnTouch: 0 for down and pointer-down, 1 for up, cancel and
        /// pointer-up, 2 for move.
        /// </summary>
        [DllImport("raylib", EntryPoint = "Android_InjectTouchEvent")]
        private static extern void Android_InjectTouchEvent(int action, int id, float x, float y);

        /// <summary>
        /// OnGenericMotion always uses gamepad 0, with axis indices 0 to 5 in a fixed order.
        /// </summary>
        [DllImport("raylib", EntryPoint = "Android_InjectGamepadAxis")]
        private static extern void Android_InjectGamepadAxis(int gamepad, int axis, float value);

        /// <summary>
        /// isDown is an int flag, 1 for pressed and 0 for released.
        /// </summary>
        [DllImport("raylib", EntryPoint = "Android_InjectGamepadButton")]
        private static extern void Android_InjectGamepadButton(int gamepad, int button, int isDown);

        // --- Crash dump (visible to the rest of the app) ---
        public static void WriteCrashDump(string source, Exception? ex, string? extraInfo = null)
        {
            // The whole body sits in a try because this runs from unhandled-exception handlers.
            // Any failure while building or writing the report falls to the outer catch and goes
            // to stderr instead of throwing again.
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("================================================================================");
                sb.AppendLine("                   ABYSSAL LEARNING — CRASH REPORT");
                sb.AppendLine("================================================================================");
                sb.AppendLine($"Timestamp (UTC): {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
                sb.AppendLine($"Timestamp (Local): {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine($"Source: {source}");
                sb.AppendLine("App Version: 1.2 (versionCode 3)");

                // The Build properties are nullable in the binding, so each is coalesced to an
                // empty string before formatting.
                string manufacturer = Build.Manufacturer ?? "";
                string model = Build.Model ?? "";
                string device = Build.Device ?? "";
                string version = Build.VERSION.Release ?? "";
                int sdk = (int)Build.VERSION.SdkInt;
                string abis = string.Join(", ", Build.SupportedAbis ?? Array.Empty<string>());

                sb.AppendLine($"Device Manufacturer: {manufacturer}");
                sb.AppendLine($"Device Model: {model} ({device})");
                sb.AppendLine($"Android Version: {version} (API {sdk})");
                sb.AppendLine($"Supported ABIs: {abis}");
                // Prints zero when EnsureNativeRaylibLoaded and its resolver never obtained a
                // handle, for example when only the Java-side load succeeded.
                sb.AppendLine($"Raylib Handle: {s_raylibHandle}");
                sb.AppendLine($"Last P/Invoke Error: {System.Runtime.InteropServices.Marshal.GetLastPInvokeError()} / Win32: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                // Two integer divisions floor the value to whole megabytes. For example 5,500,000
                // bytes → 5371 KB → 5 MB.
                sb.AppendLine($"GC Memory: {GC.GetTotalMemory(false) / 1024 / 1024} MB");

                if (!string.IsNullOrEmpty(extraInfo))
                {
                    sb.AppendLine($"Extra Info: {extraInfo}");
                }

                sb.AppendLine("--------------------------------------------------------------------------------");
                sb.AppendLine("EXCEPTION STACK TRACE:");
                // A null exception, such as an ExceptionObject that is not an Exception, still
                // gives a complete report with a placeholder line.
                sb.AppendLine(ex?.ToString() ?? "(null exception)");

                if (ex?.InnerException != null)
                {
                    sb.AppendLine("--------------------------------------------------------------------------------");
                    sb.AppendLine("INNER EXCEPTION:");
                    sb.AppendLine(ex.InnerException.ToString());
                }

                sb.AppendLine("================================================================================");

                string dump = sb.ToString();
                // The report goes to stderr before any file IO, so it survives even when no
                // directory is writable.
                System.Console.Error.WriteLine(dump);

                // Persist to disk
                string stamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
                // The stamp has one-second resolution, so two dumps in the same second share one
                // file name and the later one overwrites the earlier.
                string fileName = "crash_dump_" + stamp + ".txt";

                // Directories to try, in priority order
                var candidateDumpDirs = new[]
                {
                    GamePathHelper.ExternalStorageDirectory,                 // /sdcard/Android/data/<pkg>/files/
                    global::Android.App.Application.Context?.GetExternalFilesDir(null)?.AbsolutePath,
                    global::Android.App.Application.Context?.FilesDir?.AbsolutePath  // internal fallback
                }.Where(d => !string.IsNullOrEmpty(d)).Distinct().ToArray();

                // The report is written to every candidate directory, not just the first that
                // succeeds. Each write has its own try, so one failing directory does not stop the
                // rest.
                foreach (var dir in candidateDumpDirs)
                {
                    try
                    {
                        Directory.CreateDirectory(dir!);
                        string path = Path.Combine(dir!, fileName);
                        File.WriteAllText(path, dump);
                        // The fixed-name copy is overwritten by every dump, so it always holds the
                        // most recent report.
                        File.WriteAllText(Path.Combine(dir!, "crash_dump_latest.txt"), dump);
                        Console.WriteLine("[MainActivity] Crash report persisted to " + path);
                    }
                    catch (Exception writeEx)
                    {
                        Console.Error.WriteLine("[MainActivity] Failed to persist crash report to " + dir + ": " + writeEx.Message);
                    }
                }
            }
            catch (Exception outer)
            {
                Console.Error.WriteLine($"[MainActivity] Catastrophic failure in WriteCrashDump: {outer}");
            }
        }

        /// <summary>
        /// Process-wide handle shared by the load routine, the resolver lambda and the crash
        /// report. Zero means no explicit handle is held yet.
        /// </summary>
        static IntPtr s_raylibHandle = IntPtr.Zero;

        /// <summary>
        /// Loads libraraylib at most once per process by trying several routes in turn. It then
        /// installs a resolver so DllImport("raylib") in this assembly and in Raylib-cs binds to
        /// the cached handle.
        /// </summary>
        private static void EnsureNativeRaylibLoaded(Context context)
        {
            // Returns early only when a handle is cached. A success in step 1 alone does not set
            // it, so a repeat call runs the later steps again.
            if (s_raylibHandle != IntPtr.Zero) return;

            // 1) Ask Android's runtime to load the raylib library through the app classloader.
            try
            {
                // The Java-side load makes the library's symbols available to JNI but does not
                // fill s_raylibHandle. A failure is only logged.
                Java.Lang.JavaSystem.LoadLibrary("raylib");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] JavaSystem.LoadLibrary('raylib') note: {ex}");
            }

            // 2) Explicit load from the APK's native library directory.
            try
            {
                // When NativeLibraryDir is null the path collapses to a bare "libraylib.so", and
                // File.Exists checks it relative to the current directory.
                string nativePath = Path.Combine(context.ApplicationInfo?.NativeLibraryDir ?? "", "libraylib.so");
                if (File.Exists(nativePath))
                {
                    s_raylibHandle = NativeLibrary.Load(nativePath);
                    Console.WriteLine("[MainActivity] Loaded libraylib.so from " + nativePath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] NativeLibrary.Load path note: {ex}");
            }

            // 3) Portable fallback names.
            if (s_raylibHandle == IntPtr.Zero)
            {
                // TryLoad returns false on failure without throwing, leaving the handle at zero
                // for the next attempt.
                NativeLibrary.TryLoad("libraylib.so", typeof(MainActivity).Assembly, null, out s_raylibHandle);
            }

            if (s_raylibHandle == IntPtr.Zero)
            {
                NativeLibrary.TryLoad("raylib", typeof(MainActivity).Assembly, null, out s_raylibHandle);
            }

            // The resolver answers only the three spellings of the raylib name. Any other name
            // gets IntPtr.Zero, which tells the runtime to use its default probing.
            var resolver = new DllImportResolver((libraryName, assembly, searchPath) =>
            {
                if (libraryName == "raylib" || libraryName == "libraylib" || libraryName == "libraylib.so")
                {
                    // The lambda captures context, so later imports resolved after this method
                    // returns can still find the native library directory.
                    if (s_raylibHandle != IntPtr.Zero) return s_raylibHandle;

                    // Retries the same two routes as above when no handle was cached yet, and
                    // caches any handle it gets.
                    string nativePath = Path.Combine(context.ApplicationInfo?.NativeLibraryDir ?? "", "libraylib.so");
                    if (File.Exists(nativePath) && NativeLibrary.TryLoad(nativePath, out IntPtr h))
                    {
                        s_raylibHandle = h;
                        return h;
                    }

                    if (NativeLibrary.TryLoad("libraylib.so", assembly, searchPath, out IntPtr h2))
                    {
                        s_raylibHandle = h2;
                        return h2;
                    }
                }

                return IntPtr.Zero;
            });

            try
            {
                // An assembly can have only one resolver. A second call for the same assembly, for
                // example when the activity is recreated before a handle was cached, throws, and
                // here that is only logged.
                NativeLibrary.SetDllImportResolver(typeof(MainActivity).Assembly, resolver);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] SetDllImportResolver for MainActivity assembly failed: {ex}");
            }

            try
            {
                // Raylib-cs declares its own imports, so it needs its own resolver for them to use
                // the same handle.
                NativeLibrary.SetDllImportResolver(typeof(Raylib_cs.Raylib).Assembly, resolver);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] SetDllImportResolver for Raylib-cs assembly failed: {ex}");
            }
        }

        // --------------------------------------------------------
        // --- LIFECYCLE OVERRIDES ---
        // --------------------------------------------------------
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // The order below matters: crash hooks come first so later failures are reported, the
            // platform profile precedes anything reading SimulationConfig defaults, and the native
            // library must be loaded before any raylib P/Invoke.
            base.OnCreate(savedInstanceState);

            // Global unhandled exception capture (non-async, thread-safe file IO)
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // ExceptionObject can be a non-Exception object, in which case the `as` cast
                // yields null and the report shows the placeholder.
                WriteCrashDump("AppDomain.UnhandledException", args.ExceptionObject as Exception);
            };
            // Android's hook for exceptions raised in managed code that was called from Java. It
            // gets the same report with a different source label.
            global::Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                WriteCrashDump("AndroidEnvironment.UnhandledExceptionRaiser", args.Exception);
            };

            // Bind the Android runtime platform profile BEFORE anything reads SimulationConfig defaults.
            PlatformProfile.Current = new AndroidPlatformProfile();

            // Must run before the asset-manager call below and before any surface callback, since
            // both call into raylib.
            EnsureNativeRaylibLoaded(this);

            // Initialize Asset Manager JNI Bridge
            try
            {
                // Gives raylib a native asset manager and the writable files path. A missing
                // library makes this throw, and the catch only logs it so the activity keeps
                // starting.
                IntPtr assetManagerHandle = AAssetManager_fromJava(
                    global::Android.Runtime.JNIEnv.Handle,
                    Assets!.Handle
                );
                Android_InitAssetManager(assetManagerHandle, FilesDir!.AbsolutePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] Android_InitAssetManager note: {ex}");
            }

            // Enable fullscreen and keep screen on
            Window?.AddFlags(
                WindowManagerFlags.Fullscreen |
                WindowManagerFlags.KeepScreenOn
            );

            // Initialize path helpers using Android storage APIs
            try
            {
                // Setting ExternalStorageDirectory here means crash dumps written after this point
                // try that directory first.
                string? extDir = GetExternalFilesDir(null)?.AbsolutePath;
                if (!string.IsNullOrEmpty(extDir))
                {
                    GamePathHelper.ExternalStorageDirectory = extDir;
                }

                // Match desktop: persistence file lives directly under Documents root
                try
                {
                    // The public Documents lookup has its own try so a failure there does not undo
                    // the external files directory set above. A subfolder of Documents is used
                    // only when the lookup returns a path.
                    string? docsPublic = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDocuments)?.AbsolutePath;
                    if (!string.IsNullOrEmpty(docsPublic))
                    {
                        GamePathHelper.DocumentsStorageDirectory = Path.Combine(docsPublic, "AbyssalLearning");
                    }
                }
                catch (Exception publicDocsEx)
                {
                    Console.WriteLine("[MainActivity] External Documents storage init note: " + publicDocsEx.Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[MainActivity] Storage path init note: " + ex.Message);
            }

            // These hooks may be called from the game thread. Both implementations post their work
            // to the UI thread.
            Evolution.Rendering.PlatformInput.RequestTextInput = this.ShowTextInputDialog;
            Evolution.Rendering.PlatformInput.CustomOpenUrl = OpenAndroidUrl;

            // Extract Assets Bundle folder from APK assets directly to writable internal storage
            ExtractAssetsToLocalStorage();

            // Build raw SurfaceView as the native render target
            _surfaceView = new SurfaceView(this);
            // The holder callback drives SurfaceCreated, SurfaceChanged and SurfaceDestroyed,
            // which own the native window and the start of the game thread.
            _surfaceView.Holder?.AddCallback(this);
            _surfaceView.SetOnTouchListener(this);
            _surfaceView.SetOnGenericMotionListener(this);
            _surfaceView.SetOnKeyListener(this);
            // The view must be focusable and hold focus for key events to reach OnKey.
            _surfaceView.Focusable = true;
            _surfaceView.FocusableInTouchMode = true;
            _surfaceView.RequestFocus();

            // The SurfaceView is the whole content, so its size is the render size the surface
            // callbacks pass on.
            SetContentView(_surfaceView);
        }

        /// <summary>
        /// Blank or whitespace URLs are ignored. The intent is started on the UI thread because
        /// this can be called from the game thread, and NewTask lets the external viewer open as
        /// its own task.
        /// </summary>
        private void OpenAndroidUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;

            RunOnUiThread(() =>
            {
                try
                {
                    var uri = global::Android.Net.Uri.Parse(url);
                    var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, uri);
                    intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[MainActivity] OpenAndroidUrl error: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Shows a text prompt on the UI thread. The callback fires only on OK with non-empty
        /// trimmed text, so cancelling or entering only spaces never calls it, and when it does
        /// fire it runs on the UI thread, not the game thread.
        /// </summary>
        private void ShowTextInputDialog(string title, string initialText, Action<string> onTextEntered)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    var input = new EditText(this);
                    input.Text = initialText;
                    input.InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextFlagCapSentences;
                    // Puts the caret at the end of the prefilled text. A null Text gives position
                    // 0.
                    input.SetSelection(input.Text?.Length ?? 0);

                    var dialog = new AlertDialog.Builder(this)
                        .SetTitle(title)
                        .SetView(input)
                        .SetPositiveButton("OK", (sender, args) =>
                        {
                            string result = input.Text?.Trim() ?? "";
                            if (!string.IsNullOrEmpty(result))
                            {
                                onTextEntered(result);
                            }
                        })
                        .SetNegativeButton("Cancelar", (sender, args) => { })
                        .Create();

                    // The soft keyboard is requested both through the window mode and explicitly
                    // after Show, so it appears with the dialog.
                    dialog.Window?.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                    dialog.Show();
                    input.RequestFocus();

                    var imm = GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;
                    imm?.ShowSoftInput(input, global::Android.Views.InputMethods.ShowFlags.Implicit);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[MainActivity] ShowTextInputDialog error: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Sets the process working directory to internal storage so relative paths used elsewhere
        /// resolve there, creates the Assets and Audio folders, then copies the APK assets tree.
        /// Any failure aborts the rest and is only logged.
        /// </summary>
        private void ExtractAssetsToLocalStorage()
        {
            try
            {
                string internalDir = FilesDir!.AbsolutePath;

                // Configure current working directory in .NET runtime to point to internal storage root path
                System.IO.Directory.SetCurrentDirectory(internalDir);

                // Ensure subdirectories exist
                string assetsSubDir = Path.Combine(internalDir, "Assets");
                if (!Directory.Exists(assetsSubDir)) Directory.CreateDirectory(assetsSubDir);

                string audioSubDir = Path.Combine(internalDir, "Audio");
                if (!Directory.Exists(audioSubDir)) Directory.CreateDirectory(audioSubDir);

                // Recursively copy the assets from the APK into local disk (skipping webkit, images and sounds at the root)
                ExtractAllAssetsRecursively("", internalDir);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Asset Extraction Error] {ex}");
            }
        }

        /// <summary>
        /// Walks the APK asset tree depth-first from assetPath and mirrors it under targetDir. An
        /// entry with children counts as a directory, and anything else is copied as a file.
        /// </summary>
        private void ExtractAllAssetsRecursively(string assetPath, string targetDir)
        {
            var assets = this.Assets;
            if (assets == null) return;

            // A null or empty listing ends this level. At the root that means there is nothing to
            // extract.
            string[]? list = assets.List(assetPath);
            if (list == null || list.Length == 0) return;

            // The skip set is checked only at the root (empty assetPath), so nested folders with
            // these names are still copied.
            var toSkip = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "webkit",
                "images",
                "sounds"
            };

            foreach (string item in list)
            {
                if (string.IsNullOrEmpty(assetPath) && toSkip.Contains(item)) continue;

                string fullAssetPath = string.IsNullOrEmpty(assetPath) ? item : assetPath + "/" + item;
                string[]? subList = assets.List(fullAssetPath);

                // An empty asset folder lists no children and so falls to the file branch, where
                // opening it fails and CopySingleAsset logs the error.
                if (subList != null && subList.Length > 0)
                {
                    string subTargetDir = Path.Combine(targetDir, item);
                    if (!Directory.Exists(subTargetDir))
                        Directory.CreateDirectory(subTargetDir);
                    ExtractAllAssetsRecursively(fullAssetPath, subTargetDir);
                }
                else
                {
                    string destPath = Path.Combine(targetDir, item);
                    CopySingleAsset(fullAssetPath, destPath);

                    // Also copy to targetDir/Assets/ for AssetLoader.ResolveRelativePath search on root
                    if (string.IsNullOrEmpty(assetPath))
                    {
                        string destPathInAssetsBundle = Path.Combine(targetDir, "Assets", item);
                        CopySingleAsset(fullAssetPath, destPathInAssetsBundle);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one APK asset to destPath, creating the parent folder first. Errors are logged
        /// per asset so one bad asset does not stop the rest.
        /// </summary>
        private void CopySingleAsset(string assetPath, string destPath)
        {
            try
            {
                string? destDir = Path.GetDirectoryName(destPath);
                if (destDir != null && !Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                // Only copy if file does not exist or is empty (to prevent overwriting user modifications and saving time)
                if (File.Exists(destPath) && new FileInfo(destPath).Length > 0)
                    return;

                // Because of the check above, a zero-length existing file is recopied, while a
                // non-empty one is kept even if the APK version differs.
                using var inputStream = Assets!.Open(assetPath);
                // File.Create truncates any existing file, which matters only for the zero-length
                // case that reaches here.
                using var outputStream = System.IO.File.Create(destPath);
                inputStream.CopyTo(outputStream);

                Console.WriteLine($"[MainActivity] Asset extraído com sucesso: {assetPath} -> {destPath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MainActivity] Erro ao extrair asset '{assetPath}' para '{destPath}': {ex.Message}");
            }
        }

        // --------------------------------------------------------
        // --- SURFACE HOLDER CALLBACKS ---
        // --------------------------------------------------------
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // ANativeWindow_fromSurface acquires a reference that SurfaceDestroyed later releases.
            IntPtr surfaceHandle = holder.Surface!.Handle;
            _nativeWindow = ANativeWindow_fromSurface(global::Android.Runtime.JNIEnv.Handle, surfaceHandle);

            // Before layout the view can report 0. The fallback uses display metrics put into
            // landscape order, so a 1080×2400 display gives width 2400 and height 1080.
            int width = _surfaceView?.Width ?? 0;
            int height = _surfaceView?.Height ?? 0;

            if (width <= 0 || height <= 0)
            {
                var metrics = Resources?.DisplayMetrics;
                if (metrics != null)
                {
                    int maxDim = Math.Max(metrics.WidthPixels, metrics.HeightPixels);
                    int minDim = Math.Min(metrics.WidthPixels, metrics.HeightPixels);
                    width = maxDim;
                    height = minDim;
                }
            }

            // Last-resort size when both the view and the metrics give nothing usable.
            if (width <= 0) width = 1280;
            if (height <= 0) height = 720;

            Evolution.Rendering.InputState.SetSurfaceViewSize(width, height);

            // The window is handed to raylib before _surfaceReady is set, so the loop never sees
            // ready=true with raylib still detached.
            Android_SetNativeWindow(_nativeWindow, width, height);

            _surfaceReady = true;

            // Boot GameLoop Native Thread
            if (_gameThread == null || !_gameThread.IsAlive)
            {
                // _isRunning is set before Start so the new thread does not exit immediately. When
                // a live thread already exists, the new window is simply picked up by its next
                // frame.
                _isRunning = true;
                _gameThread = new Thread(RunGameLoop)
                {
                    IsBackground = true,
                    Name = "AbyssalLearning_MainLoop"
                };
                _gameThread.Start();
            }
        }

        /// <summary>
        /// Ignores zero sizes and calls made while no native window is held, so raylib never gets a
        /// 0×0 surface from here.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
            if (_nativeWindow != IntPtr.Zero && width > 0 && height > 0)
            {
                Evolution.Rendering.InputState.SetSurfaceViewSize(width, height);
                Android_SetNativeWindow(_nativeWindow, width, height);
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Cleared before waiting on the lock. The loop holding the lock finishes its current
            // frame, and every later frame sees the flag and idles.
            _surfaceReady = false;
            // Waiting for the lock means this callback returns only after any in-progress frame is
            // done, so raylib stops using the window before Android destroys the surface.
            lock (_surfaceLock)
            {
                if (_nativeWindow != IntPtr.Zero)
                {
                    // raylib is detached before the reference is released, so it never keeps a
                    // pointer to a released window.
                    Android_SetNativeWindow(IntPtr.Zero, 0, 0);
                    ANativeWindow_release(_nativeWindow);
                    _nativeWindow = IntPtr.Zero;
                }
            }
        }

        // --------------------------------------------------------
        // --- MAIN GAME LOOP THREAD WORKER ---
        // --------------------------------------------------------
        private void RunGameLoop()
        {
            // Runs on the background thread for the life of the activity. The ecosystem, renderer
            // and audio are created once, and the graphics window is initialized and shut down as
            // the surface comes and goes.
            try
            {
                // Ensure profile is bound on this thread too (defensive: profile is static but cheap)
                PlatformProfile.Current = new AndroidPlatformProfile();

                // Initialize simulation datasets
                SimulationConfig config = new SimulationConfig();

                // Same size selection as SurfaceCreated, repeated because this thread may start
                // before layout has given the view a size.
                int actualWidth = _surfaceView?.Width ?? 0;
                int actualHeight = _surfaceView?.Height ?? 0;
                if (actualWidth <= 0 || actualHeight <= 0)
                {
                    var metrics = Resources?.DisplayMetrics;
                    if (metrics != null)
                    {
                        int maxDim = Math.Max(metrics.WidthPixels, metrics.HeightPixels);
                        int minDim = Math.Min(metrics.WidthPixels, metrics.HeightPixels);
                        actualWidth = maxDim;
                        actualHeight = minDim;
                    }
                }
                if (actualWidth <= 0) actualWidth = 1280;
                if (actualHeight <= 0) actualHeight = 720;

                config.ScreenWidth = actualWidth;
                config.ScreenHeight = actualHeight;

                Evolution.Rendering.InputState.SetSurfaceViewSize(actualWidth, actualHeight);

                // Fixed seed 42, so the random sequence feeding ecosystem initialization repeats
                // from run to run.
                Random rng = new Random(42);
                CreatureTemplate template = CreatureTemplate.CreateFish();

                // The ecosystem outlives surface loss, so simulation state is kept across pause
                // and resume. Only the renderer's window is rebuilt.
                var ecosystem = new EcosystemManager(config, rng, template);
                ecosystem.Initialize();

                // Constructed here but not initialized until a window is available inside the
                // loop.
                var renderer = new Renderer();
                AudioManager.Initialize(config);
                renderer.Mode = AppMode.Intro;
                AudioManager.SwitchTrack(BackgroundMusicTrack.Editor, config);

                // Tracks whether renderer.Initialize has run for the current window. It is reset
                // on every pause or loss of surface so the next window re-initializes.
                bool hasInitializedWindow = false;

                while (_isRunning)
                {
                    bool idle = false;
                    // Monitor.Enter with try/finally is used instead of lock so the 30 ms idle
                    // sleep happens in finally after the lock is released, and `continue` inside
                    // the try still passes through that finally.
                    Monitor.Enter(_surfaceLock);
                    try
                    {
                        // Any of the three conditions makes the frame idle: the activity is
                        // paused, the surface is gone, or no window pointer is held.
                        if (_isAppPaused || !_surfaceReady || _nativeWindow == IntPtr.Zero)
                        {
                            // The renderer is shut down once when the window is lost, so it
                            // re-initializes against the new window later. Shutdown errors are
                            // logged and the flag is reset regardless.
                            if (hasInitializedWindow)
                            {
                                try
                                {
                                    renderer.Shutdown();
                                }
                                catch (Exception shEx)
                                {
                                    Console.WriteLine("[MainActivity] Shutdown error on pause: " + shEx.Message);
                                }
                                hasInitializedWindow = false;
                            }

                            idle = true;
                            continue;
                        }

                        if (!hasInitializedWindow)
                        {
                            try
                            {
                                // The fallback applies only when the view reference is null. A
                                // view that reports 0 skips the size update and keeps the previous
                                // config size.
                                int actualW = _surfaceView?.Width ?? actualWidth;
                                int actualH = _surfaceView?.Height ?? actualHeight;

                                if (actualW > 0 && actualH > 0)
                                {
                                    config.ScreenWidth = actualW;
                                    config.ScreenHeight = actualH;
                                    Evolution.Rendering.InputState.SetSurfaceViewSize(actualW, actualH);
                                }

                                // The window is re-sent with the current config size before
                                // Initialize, since raylib may have been detached while the
                                // surface was gone.
                                Android_SetNativeWindow(_nativeWindow, config.ScreenWidth, config.ScreenHeight);

                                // Initialize Raylib drawing window bounds context
                                renderer.Initialize(config);
                                hasInitializedWindow = true;
                                // Music resumes with each fresh window initialization, which pairs
                                // with the shutdown done while paused.
                                AudioManager.ResumeMusic(config);
                                Console.WriteLine("[MainActivity] Janela gráfica reinicializada com sucesso!");
                            }
                            catch (Exception winEx)
                            {
                                // A failed initialization leaves hasInitializedWindow false, so
                                // the next iteration, 30 ms later, tries again.
                                Console.WriteLine("[MainActivity] Erro ao inicializar janela gráfica: " + winEx.Message);
                                idle = true;
                                continue;
                            }
                        }

                        // Update audio
                        AudioManager.Update(renderer.Mode, config);

                        // 1. Process Renderer Input
                        renderer.HandleInput(ecosystem, config);

                        // 2. Ecosystem Physics Step (Sub-steps)
                        if (renderer.Mode == AppMode.Simulation && !ecosystem.IsPaused)
                        {
                            // The renderer decides how many physics sub-steps one rendered frame
                            // gets.
                            int stepsPerFrame = renderer.GetStepsPerFrame();
                            // The manager receives the step action, the sub-step count and a
                            // predicate that reads JustCompletedEpoch after steps.
                            ecosystem.TimeStepManager.ExecuteSubSteps(
                                dt => ecosystem.Step(dt),
                                stepsPerFrame,
                                () => ecosystem.JustCompletedEpoch
                            );

                            // The flag is cleared here after showing the toast, so the toast
                            // appears once per completed epoch.
                            if (ecosystem.JustCompletedEpoch)
                            {
                                ecosystem.JustCompletedEpoch = false;
                                renderer.ShowToast($"Geração #{ecosystem.PhaseManager.CurrentGeneration} iniciada ({ecosystem.AliveCount()} organismos)", 2.0f);
                            }
                        }

                        // 3. Render Frame
                        renderer.Render(ecosystem, config);
                    }
                    finally
                    {
                        // Released every iteration, including idle ones reached via `continue`,
                        // which gives SurfaceDestroyed a chance to take the lock between frames.
                        Monitor.Exit(_surfaceLock);
                        // Sleeping after the lock is released keeps idle waits from blocking
                        // SurfaceDestroyed.
                        if (idle) Thread.Sleep(30);
                    }
                }

                // Cleanup upon loop exit
                if (hasInitializedWindow)
                {
                    // Runs only when the loop ends with a live window. A shutdown error is logged
                    // so AudioManager.Shutdown still runs.
                    try { renderer.Shutdown(); } catch (Exception shEx) { Console.WriteLine($"[MainActivity] renderer.Shutdown warning: {shEx}"); }
                }
                AudioManager.Shutdown();
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and the thread, and a crash dump is written. A later
                // SurfaceCreated sees the dead thread and starts a new one with a fresh ecosystem.
                Console.WriteLine($"[Evolution Android Runtime Error] {ex}");
                WriteCrashDump("RunGameLoop", ex);
            }
        }

        // --------------------------------------------------------
        // --- INPUT EVENT HANDLER: TOUCHSCREEN MOTION EVENTS ---
        // --------------------------------------------------------
        public bool OnTouch(View? v, MotionEvent? e)
        {
            // Sends each touch both to the native raylib layer (per pointer) and to InputState
            // (the first two pointers, for gestures). It returns true to keep receiving the
            // gesture.
            if (e == null) return false;

            // ActionMasked strips the pointer-index bits, so PointerDown and PointerUp compare
            // equal regardless of which finger acted.
            var action = e.ActionMasked;
            int actionIndex = e.ActionIndex;
            // The id of the finger that caused this event. It stays stable across the gesture,
            // unlike its index.
            int touchId = e.GetPointerId(actionIndex);

            int pointerCount = e.PointerCount;
            // Only the first two pointers go to InputState. Missing ones are zero vectors, so a
            // one-finger event has t1 = (0,0).
            System.Numerics.Vector2 t0 = pointerCount > 0 ? new System.Numerics.Vector2(e.GetX(0), e.GetY(0)) : System.Numerics.Vector2.Zero;
            System.Numerics.Vector2 t1 = pointerCount > 1 ? new System.Numerics.Vector2(e.GetX(1), e.GetY(1)) : System.Numerics.Vector2.Zero;

            switch (action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.PointerDown:
                    Android_InjectTouchEvent(0, touchId, e.GetX(actionIndex), e.GetY(actionIndex));
                    Evolution.Rendering.InputState.InjectNativeTouchEvent(0, pointerCount, t0, t1);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.PointerUp:
                    Android_InjectTouchEvent(1, touchId, e.GetX(actionIndex), e.GetY(actionIndex));
                    // The count passed is the number of fingers still down after the lift: two
                    // fingers with one lifting gives 1, and a single finger lifting gives 0.
                    Evolution.Rendering.InputState.InjectNativeTouchEvent(1, pointerCount > 1 ? pointerCount - 1 : 0, t0, t1);
                    break;
                case MotionEventActions.Move:
                    // A Move event carries every active pointer, so each one's position is
                    // forwarded under its own id.
                    for (int i = 0; i < e.PointerCount; i++)
                    {
                        Android_InjectTouchEvent(2, e.GetPointerId(i), e.GetX(i), e.GetY(i));
                    }
                    Evolution.Rendering.InputState.InjectNativeTouchEvent(2, pointerCount, t0, t1);
                    break;
            }

            // Returning true consumes the stream, and Android keeps delivering the rest of the
            // gesture to this view.
            return true;
        }

        /// <summary>
        /// Touches that reach the activity without being consumed by a view go through the same
        /// path. The base result is still returned.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent? e)
        {
            if (e != null)
            {
                OnTouch(_surfaceView, e);
            }
            return base.OnTouchEvent(e);
        }

        // --------------------------------------------------------
        // --- INPUT EVENT HANDLER: GAMEPAD / KEYBOARD INJECTION ---
        // --------------------------------------------------------
        public bool OnGenericMotion(View? v, MotionEvent? e)
        {
            if (e == null) return false;

            // Source is a bit mask. The event is handled when it carries either the joystick or
            // the gamepad source bits.
            if ((((int)e.Source & (int)global::Android.Views.InputSourceType.Joystick) == (int)global::Android.Views.InputSourceType.Joystick ||
                 ((int)e.Source & (int)global::Android.Views.InputSourceType.Gamepad) == (int)global::Android.Views.InputSourceType.Gamepad))
            {
                // Sticks come from X/Y and Z/Rz, triggers from Brake and Gas. They are sent as
                // native axes 0 to 5 in that order.
                float lx = e.GetAxisValue(global::Android.Views.Axis.X);
                float ly = e.GetAxisValue(global::Android.Views.Axis.Y);

                float rx = e.GetAxisValue(global::Android.Views.Axis.Z);
                float ry = e.GetAxisValue(global::Android.Views.Axis.Rz);

                float brakeVal = e.GetAxisValue(global::Android.Views.Axis.Brake);
                float accelVal = e.GetAxisValue(global::Android.Views.Axis.Gas);

                Android_InjectGamepadAxis(0, 0, lx);
                Android_InjectGamepadAxis(0, 1, ly);
                Android_InjectGamepadAxis(0, 2, rx);
                Android_InjectGamepadAxis(0, 3, ry);
                Android_InjectGamepadAxis(0, 4, brakeVal);
                Android_InjectGamepadAxis(0, 5, accelVal);
                return true;
            }
            // Other generic motion, such as a mouse, is left to the default handling.
            return false;
        }

        public bool OnKey(View? v, [GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            if (e == null) return false;

            // Any action other than Down, including Up, counts as a release.
            int isDown = (e.Action == KeyEventActions.Down) ? 1 : 0;

            switch (keyCode)
            {
                // Each face, shoulder and menu button is passed to native gamepad 0 under a fixed
                // button index. Handled keys return true so the system does not act on them as
                // well.
                case Keycode.ButtonA:
                    Android_InjectGamepadButton(0, 7, isDown);
                    return true;
                case Keycode.ButtonB:
                    Android_InjectGamepadButton(0, 6, isDown);
                    return true;
                case Keycode.ButtonX:
                    Android_InjectGamepadButton(0, 8, isDown);
                    return true;
                case Keycode.ButtonY:
                    Android_InjectGamepadButton(0, 5, isDown);
                    return true;
                case Keycode.ButtonL1:
                    Android_InjectGamepadButton(0, 9, isDown);
                    return true;
                case Keycode.ButtonR1:
                    Android_InjectGamepadButton(0, 11, isDown);
                    return true;
                case Keycode.ButtonStart:
                    Android_InjectGamepadButton(0, 15, isDown);
                    return true;
                case Keycode.ButtonSelect:
                    Android_InjectGamepadButton(0, 13, isDown);
                    return true;
                // The Back Down is not consumed. On Up, a press immediately followed by a release
                // of the same index used for ButtonB is injected.
                case Keycode.Back:
                    if (e.Action == KeyEventActions.Up)
                    {
                        Android_InjectGamepadButton(0, 6, 1);
                        Android_InjectGamepadButton(0, 6, 0);
                        return true;
                    }
                    return false;
            }

            // Unlisted keys return false and get normal system handling.
            return false;
        }

        // --------------------------------------------------------
        // --- ACTIVITY STATE LIFECYCLE SYNCS ---
        // --------------------------------------------------------
        protected override void OnPause()
        {
            // The flag is read by the game thread, which shuts the renderer down at its next frame
            // and idles.
            _isAppPaused = true;
            AudioManager.PauseMusic();
            base.OnPause();
        }

        protected override void OnStop()
        {
            // Same as OnPause. Setting the flag and pausing music twice does no harm.
            _isAppPaused = true;
            AudioManager.PauseMusic();
            base.OnStop();
        }

        protected override void OnResume()
        {
            // The flag is cleared after base.OnResume. The loop restarts rendering only once the
            // surface is ready as well.
            base.OnResume();
            _isAppPaused = false;
            AudioManager.ResumeMusic();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Losing focus always pauses music. Regaining focus resumes it only when the activity
            // is not paused, so closing a dialog over a paused activity does not restart it.
            if (!hasFocus)
            {
                AudioManager.PauseMusic();
            }
            else if (!_isAppPaused)
            {
                AudioManager.ResumeMusic();
            }
        }

        protected override void OnDestroy()
        {
            // The game thread sees _isRunning false at its next check and runs its own cleanup. It
            // is not joined, so audio may be shut down here while that frame finishes.
            _isRunning = false;
            _isAppPaused = true;
            AudioManager.Shutdown();
            base.OnDestroy();
        }
    }
}

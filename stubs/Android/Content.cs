// Stands in for the Android host: contexts and their storage folders, intents (Android.Content), the
// package info (Android.Content.PM), assets and display metrics (Android.Content.Res, Android.Util),
// and URIs (Android.Net). Storage lives under Application.StorageRoot, the APK's assets are the files
// of Application.AssetsFolder.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views.InputMethods;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        private AssetManager? _assets;

        /// <summary>Private storage (/data/data/&lt;package&gt;/files on a device), created on first use.</summary>
        public Java.IO.File? FilesDir => CreatedDir(Path.Combine(Application.StorageRoot, "internal", "files"));

        /// <summary>The app's folder on shared storage (/sdcard/Android/data/&lt;package&gt;/files), created on first use.</summary>
        public Java.IO.File? GetExternalFilesDir(string? type) =>
            CreatedDir(Path.Combine(Application.StorageRoot, "external", "Android", "files", type ?? ""));

        public AssetManager? Assets => _assets ??= new AssetManager(Application.AssetsFolder);

        public Resources? Resources => Resources.System;

        /// <summary>Native libraries sit beside the app's assemblies.</summary>
        public ApplicationInfo? ApplicationInfo => new() { NativeLibraryDir = AppContext.BaseDirectory };

        public object? GetSystemService(string name) => name == InputMethodService ? new InputMethodManager() : null;

        /// <summary>The last intent handed to the system; the host has no other apps, so it only logs it.</summary>
        public Intent? LastStartedIntent { get; private set; }

        public void StartActivity(Intent intent)
        {
            LastStartedIntent = intent;
            Console.WriteLine($"[Android stand-in] startActivity {intent.Action} {intent.Data}");
        }

        private static Java.IO.File CreatedDir(string path) => new(Directory.CreateDirectory(path).FullName);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo
    {
        public string? NativeLibraryDir { get; set; }
    }

    public enum ScreenOrientation { SensorLandscape = 6 }

    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, UiMode = 0x200, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
    /// <summary>Lists and opens the files of the assets folder; paths are relative to it, "" is its root.</summary>
    public class AssetManager : Java.Lang.Object
    {
        private readonly string? _root;

        public AssetManager(string? root) => _root = root;

        /// <summary>The names in a folder (sorted); empty for a file or a missing path, as on Android.</summary>
        public string[]? List(string path)
        {
            string dir = _root == null ? "" : Path.Combine(_root, path);
            return _root != null && Directory.Exists(dir)
                ? Directory.EnumerateFileSystemEntries(dir).Select(Path.GetFileName).OfType<string>().Order(StringComparer.Ordinal).ToArray()
                : Array.Empty<string>();
        }

        public Stream Open(string fileName) =>
            _root != null ? File.OpenRead(Path.Combine(_root, fileName)) : throw new FileNotFoundException(fileName);
    }

    public class Resources
    {
        /// <summary>The system's resources; the host sets the display size in its metrics.</summary>
        public static Resources System { get; } = new();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new(uriString);

        public override string ToString() => _text;
    }
}

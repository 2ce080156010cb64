// Stands in for the Android host: the activity and its lifecycle, the alert dialog (Android.App) and the
// device facts and storage folders (Android.OS). The Perform* methods are the host's side: Android's
// system calls them to drive an activity through its lifecycle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Label { get; set; }
        public bool MainLauncher { get; set; }
        public string? Icon { get; set; }
        public string? RoundIcon { get; set; }
        public string? Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public static class Application
    {
        /// <summary>The application context: here the first activity created.</summary>
        public static Context? Context { get; internal set; }

        /// <summary>Host setting: the folder that holds the app's private and external storage.</summary>
        public static string StorageRoot { get; set; } = Path.Combine(Path.GetTempPath(), "android-standin");

        /// <summary>Host setting: the folder whose files play the APK's assets/ (none when null).</summary>
        public static string? AssetsFolder { get; set; }
    }

    public class Activity : Context
    {
        private readonly Thread _uiThread = Thread.CurrentThread;
        private readonly ConcurrentQueue<Action> _uiQueue = new();

        public Window? Window { get; } = new Window();

        /// <summary>The view SetContentView put on screen.</summary>
        public View? ContentView { get; private set; }

        public void SetContentView(View view) => ContentView = view;

        /// <summary>Runs at once on the UI thread (the one that created the activity), else queues.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == _uiThread) action();
            else _uiQueue.Enqueue(action);
        }

        /// <summary>The UI thread's message loop: runs what other threads posted with RunOnUiThread.</summary>
        public void RunPendingUiWork()
        {
            while (_uiQueue.TryDequeue(out var action)) action();
        }

        public void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformWindowFocusChanged(bool hasFocus) => OnWindowFocusChanged(hasFocus);

        protected virtual void OnCreate(Bundle? savedInstanceState) => Application.Context ??= this;
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual bool OnTouchEvent(MotionEvent? e) => false;
    }

    public class AlertDialog
    {
        private readonly Dictionary<DialogButtonType, Button> _buttons = new();

        private AlertDialog(Builder b)
        {
            Title = b.Title;
            View = b.View;
            foreach (var (which, text, handler) in b.Buttons)
            {
                var button = new Button(b.Context) { Text = text };
                button.Click += (s, e) => { handler(this, e); Dismiss(); };
                _buttons[which] = button;
            }
        }

        /// <summary>The dialog on screen, if any.</summary>
        public static AlertDialog? Current { get; private set; }

        public string? Title { get; }
        public View? View { get; }
        public Window? Window { get; } = new Window();

        public void Show() => Current = this;

        public void Dismiss()
        {
            if (Current == this) Current = null;
        }

        public Button? GetButton(DialogButtonType which) => _buttons.GetValueOrDefault(which);

        public class Builder
        {
            internal readonly Context Context;
            internal string? Title;
            internal View? View;
            internal readonly List<(DialogButtonType, string, EventHandler)> Buttons = new();

            public Builder(Context context) => Context = context;

            public Builder SetTitle(string title) { Title = title; return this; }
            public Builder SetView(View view) { View = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler handler) { Buttons.Add((DialogButtonType.Positive, text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler handler) { Buttons.Add((DialogButtonType.Negative, text, handler)); return this; }
            public AlertDialog Create() => new AlertDialog(this);
        }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { Base = 1 }

    /// <summary>The device's facts: here the machine the host runs on.</summary>
    public static class Build
    {
        public static string? Manufacturer => null;
        public static string? Model => RuntimeInformation.OSDescription;
        public static string? Device => System.Environment.MachineName;

        public static IList<string>? SupportedAbis => RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => new[] { "x86_64" },
            Architecture.X86 => new[] { "x86" },
            Architecture.Arm64 => new[] { "arm64-v8a" },
            Architecture.Arm => new[] { "armeabi-v7a" },
            _ => Array.Empty<string>(),
        };

        public static class VERSION
        {
            public static string? Release => System.Environment.OSVersion.Version.ToString();
            /// <summary>No Android API level: the host is not Android.</summary>
            public static BuildVersionCodes SdkInt => 0;
        }
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";

        /// <summary>The shared storage's public folder of that type (not created, as on Android).</summary>
        public static Java.IO.File? GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(App.Application.StorageRoot, "external", type));
    }
}

/*
 * Drives MainActivity's creation, with no surface so no game thread starts, against a temporary
 * folder that plays the role of the APK's assets and the device storage. It then checks each hook
 * the activity gives the program: the Android platform profile, the external and documents storage
 * paths, text input through an alert dialog, URL opening through a started intent, assets copied
 * into the files folder that becomes the working directory, and a tap forwarded into InputState's
 * private touch fields. The finally block destroys the activity, restores the values saved at the
 * start and clears the two input hooks.
 */
using System.Numerics;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Evolution.Android;
using Evolution.Config;
using Evolution.Config.Platform;
using Evolution.Rendering;
using Xunit;
using AndroidEnv = Android.OS.Environment;

namespace Evolution.Tests;

// MainActivity sets process-wide state (platform profile, path hooks, working directory): run alone.
[CollectionDefinition(nameof(AndroidStartTests), DisableParallelization = true)]
public class AndroidStartCollection { }

[Collection(nameof(AndroidStartTests))]
public class AndroidStartTests
{
    [Fact]
    public void OnCreateAndOnTouch_HandTheProgramItsHooksAssetsAndATap()
    {
        // The Guid in "N" format keeps each run's folder apart from any other, and the whole tree
        // is deleted in the finally block.
        string root = Path.Combine(Path.GetTempPath(), "android-start-" + Guid.NewGuid().ToString("N"));
        string apk = Path.Combine(root, "apk-assets");
        Directory.CreateDirectory(Path.Combine(apk, "Audio"));
        Directory.CreateDirectory(Path.Combine(apk, "images"));
        File.WriteAllText(Path.Combine(apk, "Audio", "theme.ogg"), "ogg");
        File.WriteAllText(Path.Combine(apk, "logo.png"), "png");
        // Files under images are written so the check further down can show that this folder is
        // left out of the copy, while Audio and top-level files are copied.
        File.WriteAllText(Path.Combine(apk, "images", "skipped.png"), "x");
        string cwd = Directory.GetCurrentDirectory();
        var profile = PlatformProfile.Current;
        var (ext, docs) = (GamePathHelper.ExternalStorageDirectory, GamePathHelper.DocumentsStorageDirectory);
        var activity = new MainActivity();
        try
        {
            NativeStandIn.Install();
            Application.StorageRoot = Path.Combine(root, "device");
            Application.AssetsFolder = apk;
            // No SurfaceCreated: the game thread and its window start only there.
            activity.PerformCreate(null);

            Assert.IsType<AndroidPlatformProfile>(PlatformProfile.Current);
            Assert.Equal(activity.GetExternalFilesDir(null)!.AbsolutePath, GamePathHelper.ExternalStorageDirectory);
            string publicDocs = AndroidEnv.GetExternalStoragePublicDirectory(AndroidEnv.DirectoryDocuments)!.AbsolutePath;
            Assert.Equal(Path.Combine(publicDocs, "AbyssalLearning"), GamePathHelper.DocumentsStorageDirectory);

            string? typed = null;
            // Worked case: the dialog opens showing the default "Fish", the field is then set to "
            // Shark " and the positive button clicked, and the callback receives "Shark" with the
            // spaces trimmed.
            PlatformInput.RequestTextInput!("Name", "Fish", text => typed = text);
            var dialog = AlertDialog.Current!;
            Assert.Equal("Fish", ((EditText)dialog.View!).Text);
            ((EditText)dialog.View!).Text = " Shark ";
            dialog.GetButton(DialogButtonType.Positive)!.PerformClick();
            Assert.Equal("Shark", typed);
            PlatformInput.OpenURL("https://example.org/x");
            Assert.Equal("https://example.org/x", activity.LastStartedIntent?.Data.ToString());

            string files = activity.FilesDir!.AbsolutePath;
            Assert.Equal(files, Directory.GetCurrentDirectory());
            Assert.Equal("ogg", File.ReadAllText(Path.Combine(files, "Audio", "theme.ogg")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(files, "logo.png")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(files, "Assets", "logo.png")));
            Assert.False(Directory.Exists(Path.Combine(files, "images")));

            var view = activity.ContentView!;
            Assert.True(view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 0, (0, 200f, 150f))));
            Assert.True(view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 0, (0, 200f, 150f))));
            // Reads a private static field of InputState by reflection; if the field is renamed,
            // the lookup gives null and GetValue throws, failing the test.
            T Input<T>(string field) => (T)typeof(InputState).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
            Assert.True(Input<bool>("s_nativeHadDown") && Input<bool>("s_nativeHadUp"));
            // After the Up, the touch count is back to 0 while the first touch keeps its last
            // position and both the down and up flags stay set.
            Assert.Equal(0, Input<int>("s_nativeTouchCount"));
            Assert.Equal(new Vector2(200f, 150f), Input<Vector2>("s_nativeTouch0Pos"));
        }
        finally
        {
            activity.PerformDestroy();
            Directory.SetCurrentDirectory(cwd);
            PlatformProfile.Current = profile;
            (GamePathHelper.ExternalStorageDirectory, GamePathHelper.DocumentsStorageDirectory) = (ext, docs);
            PlatformInput.RequestTextInput = null;
            PlatformInput.CustomOpenUrl = null;
            Directory.Delete(root, true);
        }
    }
}

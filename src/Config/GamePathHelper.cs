/*
 * Resolves the folders the game reads and writes, starting from one cached root directory. The
 * root is found by checking the working directory, then each ancestor of the application base
 * directory, against a set of marker files and folders. If nothing matches, it falls back to the
 * working directory. Each folder getter combines the root with a fixed subfolder and creates that
 * subfolder when it is missing. On Android, the saves and creatures folders sit under the user's
 * documents folder instead. OpenFolderInExplorer asks the OS shell to show a folder and logs any
 * failure instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Evolution.Config;

public static class GamePathHelper
{
    /// <summary>
    /// Caminho base para o armazenamento externo do Android (ex.: getExternalFilesDir()).
    /// </summary>
    public static string? ExternalStorageDirectory { get; set; }

    /// <summary>
    /// Caminho base para o armazenamento de Documentos privado do app (ex.: getDir("apk-docs")).
    /// </summary>
    public static string? DocumentsStorageDirectory { get; set; }

    private static string? _cachedGameRoot;

    /// <summary>
    /// Localiza dinamicamente o diretório raiz do repositório.
    /// </summary>
    public static string GameRoot
    {
        get
        {
            // A cached root is reused only while it still exists on disk; if it was removed, the
            // search below runs again and replaces the cached value.
            if (!string.IsNullOrEmpty(_cachedGameRoot) && Directory.Exists(_cachedGameRoot))
            {
                return _cachedGameRoot;
            }

            string currentDir = Directory.GetCurrentDirectory();

            // 0) Inicial: verificar se o próprio CWD é o diretório raiz do repositório
            if (IsProjectRoot(currentDir))
            {
                _cachedGameRoot = Path.GetFullPath(currentDir);
                return _cachedGameRoot;
            }

            // 1) Subir a partir do app base dir (AppDomain.BaseDirectory)
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Checks the base directory and then each ancestor in turn. The loop stops at the
            // filesystem root, where GetParent returns null, or when the parent's full name equals
            // the current path ignoring case, which prevents looping in place.
            while (!string.IsNullOrEmpty(baseDir))
            {
                if (IsProjectRoot(baseDir))
                {
                    _cachedGameRoot = Path.GetFullPath(baseDir);
                    return _cachedGameRoot;
                }

                var parentInfo = Directory.GetParent(baseDir);
                if (parentInfo == null || parentInfo.FullName.Equals(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                baseDir = parentInfo.FullName;
            }

            // 2) Fallback para o CWD se nada for encontrado
            _cachedGameRoot = Directory.Exists(currentDir) ? Path.GetFullPath(currentDir) : AppDomain.CurrentDomain.BaseDirectory;
            return _cachedGameRoot;
        }
    }

    /// <summary>
    /// A folder counts as the root if it holds the project file, or Program.cs beside a Rendering
    /// folder, or both Assets and Ecosystem folders. The checks run in that order and the first
    /// match wins. Blank or nonexistent paths are rejected before any check.
    /// </summary>
    private static bool IsProjectRoot(string dir)
    {
        if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
        {
            return false;
        }

        if (File.Exists(Path.Combine(dir, "Evolution.csproj")))
        {
            return true;
        }

        if (File.Exists(Path.Combine(dir, "Program.cs")) &&
            Directory.Exists(Path.Combine(dir, "Rendering")))
        {
            return true;
        }

        if (Directory.Exists(Path.Combine(dir, "Assets")) &&
            Directory.Exists(Path.Combine(dir, "Ecosystem")))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Like the other getters, it re-reads GameRoot on each call and creates the folder on demand,
    /// so the caller always receives an existing path.
    /// </summary>
    public static string GetTelemetryDirectory()
    {
        string dir = Path.Combine(GameRoot, "Telemetry");
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        return dir;
    }

    public static string GetExportsDirectory(string? subfolder = null)
    {
        // A null or blank subfolder yields the Exports folder itself. Otherwise, for example,
        // "Runs" yields root/Exports/Runs, and CreateDirectory also creates Exports if it is
        // missing.
        string exportDir = string.IsNullOrWhiteSpace(subfolder)
            ? Path.Combine(GameRoot, "Exports")
            : Path.Combine(GameRoot, "Exports", subfolder);

        if (!Directory.Exists(exportDir))
        {
            Directory.CreateDirectory(exportDir);
        }
        return exportDir;
    }

    public static string GetSavesDirectory()
    {
        // On Android the folder goes under MyDocuments rather than GameRoot. An empty documents
        // path falls back to the working directory.
        if (OperatingSystem.IsAndroid())
        {
            string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(documentsDir))
            {
                documentsDir = Directory.GetCurrentDirectory();
            }

            var savesEx = Path.Combine(documentsDir, "Saves");
            if (!Directory.Exists(savesEx))
            {
                Directory.CreateDirectory(savesEx);
            }

            return savesEx;
        }

        string savesDir = Path.Combine(GameRoot, "Saves");
        if (!Directory.Exists(savesDir))
        {
            Directory.CreateDirectory(savesDir);
        }
        return savesDir;
    }

    public static string GetCreaturesDirectory()
    {
        // Same Android placement and fallback as the saves folder, with a Creatures subfolder.
        if (OperatingSystem.IsAndroid())
        {
            string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(documentsDir))
            {
                documentsDir = Directory.GetCurrentDirectory();
            }

            var creaturesEx = Path.Combine(documentsDir, "Creatures");
            if (!Directory.Exists(creaturesEx))
            {
                Directory.CreateDirectory(creaturesEx);
            }

            return creaturesEx;
        }

        string creaturesDir = Path.Combine(GameRoot, "Creatures");
        if (!Directory.Exists(creaturesDir))
        {
            Directory.CreateDirectory(creaturesDir);
        }
        return creaturesDir;
    }

    public static void OpenFolderInExplorer(string folderPath)
    {
        try
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // With UseShellExecute and the open verb, the OS shell opens the folder path in its
            // default file browser. The folder is created first so the open never targets a
            // missing path.
            Process.Start(new ProcessStartInfo
            {
                FileName = folderPath,
                UseShellExecute = true,
                Verb = "open"
            });
        }
        catch (Exception ex)
        {
            // Failures from either creating the folder or starting the shell end here. They are
            // written to standard error and not rethrown.
            Console.Error.WriteLine($"[GamePathHelper] Falha ao abrir pasta no Explorer: {ex.Message}");
        }
    }
}

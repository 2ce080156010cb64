/*
 * Keeps an in-memory list of creature templates and mirrors it as JSON into every storage
 * directory: one database.json holding all templates, plus one loose file per template. The
 * constructor writes the built-in templates when no storage directory holds any JSON, then LoadAll
 * rebuilds the list from disk. In that reload the first directory wins each name, and within a
 * directory the database wins over loose files. Public methods that touch the list hold _lock,
 * readers return Clone results, and each mutation ends by rewriting all files through
 * PersistToDisk. Names are matched ignoring case throughout, so "Fish" and "fish" are one
 * template.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evolution.Config;
using Evolution.Physics2D;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// Persistence manager for creature templates stored on disk as JSON.
/// Keeps a database.json database and individual .json templates inside the Creatures directory.
/// </summary>
public sealed class CreatureRepository
{
    /// <summary>
    /// Working set of templates. Names stay unique ignoring case because Save replaces in place,
    /// Duplicate picks a free name and LoadAll skips names it has already loaded.
    /// </summary>
    private readonly List<CreatureTemplate> _templates = new();
    /// <summary>
    /// Held by every public method that reads or changes _templates, so a mutation and its
    /// PersistToDisk run as one step relative to other callers.
    /// </summary>
    private readonly object _lock = new();

    public CreatureRepository()
    {
        // Runs before LoadAll. When no directory has database.json or any other .json file, it
        // writes the built-in set so LoadAll has something to read. If that write fails, LoadAll
        // finds nothing and seeds again in memory.
        EnsureDatabaseExists();
        LoadAll();
    }

    public IReadOnlyList<CreatureTemplate> GetAll()
    {
        lock (_lock)
        {
            // Callers get a new list of Clone results, not _templates or the stored instances;
            // changes reach the repository only through Save.
            return _templates.Select(t => t.Clone()).ToList();
        }
    }

    public static bool IsViableForEcosystem(CreatureTemplate? t)
    {
        if (t == null)
        {
            return false;
        }

        // A body needs at least two joints, one bone and one muscle. For example, a template with
        // three joints and two bones but no muscle is rejected, and so is null.
        if (t.Joints.Count < 2 || t.Bones.Count < 1 || t.Muscles.Count < 1)
        {
            return false;
        }

        return true;
    }

    public IReadOnlyList<CreatureTemplate> GetNativePool()
    {
        lock (_lock)
        {
            // A template must be both flagged for the native pool and viable, so a flagged
            // template with a single joint is left out without notice.
            return _templates
                .Where(t => t.AddToNativePool && IsViableForEcosystem(t))
                .Select(t => t.Clone())
                .ToList();
        }
    }

    public CreatureTemplate? GetByName(string name)
    {
        lock (_lock)
        {
            // Returns null when no name matches ignoring case; a match comes back as a Clone
            // result, not the stored object.
            return _templates.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Clone();
        }
    }

    public void Save(CreatureTemplate template)
    {
        lock (_lock)
        {
            // The stored entry is the Clone result, not the caller's instance.
            var clone = template.Clone();
            // An existing entry with the same name ignoring case is replaced at its index, keeping
            // list and file order. A template whose name was changed is added as a new entry, and
            // the old one remains.
            int idx = _templates.FindIndex(t => t.Name.Equals(clone.Name, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0)
            {
                _templates[idx] = clone;
            }
            else
            {
                _templates.Add(clone);
            }

            // Rewrites database.json and every loose file in all storage directories. Write errors
            // are only logged, so Save gives no sign of a failed write.
            PersistToDisk();
        }
    }

    public bool Duplicate(string name)
    {
        lock (_lock)
        {
            var template = _templates.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (template == null)
            {
                return false;
            }

            var clone = template.Clone();
            // The copy suffix is appended once per call; a number is added when that name is
            // already taken, so each copy keeps its own entry and file on disk.
            string baseName = template.Name + " (Cópia)";
            string newName = baseName;
            int copyIndex = 2;
            // Worked: duplicating "Fish" gives "Fish (Cópia)". A second call finds that name taken
            // and tries "Fish (Cópia) 2", then "Fish (Cópia) 3", and so on.
            while (_templates.Any(t => t.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
            {
                newName = baseName + " " + copyIndex++;
            }
            clone.Name = newName;
            _templates.Add(clone);
            PersistToDisk();
            return true;
        }
    }

    public bool ToggleNativePool(string name)
    {
        lock (_lock)
        {
            var template = _templates.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (template == null)
            {
                return false;
            }

            // Flips the flag on the stored instance itself. GetNativePool still drops the template
            // if it is not viable.
            template.AddToNativePool = !template.AddToNativePool;
            PersistToDisk();
            return true;
        }
    }

    public bool Delete(string name)
    {
        lock (_lock)
        {
            // Removes every entry matching ignoring case, which is at most one while names stay
            // unique.
            var removed = _templates.RemoveAll(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
            {
                // The loose file name is built from the name argument with the same sanitizing
                // PersistToDisk uses. Removing that file matters because LoadAll's loose-file scan
                // would otherwise bring the template back.
                string safeName = GetSafeFileName(name) + ".json";
                var dirs = GetStorageDirectories();
                foreach (var dir in dirs)
                {
                    try
                    {
                        string filePath = Path.Combine(dir, safeName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception delEx)
                    {
                        Console.WriteLine($"[CreatureRepository] Delete file note: {delEx.Message}");
                    }
                }

                // Rewriting database.json drops the template from the central list in every
                // directory.
                PersistToDisk();
                return true;
            }

            return false;
        }
    }

    public static string GetSafeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            name = "Creature";
        }

        char[] invalidChars = Path.GetInvalidFileNameChars();
        var sb = new StringBuilder(name.Length);
        foreach (char c in name)
        {
            // Besides the platform's invalid file-name characters, the Windows-reserved characters
            // are replaced explicitly, so a name maps to the same file on every platform. For
            // example, "Eel: v2?" becomes "Eel_ v2_".
            if (Array.IndexOf(invalidChars, c) >= 0 || c == '/' || c == '\\' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|')
            {
                sb.Append('_');
            }
            else
            {
                sb.Append(c);
            }
        }

        // Trimming runs after replacement, so leading or trailing spaces are dropped but
        // underscores are kept. A name that trims to nothing falls back to "Creature".
        string safe = sb.ToString().Trim();
        return string.IsNullOrEmpty(safe) ? "Creature" : safe;
    }

    /// <summary>
    /// Order matters: LoadAll gives the first directory holding a name precedence, while
    /// PersistToDisk writes the same data to every entry. Directories are listed whether or not
    /// they exist yet.
    /// </summary>
    public static List<string> GetStorageDirectories()
    {
        var dirs = new List<string>();
        if (OperatingSystem.IsAndroid())
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(documents))
            {
                // Falls back to the working directory when the documents folder path is empty.
                documents = Directory.GetCurrentDirectory();
            }

            string p1 = Path.Combine(documents, "Creatures");
            if (!dirs.Contains(p1))
            {
                dirs.Add(p1);
            }

            // Extra Android locations from GamePathHelper are added only when set. The Contains
            // checks keep an exact duplicate path from being read and written twice.
            if (!string.IsNullOrEmpty(GamePathHelper.ExternalStorageDirectory))
            {
                string p2 = Path.Combine(GamePathHelper.ExternalStorageDirectory, "Creatures");
                if (!dirs.Contains(p2))
                {
                    dirs.Add(p2);
                }
            }

            if (!string.IsNullOrEmpty(GamePathHelper.DocumentsStorageDirectory))
            {
                string p3 = Path.Combine(GamePathHelper.DocumentsStorageDirectory, "Creatures");
                if (!dirs.Contains(p3))
                {
                    dirs.Add(p3);
                }
            }
        }
        else
        {
            string p1 = GamePathHelper.GetCreaturesDirectory();
            if (!dirs.Contains(p1))
            {
                dirs.Add(p1);
            }

            // The folder next to the application binaries is a second location; when it equals the
            // GamePathHelper path it is listed only once.
            string p2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Creatures");
            if (!dirs.Contains(p2))
            {
                dirs.Add(p2);
            }
        }

        return dirs;
    }

    public void LoadAll()
    {
        lock (_lock)
        {
            // Clearing first makes this a full reload, so in-memory templates not found on disk
            // are dropped.
            _templates.Clear();
            // Names seen so far, ignoring case. The first copy of a name wins, across directories
            // in GetStorageDirectories order and, within one directory, database.json entries
            // before loose files.
            var loadedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var storageDirs = GetStorageDirectories();

            foreach (var dir in storageDirs)
            {
                if (!Directory.Exists(dir))
                {
                    continue;
                }

                // 1. Read the central database.json
                string dbPath = Path.Combine(dir, "database.json");
                if (File.Exists(dbPath))
                {
                    try
                    {
                        string json = File.ReadAllText(dbPath);
                        // A parse failure lands in the catch below and skips only this directory's
                        // database; the loose-file scan for the same directory still runs.
                        var db = JsonSerializer.Deserialize(json, EvolutionJsonContext.Default.CreatureDatabaseDTO);
                        if (db?.Templates != null)
                        {
                            foreach (var dto in db.Templates)
                            {
                                if (!loadedNames.Contains(dto.Name))
                                {
                                    var loadedTemplate = dto.ToTemplate();
                                    // A template with this name is dropped on load and never
                                    // enters loadedNames or _templates, so the next persist leaves
                                    // it out of database.json.
                                    if (loadedTemplate.Name.Equals("Frogger", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Completely retire Frogger from the ecosystem pool
                                        continue;
                                    }

                                    // Shrink oversized templates from databases older than version 5
                                    if (db.Version < 5 && loadedTemplate.Joints.Count > 0)
                                    {
                                        // The bounding box of joint positions decides the rescale
                                        // by its larger side. Worked: joints spanning X from -80
                                        // to 80 and Y from -20 to 20 give 160, which is above 120,
                                        // so the template is scaled by 0.45; a 100 by 100 spread
                                        // stays as it is.
                                        double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
                                        foreach (var j in loadedTemplate.Joints)
                                        {
                                            if (j.RelativePosition.X < minX) minX = j.RelativePosition.X;
                                            if (j.RelativePosition.X > maxX) maxX = j.RelativePosition.X;
                                            if (j.RelativePosition.Y < minY) minY = j.RelativePosition.Y;
                                            if (j.RelativePosition.Y > maxY) maxY = j.RelativePosition.Y;
                                        }
                                        double maxDimension = Math.Max(maxX - minX, maxY - minY);
                                        // Only databases with Version below 5 reach this.
                                        // PersistToDisk writes Version 5, so once the rewrite
                                        // after loading succeeds, the shrink is not applied again
                                        // on the next load.
                                        if (maxDimension > 120.0)
                                        {
                                            loadedTemplate.ScaleMorphology(0.45);
                                        }
                                    }

                                    _templates.Add(loadedTemplate);
                                    loadedNames.Add(loadedTemplate.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[CreatureRepository] Erro ao ler database.json em '{dir}': {ex.Message}");
                    }
                }

                // 2. Scan for individual *.json template files inside the directory (user-provided or exported)
                try
                {
                    // Loose files are taken as they are, with no rescale, because that rule keys
                    // off the database version only; the retired Frogger is still skipped.
                    var jsonFiles = Directory.GetFiles(dir, "*.json");
                    foreach (var file in jsonFiles)
                    {
                        var fileName = Path.GetFileName(file);
                        // database.json was already read above with a different schema, so the
                        // loose-file scan skips it.
                        if (fileName.Equals("database.json", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        try
                        {
                            string json = File.ReadAllText(file);
                            var dto = JsonSerializer.Deserialize(json, EvolutionJsonContext.Default.CreatureDataDTO);
                            // Files that parse but lack a name are ignored. Any file that fails to
                            // read or parse is skipped without a log, so unrelated JSON in the
                            // folder does not stop the scan.
                            if (dto != null && !string.IsNullOrWhiteSpace(dto.Name))
                            {
                                if (!loadedNames.Contains(dto.Name))
                                {
                                    var loadedTemplate = dto.ToTemplate();
                                    if (loadedTemplate.Name.Equals("Frogger", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    _templates.Add(loadedTemplate);
                                    loadedNames.Add(loadedTemplate.Name);
                                }
                            }
                        }
                        catch
                        {
                            // Skip invalid/unrelated json files silently
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[CreatureRepository] Erro ao varrer arquivos individuais em '{dir}': {ex.Message}");
                }
            }

            // 3. Inicializar com biótipos paramétricos nativos se nada foi encontrado nos caminhos de storage
            if (_templates.Count == 0)
            {
                // SeedDefaultTemplates persists on its own, so returning here skips a second
                // write.
                SeedDefaultTemplates();
                return;
            }

            // 4. Sempre persistir o conjunto consolidado carregado
            PersistToDisk();
        }
    }

    private void PersistToDisk()
    {
        try
        {
            var storageDirs = GetStorageDirectories();
            // Every write stamps Version 5, which is the value LoadAll checks before rescaling.
            var dbDTO = new CreatureDatabaseDTO { Version = 5 };
            foreach (var t in _templates)
            {
                dbDTO.Templates.Add(CreatureDataDTO.FromTemplate(t));
            }

            // Serialized once and written unchanged to every directory.
            string dbJson = JsonSerializer.Serialize(dbDTO, EvolutionJsonContext.Default.CreatureDatabaseDTO);

            // Each directory has its own try, so one unwritable location does not stop the others;
            // missing directories are created first.
            foreach (var dir in storageDirs)
            {
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // Write central database.json
                    string dbPath = Path.Combine(dir, "database.json");
                    File.WriteAllText(dbPath, dbJson);

                    // Additionally write individual .json files for every template (for external ease of use/editing)
                    foreach (var t in _templates)
                    {
                        // Each template has its own try, so one failure does not stop the rest.
                        // Files of templates no longer in the list are not removed here; Delete
                        // handles that.
                        try
                        {
                            var dto = CreatureDataDTO.FromTemplate(t);
                            string individualJson = JsonSerializer.Serialize(dto, EvolutionJsonContext.Default.CreatureDataDTO);
                            string safeIndividualName = GetSafeFileName(t.Name) + ".json";
                            string individualPath = Path.Combine(dir, safeIndividualName);
                            File.WriteAllText(individualPath, individualJson);
                        }
                        catch (Exception indEx)
                        {
                            Console.WriteLine($"[CreatureRepository] Erro ao salvar arquivo individual '{t.Name}': {indEx.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[CreatureRepository] Erro ao gravar no diretório '{dir}': {ex.Message}");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CreatureRepository] Erro geral ao persistir criaturas: {ex.Message}");
        }
    }

    private void EnsureDatabaseExists()
    {
        var dirs = GetStorageDirectories();
        bool found = false;
        foreach (var dir in dirs)
        {
            if (!Directory.Exists(dir))
            {
                continue;
            }

            string dbPath = Path.Combine(dir, "database.json");
            // Any .json file counts, not only database.json, so a directory holding just loose
            // templates prevents seeding.
            if (File.Exists(dbPath) || Directory.GetFiles(dir, "*.json").Length > 0)
            {
                found = true;
                break;
            }
        }

        if (!found)
        {
            SeedDefaultTemplates();
        }
    }

    private void SeedDefaultTemplates()
    {
        // Replaces the whole list with the seven built-in templates, flags all of them for the
        // native pool and writes them out. It is called from the constructor without _lock and
        // from LoadAll while _lock is held.
        _templates.Clear();
        _templates.Add(CreatureTemplate.CreateFish());
        _templates.Add(CreatureTemplate.CreateSnake());
        _templates.Add(CreatureTemplate.CreateManta());
        _templates.Add(CreatureTemplate.CreateJellyfish());
        _templates.Add(CreatureTemplate.CreateEel());
        _templates.Add(CreatureTemplate.CreateTrilobite());
        _templates.Add(CreatureTemplate.CreateCephalopod());

        foreach (var t in _templates)
        {
            t.AddToNativePool = true;
        }

        PersistToDisk();
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
}

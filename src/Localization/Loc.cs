/*
 * Holds the display language in one static field and picks between paired Portuguese and English
 * strings on every read, so text changes as soon as the language does. The static constructor
 * restores a saved choice from a small text file, or falls back to the OS UI culture; setting the
 * language through the property writes the file again. TranslateSpeciesName maps known species
 * names between the two languages and keeps any suffix, such as an ID, after a recognized prefix.
 */
using System;

namespace Evolution.Localization;

/// <summary>
/// Static localization provider with live runtime in-memory language toggling.
/// </summary>
public static class Loc
{
    private static AppLanguage _currentLanguage;

    /// <summary>
    /// Gets or sets the current active language.
    /// </summary>
    public static AppLanguage CurrentLanguage
    {
        get => _currentLanguage;
        set
        {
            // Writes the file only when the value actually changes, so setting the current
            // language does no disk I/O.
            if (_currentLanguage != value)
            {
                _currentLanguage = value;
                SaveLanguagePreference();
            }
        }
    }

    /// <summary>
    /// Gets whether the current language is English.
    /// </summary>
    public static bool IsEnglish => _currentLanguage == AppLanguage.English;

    /// <summary>
    /// Gets whether the current language is Portuguese.
    /// </summary>
    public static bool IsPortuguese => _currentLanguage == AppLanguage.Portuguese;

    /// <summary>
    /// Runs once, before any member is first used; loading assigns the field directly rather than
    /// through the property, so startup does not write the file back.
    /// </summary>
    static Loc()
    {
        LoadLanguagePreference();
    }

    /// <summary>
    /// Toggles the active language between Portuguese and English at runtime.
    /// </summary>
    public static void ToggleLanguage()
    {
        // Goes through the property, so each toggle is also persisted.
        CurrentLanguage = IsEnglish ? AppLanguage.Portuguese : AppLanguage.English;
    }

    /// <summary>
    /// Returns the English string if the language is English, and the Portuguese string otherwise.
    /// </summary>
    /// <param name="pt">Portuguese string.</param>
    /// <param name="en">English string.</param>
    /// <returns>The localized string for the current language.</returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static string T(string pt, string en)
    {
        // Any language other than English returns the Portuguese argument; e.g. T("Salvar",
        // "Save") yields "Save" only in English.
        return _currentLanguage == AppLanguage.English ? en : pt;
    }

    // --- Dynamic UI Strings Properties ---

    public static string Joint => IsEnglish ? "Joint" : "Junta";
    public static string Muscle => IsEnglish ? "Muscle" : "Músculo";
    public static string Bone => IsEnglish ? "Bone" : "Osso";
    public static string Eye => IsEnglish ? "Eye" : "Olho";
    public static string Mouth => IsEnglish ? "Mouth" : "Boca";
    public static string Antenna => IsEnglish ? "Antenna" : "Antena";
    public static string Fin => IsEnglish ? "Fin" : "Barbatana";
    public static string Move => IsEnglish ? "Move" : "Mover";
    public static string Delete => IsEnglish ? "Delete" : "Apagar";
    public static string Symmetry => IsEnglish ? "Symmetry" : "Simetria";
    /// <summary>
    /// The property is named Test, but its text is "Simulate"/"Simular".
    /// </summary>
    public static string Test => IsEnglish ? "Simulate" : "Simular";
    public static string Save => IsEnglish ? "Save" : "Salvar";
    public static string Load => IsEnglish ? "Load" : "Carregar";
    public static string Clear => IsEnglish ? "Clear" : "Limpar";
    public static string Close => IsEnglish ? "Close" : "Fechar";
    public static string Cancel => IsEnglish ? "Cancel" : "Cancelar";
    public static string Confirm => IsEnglish ? "Confirm" : "Confirmar";
    public static string Back => IsEnglish ? "Back" : "Voltar";
    public static string Reset => IsEnglish ? "Reset" : "Reiniciar";
    public static string Resume => IsEnglish ? "Resume" : "Retomar";
    public static string Pause => IsEnglish ? "Pause" : "Pausar";
    public static string Generation => IsEnglish ? "Generation" : "Geração";
    public static string Epoch => IsEnglish ? "Epoch" : "Época";
    public static string Population => IsEnglish ? "Population" : "População";
    public static string Player => IsEnglish ? "Player" : "Jogador";
    public static string Native => IsEnglish ? "Native" : "Nativo";
    public static string Herbivore => IsEnglish ? "Herbivore" : "Herbívoro";
    public static string Carnivore => IsEnglish ? "Carnivore" : "Carnívoro";
    public static string Energy => IsEnglish ? "Energy" : "Energia";
    public static string Fitness => IsEnglish ? "Fitness" : "Aptidão";
    public static string Health => IsEnglish ? "Health" : "Saúde";
    public static string Age => IsEnglish ? "Age" : "Idade";
    public static string Speed => IsEnglish ? "Speed" : "Velocidade";

    /// <summary>
    /// Translates a species name between English and Portuguese based on the current language.
    /// Handles the half-translated strings gracefully (e.g. "Fauna Nativa" + random ID suffix).
    /// </summary>
    /// <param name="name">The species name to translate.</param>
    /// <returns>The translated species name.</returns>
    public static string TranslateSpeciesName(string name)
    {
        // Null, empty or whitespace-only input yields an empty string in both directions.
        if (string.IsNullOrWhiteSpace(name)) return "";

        // English-to-Portuguese path: exact, case-sensitive matches come first; then "Native
        // Fauna" or "Player Creature" prefixes are matched ignoring case and their tails kept,
        // e.g. "Native Fauna 7A" becomes "Fauna Nativa 7A"; anything else passes through
        // unchanged.
        if (!IsEnglish)
        {
            // EN to PT translation
            return name switch
            {
                "Reef Fish" => "Peixe de Recife",
                "Sea Serpent" => "Serpente Marinha",
                "Manta Ray" => "Arraia Manta",
                "Abyssal Jellyfish" => "Medusa Abissal",
                "Pelagic Eel" => "Enguia Pelágica",
                "Benthic Trilobite" => "Trilobita Bêntico",
                "Armored Trilobite" => "Trilobita Blindado",
                "Cephalopod" => "Cefalópode",
                "Abyssal Squid" => "Lula Abissal",
                "Fish" => "Peixe",
                "Snake" => "Serpente",
                "Jellyfish" => "Medusa",
                "Eel" => "Enguia",
                "Trilobite" => "Trilobita",
                _ => name.StartsWith("Native Fauna", StringComparison.OrdinalIgnoreCase)
                    ? "Fauna Nativa" + name.Substring("Native Fauna".Length)
                    : name.StartsWith("Player Creature", StringComparison.OrdinalIgnoreCase)
                        ? "Criatura do Jogador" + name.Substring("Player Creature".Length)
                        : name
            };
        }
        else
        {
            // PT to EN translation
            if (name.StartsWith("[HOF] ", StringComparison.OrdinalIgnoreCase))
            {
                // Drops the six-character "[HOF] " prefix; e.g. "[HOF] Peixe #3" gives inner
                // "Peixe #3", hashIdx 6, species "Peixe" → "Fish", suffix "#3", result "[HOF] Fish
                // #3". The prefix is matched ignoring case but always rewritten as "[HOF] ".
                var inner = name.Substring(6);
                int hashIdx = inner.LastIndexOf('#');
                // LastIndexOf keeps any earlier '#' inside the species part; hashIdx > 0 needs
                // text before the '#', otherwise the whole inner string is translated.
                if (hashIdx > 0)
                {
                    string speciesName = inner.Substring(0, hashIdx).Trim();
                    string suffix = inner.Substring(hashIdx);
                    return "[HOF] " + TranslateSpeciesName(speciesName) + " " + suffix;
                }
                return "[HOF] " + TranslateSpeciesName(inner);
            }

            // The tail after each prefix is kept verbatim, so "Fauna Nativa 12" becomes "Native
            // Fauna 12"; prefixes are matched ignoring case.
            if (name.StartsWith("Fauna Nativa", StringComparison.OrdinalIgnoreCase))
            {
                return "Native Fauna" + name.Substring("Fauna Nativa".Length);
            }

            if (name.StartsWith("Criatura do Jogador", StringComparison.OrdinalIgnoreCase))
            {
                return "Player Creature" + name.Substring("Criatura do Jogador".Length);
            }

            // Any name that begins with "Jogador" has those seven characters replaced by "Player",
            // and the rest is kept.
            if (name.StartsWith("Jogador", StringComparison.OrdinalIgnoreCase))
            {
                return "Player" + name.Substring("Jogador".Length);
            }

            // Only this lookup trims, so surrounding whitespace still matches; an unmatched name
            // comes back in its original, untrimmed form, and "Manta" maps to itself.
            var trimmedName = name.Trim();
            return trimmedName switch
            {
                "Peixe de Recife" => "Reef Fish",
                "Serpente Marinha" => "Sea Serpent",
                "Arraia Manta" => "Manta Ray",
                "Medusa Abissal" => "Abyssal Jellyfish",
                "Enguia Pelágica" => "Pelagic Eel",
                "Trilobita Bêntico" => "Benthic Trilobite",
                "Trilobita Blindado" => "Armored Trilobite",
                "Cefalópode" => "Cephalopod",
                "Lula Abissal" => "Abyssal Squid",
                "Peixe" => "Fish",
                "Serpente" => "Snake",
                "Manta" => "Manta",
                "Medusa" => "Jellyfish",
                "Enguia" => "Eel",
                "Trilobita" => "Trilobite",
                _ => name
            };
        }
    }

    // --- Persistence ---

    private static string GetConfigFilePath()
    {
        // Falls back from the saves directory to the user's Documents folder, then to a bare file
        // name resolved against the working directory.
        try
        {
            return System.IO.Path.Combine(Evolution.Config.GamePathHelper.GetSavesDirectory(), "language.cfg");
        }
        catch
        {
            try
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "language.cfg");
            }
            catch
            {
                return "language.cfg";
            }
        }
    }

    private static void SaveLanguagePreference()
    {
        try
        {
            var path = GetConfigFilePath();
            var dir = System.IO.Path.GetDirectoryName(path);
            // A bare file name has no directory part, so creation is skipped for it.
            if (!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            // Stores "en" for English and "pt" for any other value.
            System.IO.File.WriteAllText(path, _currentLanguage == AppLanguage.English ? "en" : "pt");
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed; the in-memory language has already changed and
            // stays in effect.
            Console.WriteLine($"[Loc] Failed to save language preference: {ex.Message}");
        }
    }

    private static void LoadLanguagePreference()
    {
        try
        {
            var path = GetConfigFilePath();
            if (System.IO.File.Exists(path))
            {
                // Trimming and lowercasing accept input such as "EN\n" or "English".
                var content = System.IO.File.ReadAllText(path).Trim().ToLowerInvariant();
                if (content == "en" || content == "english")
                {
                    _currentLanguage = AppLanguage.English;
                    return;
                }
                if (content == "pt" || content == "portuguese")
                {
                    _currentLanguage = AppLanguage.Portuguese;
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            // A read error, a missing file or unrecognized content all fall through to the
            // culture-based default below.
            Console.WriteLine($"[Loc] Failed to load language preference: {ex.Message}");
        }

        // Default fallback to system culture
        try
        {
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            // Any two-letter code other than "pt" selects English; e.g. pt-BR gives "pt" and keeps
            // Portuguese, while fr-FR gives "fr" and selects English.
            if (culture.TwoLetterISOLanguageName.ToLowerInvariant() != "pt")
            {
                _currentLanguage = AppLanguage.English;
                return;
            }
        }
        catch
        {
        }

        // Reached when the UI culture is Portuguese or when reading the culture threw.
        _currentLanguage = AppLanguage.Portuguese;
    }
}

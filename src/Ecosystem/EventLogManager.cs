/*
 * Keeps a bounded, newest-first log of bilingual event messages and turns population statistics
 * into logged events. Writers call LogEvent directly or through the helpers. These detect species
 * extinctions and reappearances between two count snapshots, hall-of-fame records, and new
 * all-time highs of species or population. Readers take Entries, which returns a copy made under
 * the lock, and Clear empties the log and resets the stored maxima.
 */
using System.Collections.Generic;
using System.Linq;
using Evolution.Localization;

namespace Evolution.Ecosystem
{
    public sealed class EventLogEntry
    {
        public double TimeStamp { get; init; }
        public string MessagePt { get; init; } = "";
        public string MessageEn { get; init; } = "";
        /// <summary>
        /// Evaluated on every read from both stored texts, so the entry keeps both languages and
        /// picks one only when displayed.
        /// </summary>
        public string Message => Evolution.Localization.Loc.T(MessagePt, MessageEn);
        public EventSeverity Severity { get; init; } = EventSeverity.Info;
    }

    public sealed class EventLogManager
    {
        private readonly List<EventLogEntry> _entries = new();
        private readonly object _lock = new();

        public const int MaxEntries = 100;

        private int _allTimeMaxSpecies = 0;
        private int _allTimeMaxPopulation = 0;

        public IReadOnlyList<EventLogEntry> Entries
        {
            get
            {
                lock (_lock)
                {
                    // An array copy lets callers iterate while other threads keep logging.
                    return _entries.ToArray();
                }
            }
        }

        public void LogEvent(string messagePt, string messageEn, EventSeverity severity, double timeStamp)
        {
            lock (_lock)
            {
                // Inserting at index 0 keeps the newest entry first. Once the count passes
                // MaxEntries, the last and oldest entry is dropped, so the list never holds more
                // than 100.
                _entries.Insert(0, new EventLogEntry
                {
                    TimeStamp = timeStamp,
                    MessagePt = messagePt,
                    MessageEn = messageEn,
                    Severity = severity
                });

                if (_entries.Count > MaxEntries)
                {
                    _entries.RemoveAt(_entries.Count - 1);
                }
            }
        }

        public void LogEvent(string message, EventSeverity severity, double timeStamp)
        {
            // The single text is stored as both language versions.
            LogEvent(message, message, severity, timeStamp);
        }

        public void LogHallOfFameRecord(string bucket, int creatureId, double fitness, double timeStamp)
        {
            // The Portuguese text shows the raw bucket name, while the English text passes it
            // through Loc.TranslateSpeciesName. Fitness is printed with one decimal.
            LogEvent(
                $"Novo recorde de aptidão no bucket [{bucket}]: {fitness:F1} (Organismo #{creatureId})",
                $"New fitness record in bucket [{Loc.TranslateSpeciesName(bucket)}]: {fitness:F1} (Organism #{creatureId})",
                EventSeverity.Success,
                timeStamp);
        }

        public void CheckSpeciesTransitions(Dictionary<string, int> currentCounts, Dictionary<string, int> previousCounts, double timeStamp)
        {
            // Check for Extinctions
            foreach (var kvp in previousCounts)
            {
                // A species counts as extinct when it had members before and is now absent or at
                // zero. Keys that appear only in currentCounts are handled by the second loop.
                if (kvp.Value > 0)
                {
                    if (!currentCounts.TryGetValue(kvp.Key, out int currentVal) || currentVal == 0)
                    {
                        LogEvent(
                            $"Espécie [{kvp.Key}] entrou em extinção no ecossistema!",
                            $"Species [{Loc.TranslateSpeciesName(kvp.Key)}] went extinct in the ecosystem!",
                            EventSeverity.Danger,
                            timeStamp);
                    }
                }
            }

            // Check for Emergencies / Reappearances
            foreach (var kvp in currentCounts)
            {
                if (kvp.Value > 0)
                {
                    // This covers both new keys and species returning from zero: previous {A:3}
                    // and current {A:0, B:2} log A as extinct and B as emerged.
                    if (!previousCounts.TryGetValue(kvp.Key, out int prevVal) || prevVal == 0)
                    {
                        LogEvent(
                            $"Espécie [{kvp.Key}] emergiu/ressurgiu no oceano ({kvp.Value} indivíduos)!",
                            $"Species [{Loc.TranslateSpeciesName(kvp.Key)}] emerged/reappeared in the ocean ({kvp.Value} individuals)!",
                            EventSeverity.Info,
                            timeStamp);
                    }
                }
            }
        }

        public void CheckAllTimeHighs(int currentPopulation, int currentSpecies, double timeStamp)
        {
            // A species record needs both a new maximum and more than 3 species, and a population
            // record needs more than 50. The maxima only rise, so a repeated equal value logs
            // once.
            if (currentSpecies > _allTimeMaxSpecies && currentSpecies > 3)
            {
                _allTimeMaxSpecies = currentSpecies;
                LogEvent(
                    $"Novo recorde histórico de biodiversidade: {currentSpecies} espécies coexistindo!",
                    $"New historic biodiversity record: {currentSpecies} species coexisting!",
                    EventSeverity.Success,
                    timeStamp);
            }

            if (currentPopulation > _allTimeMaxPopulation && currentPopulation > 50)
            {
                _allTimeMaxPopulation = currentPopulation;
                LogEvent(
                    $"Novo pico de biomassa populacional: {currentPopulation} organismos ativos!",
                    $"New peak of population biomass: {currentPopulation} active organisms!",
                    EventSeverity.Info,
                    timeStamp);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _entries.Clear();
                // Resetting the maxima lets the next run log its records again from scratch.
                _allTimeMaxSpecies = 0;
                _allTimeMaxPopulation = 0;
            }
        }
    }
}

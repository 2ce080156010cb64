/*
 * Tracks the epoch clock of a generational simulation and keeps one immutable GenerationRecord per
 * finished epoch, which it can export as CSV. Update advances the timer only while the phase is
 * Simulating, and it reports true once when the configured duration is reached, moving the phase
 * to Evaluating. TriggerEpochEnd forces the same state. The caller then gathers its metrics and
 * calls FinalizeEpoch, which derives a rolling fitness variance from History, appends the record,
 * advances the generation and returns to Simulating. RestoreState and Reset rewrite the counters
 * and History directly, and ExportHistoryCsv writes History to disk with a backup copy and file
 * retention.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Config;

namespace Evolution.Ecosystem
{
    /// <summary>
    /// Registro imutável consolidado ao final de cada Epoch (Geração).
    /// Extendido com genotype drift, métricas numéricas de motor celular (Kuramoto / Termodinâmica),
    /// campos de ocupação e disrupções de meio para telemetria em CSV e gráficos CPG.
    /// Suporta taxonomia motora por target_physical_morphology_id, motor experiments e Split-Brain QD niches.
    /// </summary>
    public sealed class GenerationRecord
    {
        /// <summary>
        /// Taken from CurrentGeneration before FinalizeEpoch increments it, so the first record is
        /// generation 1 unless RestoreState set another starting point.
        /// </summary>
        public int Generation { get; init; }
        public double BestFitness { get; init; }
        public double MeanFitness { get; init; }
        public double FitnessStdDev { get; init; }
        /// <summary>
        /// Population variance of MeanFitness over the newest epochs, the current one included,
        /// computed in FinalizeEpoch; it is 0 for the first two records in History.
        /// </summary>
        public double RollingMeanFitVariance { get; init; }
        public int SurvivorsCount { get; init; }
        public int TotalSpecies { get; init; }
        public double MeanGeneticDistance { get; init; }

        // ==========================================================
        // ADVANCED TELEMETRY (EVOLUTION & BIOFÍSICA CELULAR)
        // ==========================================================
        public double MeanThrustEfficiency { get; init; }
        /// <summary>
        /// Filled from the meanKuramotoOrder argument, which defaults to 1.0 rather than 0 when the
        /// caller leaves it out; the per-archetype Kuramoto values below use the same default.
        /// </summary>
        public double MeanKuramotoOrder { get; init; }
        public double MotorExperimentRatePerMin { get; init; }

        // Locomotor Splitting: Redistribuição por arquétipo
        public double MeanDisplacementWorm { get; init; }
        public double StdDisplacementWorm { get; init; }
        public double MeanDisplacementFish { get; init; }
        public double StdDisplacementFish { get; init; }
        public double MeanDisplacementRadial { get; init; }
        public double StdDisplacementRadial { get; init; }
        public double MeanThrustEffWorm { get; init; }
        public double MeanThrustEffFish { get; init; }
        public double MeanThrustEffRadial { get; init; }
        public double MeanKuramotoWorm { get; init; }
        public double MeanKuramotoFish { get; init; }
        public double MeanKuramotoRadial { get; init; }
        
        // Eventos de Interação Social & Metabólica da Geração
        public int MatingEventsThisGeneration { get; init; }
        public int BuddingEventsThisGeneration { get; init; }
        public int FissionEventsThisGeneration { get; init; }
        public int DiffusionSelectionsThisGeneration { get; init; }
        public int TotalPelletsConsumed { get; init; }
        public double TotalBiomassGained { get; init; }
        public double MeanEnergyLevel { get; init; }
        public double MeanMechanicalWork { get; init; }
        public double MeanBasalEnergyBurned { get; init; }

        // Eventos de Predação & Ecossistemas
        public int TotalPredationEventsThisGen { get; init; }
        public int TotalBitesInflictedThisGen { get; init; }
        public int TotalAmputationsThisGen { get; init; }
        public double TotalPredatorBiomassGained { get; init; }
        public int HerbivoreCount { get; init; }
        public int CarnivoreCount { get; init; }
        public int PelagicOccupancy { get; init; }
        public int ReefOccupancy { get; init; }
        public int AbyssalOccupancy { get; init; }
        public int KelpOccupancy { get; init; }

        // Métricas Acumuladas de Diagnóstico Split-Brain QD Grid
        public double PredationSuccessRate { get; init; }
        /// <summary>
        /// Defaults to 1.0 in FinalizeEpoch when not supplied, while PredationSuccessRate defaults
        /// to 0.0.
        /// </summary>
        public double PreyEvasionSuccessRate { get; init; }
        public int TotalHuntingPursuitsThisGen { get; init; }
        public int TotalThreatEncountersThisGen { get; init; }
        public int TotalSuccessfulEvasionsThisGen { get; init; }
        public int QDFilledNichesCount { get; init; }

        // ==========================================================
        // OPERAÇÕES SRE & ARQUEOLOGIA
        // ==========================================================
        public bool IsDisruptionActive { get; init; }
        /// <summary>
        /// Empty by default, so a record without a disruption exports an empty column.
        /// </summary>
        public string DisruptionEvent { get; init; } = "";
        /// <summary>
        /// Holds the elapsed EpochTimer at finalization, not the configured EpochDurationSeconds.
        /// It can exceed the setting by less than one Update step, equal it after TriggerEpochEnd,
        /// or be shorter if FinalizeEpoch runs before the epoch ends.
        /// </summary>
        public double EpochDuration { get; init; }
        /// <summary>
        /// True when AdjustDuration changed the duration by more than 0.01 s during this epoch;
        /// FinalizeEpoch clears the flag after copying it here.
        /// </summary>
        public bool EpochDurationChanged { get; init; }
        /// <summary>
        /// The simulationTime argument passed to FinalizeEpoch, in the caller's own time base.
        /// </summary>
        public double TimeStamp { get; init; }

        // Novos campos para análise arqueológica e diagnóstico de drift
        public int AmputationsThisGeneration { get; init; }
        public int PredationEventsThisGeneration { get; init; }
        public int CumulativePredationEventsSinceSessionStart { get; init; }
        public double MedianEnergyAtDeath { get; init; }
        public double MinEnergyAtDeath { get; init; }
        public double MaxEnergyAtDeath { get; init; }
        public int DeathsFromStarvation { get; init; }
        public int DeathsFromPredation { get; init; }
        public int DeathsFromOldAge { get; init; }
        public double MeanBiomassGainedPerCapita_Herbivore { get; init; }
        public double MeanBiomassGainedPerCapita_Carnivore { get; init; }

        /// <summary>
        /// The _Player and _Native fields split death causes, lifespans and burn rates by origin;
        /// FinalizeEpoch copies them as given, without checking them against the combined totals
        /// above.
        /// </summary>
        public int DeathsFromStarvation_Player { get; init; }
        public int DeathsFromStarvation_Native { get; init; }
        public int DeathsFromPredation_Player { get; init; }
        public int DeathsFromPredation_Native { get; init; }
        public int DeathsFromOldAge_Player { get; init; }
        public int DeathsFromOldAge_Native { get; init; }
        public double MeanLifespanTicks_Player { get; init; }
        public double MeanLifespanTicks_Native { get; init; }
        public double MeanEnergyBurnRatePerMuscle_Player { get; init; }
        public double MeanEnergyBurnRatePerMuscle_Native { get; init; }
    }

    /// <summary>
    /// Gerenciador de fases e ciclos de geração evolutiva do Ecossistema.
    /// </summary>
    public sealed class GenerationPhaseManager
    {
        /// <summary>
        /// Besides the constructor, only Update, TriggerEpochEnd, SetPhase, FinalizeEpoch,
        /// RestoreState and Reset change the phase.
        /// </summary>
        public EpochPhase CurrentPhase { get; private set; } = EpochPhase.Simulating;
        /// <summary>
        /// Seconds elapsed in the current epoch. It grows only in Update while Simulating, is set
        /// to the full duration by TriggerEpochEnd, and is zeroed by FinalizeEpoch and Reset.
        /// </summary>
        public double EpochTimer { get; private set; }
        /// <summary>
        /// Overwritten from config in the constructor, then changed only by AdjustDuration (kept
        /// within 5 to 300 s) and by RestoreState (taken as given).
        /// </summary>
        public double EpochDurationSeconds { get; private set; } = 60.0;
        public int CurrentGeneration { get; private set; } = 1;
        public int TotalEpochsCompleted { get; private set; }
        public bool IsGenerationalMode { get; set; } = true;
        public bool DurationChangedThisEpoch { get; private set; }
        /// <summary>
        /// One record per finalized epoch, in order of completion; the field is readonly, but the
        /// list's contents can still be changed by any caller.
        /// </summary>
        public readonly List<GenerationRecord> History = new();

        /// <summary>
        /// Fraction of the epoch elapsed, clamped to 0..1 so an overshoot still reads 1. Example:
        /// timer 45 and duration 60 give 0.75. A zero or negative duration yields 0 instead of a
        /// division.
        /// </summary>
        public double ProgressRatio => EpochDurationSeconds > 0.0 ? Math.Clamp(EpochTimer / EpochDurationSeconds, 0.0, 1.0) : 0.0;
        /// <summary>
        /// Floors at 0, so the value never turns negative when EpochTimer overshoots the duration.
        /// </summary>
        public double RemainingSeconds => Math.Max(0.0, EpochDurationSeconds - EpochTimer);

        /// <summary>
        /// Copies the duration and initial mode from config; unlike AdjustDuration, the duration is
        /// not clamped here.
        /// </summary>
        public GenerationPhaseManager(SimulationConfig config)
        {
            EpochDurationSeconds = config.EpochDurationSeconds;
            IsGenerationalMode = config.InitialGenerationalMode;
            CurrentPhase = EpochPhase.Simulating;
        }

        /// <summary>
        /// Advances the epoch clock by dt and returns true only on the call that moves the phase
        /// from Simulating to Evaluating. Example: duration 60, timer 59.9 and dt 0.2 give 60.1 and
        /// true. Every later call returns false without touching the timer until FinalizeEpoch
        /// restores Simulating. With generational mode off, the clock is frozen.
        /// </summary>
        public bool Update(double dt)
        {
            if (!IsGenerationalMode) return false;

            if (CurrentPhase == EpochPhase.Simulating)
            {
                EpochTimer += dt;
                // Uses >= so a timer landing exactly on the duration ends the epoch. If
                // AdjustDuration lowered the duration below the elapsed time, the next call ends
                // the epoch at once.
                if (EpochTimer >= EpochDurationSeconds)
                {
                    CurrentPhase = EpochPhase.Evaluating;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forces the epoch to its end without going through Update's return value, so the caller
        /// must notice the Evaluating phase itself. The timer is set to the full duration, which
        /// FinalizeEpoch then stores as EpochDuration.
        /// </summary>
        public void TriggerEpochEnd()
        {
            EpochTimer = EpochDurationSeconds;
            CurrentPhase = EpochPhase.Evaluating;
        }

        /// <summary>
        /// Turning the mode off pauses the epoch clock and leaves the phase and timer unchanged.
        /// </summary>
        public void ToggleMode() => IsGenerationalMode = !IsGenerationalMode;

        /// <summary>
        /// Shifts the duration by deltaSeconds within 5 to 300 s. Example: 298 + 10 clamps to 300,
        /// a 2 s change that sets the flag and logs. A further +10 leaves it at 300, so the
        /// difference is below 0.01 and nothing is flagged or logged.
        /// </summary>
        public void AdjustDuration(double deltaSeconds)
        {
            double oldDuration = EpochDurationSeconds;
            EpochDurationSeconds = Math.Clamp(EpochDurationSeconds + deltaSeconds, 5.0, 300.0);
            if (Math.Abs(oldDuration - EpochDurationSeconds) > 0.01)
            {
                DurationChangedThisEpoch = true;
                Console.WriteLine($"[EPOCH DURATION CHANGED] Geração #{CurrentGeneration}: {oldDuration:F1}s -> {EpochDurationSeconds:F1}s");
            }
        }

        /// <summary>
        /// Sets the phase without touching the timer. Setting Simulating while the timer is already
        /// past the duration makes the next Update end the epoch again.
        /// </summary>
        public void SetPhase(EpochPhase phase) => CurrentPhase = phase;

        /// <summary>
        /// Closes the current epoch. Every metric arrives as an argument, most defaulting to zero,
        /// and is stored unchanged, except RollingMeanFitVariance, which is derived here. Call it
        /// while the finished epoch's timer and duration flag are still in place, because it copies
        /// EpochTimer and DurationChangedThisEpoch into the record before zeroing them.
        /// </summary>
        public void FinalizeEpoch(
            double bestFitness,
            double meanFitness,
            int survivors,
            int speciesCount,
            double simulationTime,
            double meanGeneticDistance = 0,
            bool isDisruptionActive = false,
            string disruptionEvent = "",
            double fitnessStdDev = 0.0,
            double meanThrustEfficiency = 0,
            double meanKuramotoOrder = 1.0,
            double motorExpRatePerMin = 0,
            double meanDispWorm = 0, double stdDispWorm = 0,
            double meanDispFish = 0, double stdDispFish = 0,
            double meanDispRadial = 0, double stdDispRadial = 0,
            double meanThrustWorm = 0, double meanThrustFish = 0, double meanThrustRadial = 0,
            double meanKuramotoWorm = 1.0, double meanKuramotoFish = 1.0, double meanKuramotoRadial = 1.0,
            int matingEvents = 0,
            int buddingEvents = 0,
            int fissionEvents = 0,
            int diffusionSelections = 0,
            int pelletsConsumed = 0,
            double biomassGained = 0,
            double meanEnergy = 0,
            double meanWork = 0,
            double meanBasal = 0,
            int predEvents = 0,
            int bitesInflicted = 0,
            int amputations = 0,
            double predBiomass = 0,
            int herbCount = 0,
            int carnCount = 0,
            int pelagic = 0,
            int reef = 0,
            int abyssal = 0,
            int kelp = 0,
            // Métricas Split-Brain QD Niches
            double predationSuccessRate = 0.0,
            double preyEvasionSuccessRate = 1.0,
            int totalHuntingPursuits = 0,
            int totalThreatEncounters = 0,
            int totalSuccessfulEvasions = 0,
            int qdFilledNiches = 0,
            int cumulativePredationSinceStart = 0,
            double medianEnergyAtDeath = 0.0,
            double minEnergyAtDeath = 0.0,
            double maxEnergyAtDeath = 0.0,
            int deathsFromStarvation = 0,
            int deathsFromPredation = 0,
            int deathsFromOldAge = 0,
            double meanBiomassHerbivore = 0.0,
            double meanBiomassCarnivore = 0.0,
            int deathsStarvPlayer = 0, int deathsStarvNative = 0,
            int deathsPredPlayer = 0, int deathsPredNative = 0,
            int deathsOldAgePlayer = 0, int deathsOldAgeNative = 0,
            double meanLifespanTicksPlayer = 0.0, double meanLifespanTicksNative = 0.0,
            double meanBurnRatePlayer = 0.0, double meanBurnRateNative = 0.0)
        {
            // Rolling variance over up to five mean-fitness values: the new one plus the newest
            // windowSize - 1 records. Example: with 2 records, windowSize is 3 and the window is
            // History[1], History[0] and meanFitness. With 10 records, windowSize is 5 and the
            // window is History[9] down to History[6] plus meanFitness. Fewer than 2 records leave
            // the variance at 0.
            double rollingVar = 0.0;
            if (History.Count >= 2)
            {
                int windowSize = Math.Min(5, History.Count + 1);
                double sumMean = meanFitness;
                for (int i = History.Count - 1; i >= History.Count - (windowSize - 1); i--)
                    sumMean += History[i].MeanFitness;
                
                // Dividing by windowSize gives a population variance, not a sample variance.
                // Example: values 10, 12 and 14 have mean 12 and variance (4 + 0 + 4) / 3 ≈ 2.67.
                double windowMean = sumMean / windowSize;
                double sumVar = Math.Pow(meanFitness - windowMean, 2);
                for (int i = History.Count - 1; i >= History.Count - (windowSize - 1); i--)
                    sumVar += Math.Pow(History[i].MeanFitness - windowMean, 2);
                
                rollingVar = sumVar / windowSize;
            }

            // The record is appended before the counters advance, so it carries the finishing
            // generation number and that epoch's elapsed time.
            History.Add(new GenerationRecord
            {
                Generation = CurrentGeneration,
                BestFitness = bestFitness,
                MeanFitness = meanFitness,
                FitnessStdDev = fitnessStdDev,
                RollingMeanFitVariance = rollingVar,
                SurvivorsCount = survivors,
                TotalSpecies = speciesCount,
                MeanGeneticDistance = meanGeneticDistance,
                MeanThrustEfficiency = meanThrustEfficiency,
                MeanKuramotoOrder = meanKuramotoOrder,
                MotorExperimentRatePerMin = motorExpRatePerMin,
                MeanDisplacementWorm = meanDispWorm,
                StdDisplacementWorm = stdDispWorm,
                MeanDisplacementFish = meanDispFish,
                StdDisplacementFish = stdDispFish,
                MeanDisplacementRadial = meanDispRadial,
                StdDisplacementRadial = stdDispRadial,
                MeanThrustEffWorm = meanThrustWorm,
                MeanThrustEffFish = meanThrustFish,
                MeanThrustEffRadial = meanThrustRadial,
                MeanKuramotoWorm = meanKuramotoWorm,
                MeanKuramotoFish = meanKuramotoFish,
                MeanKuramotoRadial = meanKuramotoRadial,
                MatingEventsThisGeneration = matingEvents,
                BuddingEventsThisGeneration = buddingEvents,
                FissionEventsThisGeneration = fissionEvents,
                DiffusionSelectionsThisGeneration = diffusionSelections,
                TotalPelletsConsumed = pelletsConsumed,
                TotalBiomassGained = biomassGained,
                MeanEnergyLevel = meanEnergy,
                MeanMechanicalWork = meanWork,
                MeanBasalEnergyBurned = meanBasal,
                TotalPredationEventsThisGen = predEvents,
                TotalBitesInflictedThisGen = bitesInflicted,
                TotalAmputationsThisGen = amputations,
                TotalPredatorBiomassGained = predBiomass,
                HerbivoreCount = herbCount,
                CarnivoreCount = carnCount,
                PelagicOccupancy = pelagic,
                ReefOccupancy = reef,
                AbyssalOccupancy = abyssal,
                KelpOccupancy = kelp,
                PredationSuccessRate = predationSuccessRate,
                PreyEvasionSuccessRate = preyEvasionSuccessRate,
                TotalHuntingPursuitsThisGen = totalHuntingPursuits,
                TotalThreatEncountersThisGen = totalThreatEncounters,
                TotalSuccessfulEvasionsThisGen = totalSuccessfulEvasions,
                QDFilledNichesCount = qdFilledNiches,
                IsDisruptionActive = isDisruptionActive,
                DisruptionEvent = disruptionEvent,
                EpochDuration = EpochTimer,
                EpochDurationChanged = DurationChangedThisEpoch,
                TimeStamp = simulationTime,
                AmputationsThisGeneration = amputations,
                PredationEventsThisGeneration = predEvents,
                CumulativePredationEventsSinceSessionStart = cumulativePredationSinceStart,
                MedianEnergyAtDeath = medianEnergyAtDeath,
                MinEnergyAtDeath = minEnergyAtDeath,
                MaxEnergyAtDeath = maxEnergyAtDeath,
                DeathsFromStarvation = deathsFromStarvation,
                DeathsFromPredation = deathsFromPredation,
                DeathsFromOldAge = deathsFromOldAge,
                MeanBiomassGainedPerCapita_Herbivore = meanBiomassHerbivore,
                MeanBiomassGainedPerCapita_Carnivore = meanBiomassCarnivore,
                        DeathsFromStarvation_Player = deathsStarvPlayer,
                        DeathsFromStarvation_Native = deathsStarvNative,
                        DeathsFromPredation_Player = deathsPredPlayer,
                        DeathsFromPredation_Native = deathsPredNative,
                        DeathsFromOldAge_Player = deathsOldAgePlayer,
                        DeathsFromOldAge_Native = deathsOldAgeNative,
                        MeanLifespanTicks_Player = meanLifespanTicksPlayer,
                        MeanLifespanTicks_Native = meanLifespanTicksNative,
                        MeanEnergyBurnRatePerMuscle_Player = meanBurnRatePlayer,
                        MeanEnergyBurnRatePerMuscle_Native = meanBurnRateNative
            });

            // Starts the next epoch: the timer and duration flag restart, and the phase returns to
            // Simulating so Update resumes counting; the duration itself carries over.
            CurrentGeneration++;
            TotalEpochsCompleted++;
            EpochTimer = 0.0;
            DurationChangedThisEpoch = false;
            CurrentPhase = EpochPhase.Simulating;
        }

        /// <summary>
        /// Writes History to a CSV and returns its full path, or an empty string when an exception
        /// escapes the writing steps; backup and retention problems are only logged. Without a
        /// path, a timestamped file goes to the telemetry directory. With a path, that exact file
        /// is written, replacing any existing one, and its directory is created first.
        /// </summary>
        public string ExportHistoryCsv(string? path = null)
        {
            try
            {
                // Local time to the second. This name is also used for the backup copy even when a
                // custom path is given, and two exports within the same second produce the same
                // name.
                string fileName = $"generation_history_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                if (string.IsNullOrWhiteSpace(path))
                {
                    path = System.IO.Path.Combine(GamePathHelper.GetTelemetryDirectory(), fileName);
                }
                else
                {
                    string? dir = System.IO.Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
                }
                
                // The header and rows list fields in the same order. Adding a GenerationRecord
                // property means extending the header, the format string and the argument list
                // together.
                using (System.IO.StreamWriter sw = new(path))
                {
                    sw.WriteLine("Generation,BestFitness,MeanFitness,FitnessStdDev,RollingMeanFitVariance,SurvivorsCount,TotalSpecies,MeanGeneticDistance,MeanThrustEfficiency,MeanKuramotoOrder,MotorExperimentRatePerMin,MeanDisplacementWorm,StdDisplacementWorm,MeanDisplacementFish,StdDisplacementFish,MeanDisplacementRadial,StdDisplacementRadial,MeanThrustEffWorm,MeanThrustEffFish,MeanThrustEffRadial,MeanKuramotoWorm,MeanKuramotoFish,MeanKuramotoRadial,MatingEvents,BuddingEvents,FissionEvents,DiffusionSelections,PelletsConsumed,BiomassGained,MeanEnergy,MeanWork,MeanBasalBurn,PredationEvents,BitesInflicted,Amputations,PredatorBiomass,Herbivores,Carnivores,PelagicCount,ReefCount,AbyssalCount,KelpCount,PredationSuccessRate,PreyEvasionSuccessRate,HuntingPursuits,ThreatEncounters,SuccessfulEvasions,QDFilledNiches,IsDisruptionActive,DisruptionEvent,EpochDuration,EpochDurationChanged,TimeStamp,AmputationsThisGeneration,PredationEventsThisGeneration,CumulativePredationEventsSinceSessionStart,MedianEnergyAtDeath,MinEnergyAtDeath,MaxEnergyAtDeath,DeathsFromStarvation,DeathsFromPredation,DeathsFromOldAge,MeanBiomassGainedPerCapita_Herbivore,MeanBiomassGainedPerCapita_Carnivore,DeathsFromStarvation_Player,DeathsFromStarvation_Native,DeathsFromPredation_Player,DeathsFromPredation_Native,DeathsFromOldAge_Player,DeathsFromOldAge_Native,MeanLifespanTicks_Player,MeanLifespanTicks_Native,MeanEnergyBurnRatePerMuscle_Player,MeanEnergyBurnRatePerMuscle_Native");
                    foreach (var g in History)
                    {
                        // InvariantCulture keeps '.' as the decimal separator, so commas only
                        // separate columns in any locale, and bools print as True or False.
                        // Fitness, thrust and Kuramoto values get four decimals, displacements and
                        // energies two, and counts none.
                        sw.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1:F4},{2:F4},{3:F4},{4:F4},{5},{6},{7:F4},{8:F4},{9:F4},{10:F2},{11:F2},{12:F2},{13:F2},{14:F2},{15:F2},{16:F2},{17:F4},{18:F4},{19:F4},{20:F4},{21:F4},{22:F4},{23},{24},{25},{26},{27},{28:F2},{29:F2},{30:F2},{31:F2},{32},{33},{34},{35:F2},{36},{37},{38},{39},{40},{41},{42:F4},{43:F4},{44},{45},{46},{47},{48},{49},{50:F2},{51},{52:F2},{53},{54},{55},{56:F2},{57:F2},{58:F2},{59},{60},{61},{62:F2},{63:F2},{64},{65},{66},{67},{68},{69},{70:F2},{71:F2},{72:F2},{73:F2}",
                            g.Generation, g.BestFitness, g.MeanFitness, g.FitnessStdDev, g.RollingMeanFitVariance, g.SurvivorsCount, g.TotalSpecies, g.MeanGeneticDistance,
                            g.MeanThrustEfficiency, g.MeanKuramotoOrder, g.MotorExperimentRatePerMin,
                            g.MeanDisplacementWorm, g.StdDisplacementWorm, g.MeanDisplacementFish, g.StdDisplacementFish, g.MeanDisplacementRadial, g.StdDisplacementRadial,
                            g.MeanThrustEffWorm, g.MeanThrustEffFish, g.MeanThrustEffRadial,
                            g.MeanKuramotoWorm, g.MeanKuramotoFish, g.MeanKuramotoRadial,
                            g.MatingEventsThisGeneration, g.BuddingEventsThisGeneration, g.FissionEventsThisGeneration, g.DiffusionSelectionsThisGeneration,
                            g.TotalPelletsConsumed, g.TotalBiomassGained, g.MeanEnergyLevel, g.MeanMechanicalWork, g.MeanBasalEnergyBurned,
                            g.TotalPredationEventsThisGen, g.TotalBitesInflictedThisGen, g.TotalAmputationsThisGen, g.TotalPredatorBiomassGained,
                            g.HerbivoreCount, g.CarnivoreCount, g.PelagicOccupancy, g.ReefOccupancy, g.AbyssalOccupancy, g.KelpOccupancy,
                            g.PredationSuccessRate, g.PreyEvasionSuccessRate, g.TotalHuntingPursuitsThisGen, g.TotalThreatEncountersThisGen, g.TotalSuccessfulEvasionsThisGen, g.QDFilledNichesCount,
                            g.IsDisruptionActive, g.DisruptionEvent, g.EpochDuration, g.EpochDurationChanged, g.TimeStamp,
                            g.AmputationsThisGeneration, g.PredationEventsThisGeneration, g.CumulativePredationEventsSinceSessionStart,
                            g.MedianEnergyAtDeath, g.MinEnergyAtDeath, g.MaxEnergyAtDeath,
                            g.DeathsFromStarvation, g.DeathsFromPredation, g.DeathsFromOldAge,
                            g.MeanBiomassGainedPerCapita_Herbivore, g.MeanBiomassGainedPerCapita_Carnivore,
                            g.DeathsFromStarvation_Player, g.DeathsFromStarvation_Native,
                            g.DeathsFromPredation_Player, g.DeathsFromPredation_Native,
                            g.DeathsFromOldAge_Player, g.DeathsFromOldAge_Native,
                            g.MeanLifespanTicks_Player, g.MeanLifespanTicks_Native,
                            g.MeanEnergyBurnRatePerMuscle_Player, g.MeanEnergyBurnRatePerMuscle_Native));
                    }
                }
                
                // Guardar cópia de segurança organizada na subpasta Exports do GamePathHelper
                string historyDir = GamePathHelper.GetExportsDirectory("Telemetry");
                // Copy failures are logged and do not fail the export. An existing backup with the
                // same name is kept, because the copy is skipped when the file exists.
                try
                {
                    string backupPath = System.IO.Path.Combine(historyDir, fileName);
                    if (!System.IO.File.Exists(backupPath))
                    {
                        System.IO.File.Copy(path, backupPath, true);
                    }
                }
                catch (Exception exCopy)
                {
                    Console.WriteLine("[CSV EXPORT] Secondary export copy note: " + exCopy.Message);
                }

                // Prunes both the export folder and the backup folder to the newest 20 matching
                // files. A null directory becomes an empty string, which the pruning treats as
                // nothing to do.
                EnforceTelemetryRetention(System.IO.Path.GetDirectoryName(path) ?? "");
                EnforceTelemetryRetention(historyDir);

                Console.WriteLine("[CSV EXPORT] Histórico salvo com sucesso na raiz: " + path);
                return path;
            }
            catch (Exception ex)
            {
                // Writes to standard error and returns an empty string, so callers detect failure
                // by checking for an empty result rather than by catching.
                Console.Error.WriteLine("[CSV EXPORT ERROR] " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Deletes the oldest generation_history_*.csv files so that at most maxFiles remain,
        /// ordered by last write time in UTC. Example: 23 files with maxFiles 20 deletes the three
        /// oldest, at indices 20 to 22. Files with other names are ignored, and a failed delete is
        /// skipped silently.
        /// </summary>
        private static void EnforceTelemetryRetention(string dir, int maxFiles = 20)
        {
            try
            {
                if (string.IsNullOrEmpty(dir) || !System.IO.Directory.Exists(dir)) return;
                var dInfo = new System.IO.DirectoryInfo(dir);
                var files = dInfo.GetFiles("generation_history_*.csv").OrderByDescending(f => f.LastWriteTimeUtc).ToList();
                if (files.Count > maxFiles)
                {
                    for (int i = maxFiles; i < files.Count; i++)
                    {
                        try { files[i].Delete(); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Telemetry] Retention check note: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the clock and counters from saved values and replaces History with a copy of
        /// the given list; null leaves it empty. The phase is forced to Simulating, so an
        /// epochTimer at or past epochDuration makes the next Update end the epoch at once.
        /// IsGenerationalMode and DurationChangedThisEpoch keep their values, and epochDuration is
        /// not clamped.
        /// </summary>
        public void RestoreState(int currentGeneration, double epochTimer, double epochDuration, int totalEpochsCompleted, List<GenerationRecord>? history)
        {
            CurrentGeneration = currentGeneration;
            EpochTimer = epochTimer;
            EpochDurationSeconds = epochDuration;
            TotalEpochsCompleted = totalEpochsCompleted;
            History.Clear();
            if (history != null) History.AddRange(history);
            CurrentPhase = EpochPhase.Simulating;
        }

        /// <summary>
        /// Returns to generation 1 with an empty History; EpochDurationSeconds, IsGenerationalMode
        /// and DurationChangedThisEpoch keep their current values.
        /// </summary>
        public void Reset()
        {
            CurrentGeneration = 1;
            TotalEpochsCompleted = 0;
            EpochTimer = 0.0;
            CurrentPhase = EpochPhase.Simulating;
            History.Clear();
        }
    }
}

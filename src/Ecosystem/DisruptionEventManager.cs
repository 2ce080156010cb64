/*
 * Alternates between two countdowns: ticks until the next disruption, and ticks left in the active
 * one. Initialize sets the first wait, and Step, called once per tick, decrements only the counter
 * for the current phase. When the wait runs out, Step picks one of three event types with equal
 * chance and triggers it. When the active timer runs out, the event is ended, logged, and a new
 * wait is scheduled. While an event is active, the multiplier properties let other code scale its
 * costs.
 */
using System;
using System.Runtime.CompilerServices;
using Evolution.Config;
using Evolution.Rendering;

namespace Evolution.Ecosystem
{
    public sealed class DisruptionEventManager
    {
        public DisruptionEventType ActiveEvent { get; private set; } = DisruptionEventType.None;
        public int EventTimerTicks { get; private set; }
        public int NextEventTicks { get; private set; }
        /// <summary>
        /// Holds the Portuguese name of the collapsed biome only while a BiomeCollapse is active;
        /// EndDisruption resets it to empty.
        /// </summary>
        public string CollapsedBiomeName { get; private set; } = "";

        /// <summary>
        /// Returns the neutral 1.0 outside the matching event, so callers can multiply by these
        /// values every tick without checking the event type.
        /// </summary>
        public double MetabolicMultiplier => ActiveEvent == DisruptionEventType.MassExtinction ? 1.8 : 1.0;
        public double ThermalMultiplier => ActiveEvent == DisruptionEventType.ThermalShock ? 2.2 : 1.0;

        public bool IsDisruptionActive => ActiveEvent != DisruptionEventType.None;

        /// <summary>
        /// Must run before the first Step. Otherwise NextEventTicks starts at 0, drops to -1 on the
        /// first Step, and a disruption fires at once.
        /// </summary>
        public void Initialize(SimulationConfig config, Random rng)
        {
            ScheduleNextEvent(config, rng);
        }

        public void Step(EcosystemManager eco, SimulationConfig config, Random rng)
        {
            // The phases exclusive: while an event runs, the countdown to the next one is frozen.
            if (ActiveEvent != DisruptionEventType.None)
            {
                EventTimerTicks--;
                if (EventTimerTicks <= 0)
                {
                    EndDisruption(eco);
                    ScheduleNextEvent(config, rng);
                }
            }
            else
            {
                NextEventTicks--;
                if (NextEventTicks <= 0)
                {
                    // rng.Next(3) yields 0, 1 or 2, so each of the three event types has a
                    // one-in-three chance.
                    int choice = rng.Next(3);
                    DisruptionEventType type = choice switch
                    {
                        0 => DisruptionEventType.MassExtinction,
                        1 => DisruptionEventType.ThermalShock,
                        _ => DisruptionEventType.BiomeCollapse
                    };
                    TriggerDisruption(type, eco, config, rng);
                }
            }
        }

        /// <summary>
        /// Public, so a disruption can be forced directly. Calling it during an active event
        /// replaces that event and restarts its timer without logging an end for the earlier one.
        /// </summary>
        public void TriggerDisruption(DisruptionEventType type, EcosystemManager eco, SimulationConfig config, Random rng)
        {
            ActiveEvent = type;
            // A duration of zero or less ends the event on the next Step.
            EventTimerTicks = config.DisruptionDurationTicks;

            switch (type)
            {
                case DisruptionEventType.MassExtinction:
                    eco.EventLog.LogEvent(
                        "Evento de extinção em massa iniciado (Dreno metabólico aumentado)!",
                        "Mass extinction event started (Increased metabolic drain)!",
                        EventSeverity.Disruption,
                        eco.SimulationTime);
                    break;
                case DisruptionEventType.ThermalShock:
                    eco.EventLog.LogEvent(
                        "Choque térmico oceânico iniciado (Sobrecarga de estresse térmico)!",
                        "Ocean thermal shock started (Thermal stress overload)!",
                        EventSeverity.Disruption,
                        eco.SimulationTime);
                    break;
                case DisruptionEventType.BiomeCollapse:
                    // Both arrays are index-aligned, so one bIdx names the same biome in both
                    // languages. CollapsedBiomeName keeps the Portuguese name.
                    string[] biomesPT = { "Recife de Corais", "Floresta de Kelp", "Fossa Abissal", "Águas Pelágicas" };
                    string[] biomesEN = { "Coral Reef", "Kelp Forest", "Abyssal Trench", "Pelagic Waters" };
                    int bIdx = rng.Next(biomesPT.Length);
                    CollapsedBiomeName = biomesPT[bIdx];
                    eco.EventLog.LogEvent(
                        $"Colapso ecológico no bioma [{biomesPT[bIdx]}] iniciado (Nutrientes suspensos)!",
                        $"Ecological collapse in [{biomesEN[bIdx]}] biome started (Suspended nutrients)!",
                        EventSeverity.Disruption,
                        eco.SimulationTime);
                    break;
            }

            AudioManager.Play(SoundEffectType.DisruptionStart, config, eco.SimulationTime);
        }

        private void EndDisruption(EcosystemManager eco)
        {
            // Captured before ActiveEvent is cleared, so the log message names the event that just
            // ended.
            DisruptionEventType ended = ActiveEvent;
            ActiveEvent = DisruptionEventType.None;
            CollapsedBiomeName = "";

            string endedPT = ended switch { DisruptionEventType.MassExtinction => "Extinção em Massa", DisruptionEventType.ThermalShock => "Choque Térmico", DisruptionEventType.BiomeCollapse => "Colapso de Bioma", _ => ended.ToString() };
            string endedEN = ended switch { DisruptionEventType.MassExtinction => "Mass Extinction", DisruptionEventType.ThermalShock => "Thermal Shock", DisruptionEventType.BiomeCollapse => "Biome Collapse", _ => ended.ToString() };

            eco.EventLog.LogEvent(
                $"Evento de disrupção [{endedPT}] encerrado. O ecossistema retorna ao equilíbrio basal.",
                $"Disruption event [{endedEN}] ended. The ecosystem returns to baseline equilibrium.",
                EventSeverity.Info,
                eco.SimulationTime);
        }

        private void ScheduleNextEvent(SimulationConfig config, Random rng)
        {
            // The random window is never narrower than 1000 ticks, even when max is at or below
            // min. With min 2000 and max 2500, range is max(1000, 500) = 1000, so the next event
            // comes after 2000 to 2999 ticks.
            int range = Math.Max(1000, config.DisruptionMaxIntervalTicks - config.DisruptionMinIntervalTicks);
            NextEventTicks = config.DisruptionMinIntervalTicks + rng.Next(range);
        }
    }
}

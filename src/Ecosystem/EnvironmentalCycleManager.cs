/*
 * Advances a shared clock and derives two repeating cycles from it: a day/night light level and a
 * four-part seasonal cycle with fixed nutrient factors and config-driven metabolic factors. Step
 * must be called each tick with the frame delta. Every derived property is recomputed from
 * ElapsedTime, so results depend only on total time and the current config, not on earlier calls.
 * Reset restores the start-of-run values.
 */
using System;
using Evolution.Config;

namespace Evolution.Ecosystem
{
    public sealed class EnvironmentalCycleManager
    {
        public double ElapsedTime { get; private set; } = 0.0;
        public double DayNightPhase { get; private set; } = 0.0;
        public double LightLevel { get; private set; } = 1.0;
        /// <summary>
        /// The threshold applies to the absolute light value, so whether night ever occurs depends
        /// on MinAmbientLight and MaxAmbientLight.
        /// </summary>
        public bool IsNight => LightLevel < 0.45;

        public double SeasonalPhase { get; private set; } = 0.0;
        public Season CurrentSeason { get; private set; } = Season.Spring;
        public double NutrientMultiplier { get; private set; } = 1.0;
        public double ThermalMetabolicMultiplier { get; private set; } = 1.0;

        public void Step(double dt, SimulationConfig config)
        {
            ElapsedTime += dt;

            // ─── 1. ciclo dia / noite --------------------------------------
            double dayLen = Math.Max(5.0, config.DayNightPeriodSeconds);
            DayNightPhase = (ElapsedTime % dayLen) / dayLen;
            // The quarter-turn shift puts darkness at phase 0 and full light at phase 0.5: with a
            // 100 s day and 150 s elapsed, phase is 0.5, the sine is 1 and sunFactor is 1.
            double sunFactor = (Math.Sin(DayNightPhase * Math.PI * 2.0 - Math.PI * 0.5) + 1.0) * 0.5;
            LightLevel = config.MinAmbientLight + (config.MaxAmbientLight - config.MinAmbientLight) * sunFactor;

            // ─── 2. ciclo sazonal ------------------------------------------
            double seasonLen = Math.Max(20.0, config.SeasonalPeriodSeconds);
            SeasonalPhase = (ElapsedTime % seasonLen) / seasonLen;

            // Phase quarters map to seasons in order. Summer and winter take their metabolic
            // factor from config, and the other two seasons use fixed values.
            if (SeasonalPhase < 0.25)
            {
                CurrentSeason = Season.Spring;
                NutrientMultiplier = 1.5;
                ThermalMetabolicMultiplier = 1.0;
            }
            else if (SeasonalPhase < 0.5)
            {
                CurrentSeason = Season.Summer;
                NutrientMultiplier = 1.2;
                ThermalMetabolicMultiplier = config.SummerMetabolicMultiplier;
            }
            else if (SeasonalPhase < 0.75)
            {
                CurrentSeason = Season.Autumn;
                NutrientMultiplier = 0.9;
                ThermalMetabolicMultiplier = 1.05;
            }
            else
            {
                CurrentSeason = Season.Winter;
                NutrientMultiplier = 0.6;
                ThermalMetabolicMultiplier = config.WinterMetabolicMultiplier;
            }
        }

        public void Reset()
        {
            ElapsedTime = 0.0;
            DayNightPhase = 0.0;
            // LightLevel returns to 1.0, not MinAmbientLight, so until the next Step the world
            // reads as day.
            LightLevel = 1.0;
            SeasonalPhase = 0.0;
            CurrentSeason = Season.Spring;
            NutrientMultiplier = 1.0;
            ThermalMetabolicMultiplier = 1.0;
        }
    }
}

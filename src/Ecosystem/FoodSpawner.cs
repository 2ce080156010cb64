/*
 * Keeps a pool of food pellets topped up toward a target that depends on config, creature count
 * and a seasonal multiplier, placing most new pellets inside a few circular zones. The constructor
 * calls ResetZones, which builds four zones scaled to the world size, so the zone list is filled
 * before the first SpawnStep. SpawnStep counts live pellets, then spawns up to a per-tick cap,
 * refilling consumed pellets in place before it appends new ones.
 */
using System;
using System.Collections.Generic;
using Evolution.Config;
using Evolution.Physics2D;

namespace Evolution.Ecosystem;

/// <summary>
/// Represents a biogeochemical trophic zone (e.g. upwelling zone, hydrothermal vent, nutrient-rich oasis)
/// that controls local nutrient distribution and localized ocean currents.
/// </summary>
public sealed class TrophicZone
{
    public Vector2D Center;
    public double Radius;
    public double NutrientFlux;
    public Vector2D CurrentVelocity;

    public TrophicZone(Vector2D center, double radius = 250, double flux = 1.0, Vector2D current = default)
    {
        Center = center;
        Radius = radius;
        NutrientFlux = flux;
        CurrentVelocity = current;
    }

    public bool Contains(Vector2D pos)
    {
        // Compares squared distances, so no square root is needed; a point exactly on the rim
        // counts as inside.
        return Vector2D.DistanceSquared(Center, pos) <= (Radius * Radius);
    }
}

/// <summary>
/// Manages the dynamic dispensing and replenishment of food resources and trophic zones in the ecosystem.
/// </summary>
public sealed class FoodSpawner
{
    private readonly Random _rng;
    public readonly List<FoodPellet> Pellets = new();
    public readonly List<TrophicZone> UpwellingZones = new();

    public FoodSpawner(Random rng, SimulationConfig config)
    {
        _rng = rng;
        ResetZones(config);
    }

    public void ResetZones(SimulationConfig config)
    {
        UpwellingZones.Clear();
        // Radii scale with world width only, while centers use both dimensions; e.g. width 6000
        // gives 0.5, width 2000 gives 0.1667 clamped up to 0.333, and width 24000 gives 2 clamped
        // down to 1.5.
        double areaScale = Math.Clamp(config.WorldWidth / 12000.0, 0.333, 1.5);

        UpwellingZones.Add(new TrophicZone(
            new Vector2D(config.WorldWidth * 0.25, config.WorldHeight * 0.5),
            840 * areaScale,
            1.2,
            new Vector2D(2.0, -1.5)));

        UpwellingZones.Add(new TrophicZone(
            new Vector2D(config.WorldWidth * 0.75, config.WorldHeight * 0.4),
            960 * areaScale,
            1.5,
            new Vector2D(-2.0, 1.0)));

        UpwellingZones.Add(new TrophicZone(
            new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.8),
            720 * areaScale,
            1.0,
            new Vector2D(1.0, -2.5)));

        UpwellingZones.Add(new TrophicZone(
            new Vector2D(config.WorldWidth * 0.15, config.WorldHeight * 0.7),
            750 * areaScale,
            1.3,
            new Vector2D(1.5, -1.0)));
    }

    public void SpawnStep(SimulationConfig config, int currentCreatureCount, double seasonalNutrientMultiplier = 1.0)
    {
        int active = 0;
        // Index of the first consumed pellet, so the reuse scan below can skip the leading run of
        // live pellets.
        int firstConsumed = -1;
        for (int i = 0; i < Pellets.Count; i++)
        {
            if (!Pellets[i].IsConsumed)
            {
                active++;
            }
            else
            {
                if (firstConsumed == -1) firstConsumed = i;
            }
        }

        // The cast truncates toward zero; e.g. MaxFoodCount 500, 200 creatures and multiplier 1
        // give max(500, 800) = 800.
        int targetFood = (int)Math.Max(config.MaxFoodCount * seasonalNutrientMultiplier, currentCreatureCount * 4.0 * seasonalNutrientMultiplier);

        if (active < targetFood)
        {
            // E.g. FoodSpawnPerTick 3 with multiplier 1.5 gives ceil(9.0) = 9, then capped by the
            // shortfall targetFood - active.
            int toSpawn = Math.Min((int)Math.Ceiling(config.FoodSpawnPerTick * 2.0 * seasonalNutrientMultiplier), targetFood - active);
            // With no consumed pellet, scanStart equals Count, so the reuse loop is skipped and
            // every spawn is appended.
            int scanStart = firstConsumed != -1 ? firstConsumed : Pellets.Count;

            for (int i = 0; i < toSpawn; i++)
            {
                Vector2D pos;
                // About 65% of spawns go into a randomly chosen zone when any zone exists; the
                // rest are uniform over the world rectangle.
                if (_rng.NextDouble() < 0.65 && UpwellingZones.Count > 0)
                {
                    var zone = UpwellingZones[_rng.Next(UpwellingZones.Count)];
                    double angle = _rng.NextDouble() * Math.PI * 2.0;
                    // Taking the square root of the uniform sample spreads points evenly over the
                    // disc's area; without it they would bunch toward the center.
                    double dist = Math.Sqrt(_rng.NextDouble()) * zone.Radius;
                    pos = new Vector2D(zone.Center.X + Math.Cos(angle) * dist, zone.Center.Y + Math.Sin(angle) * dist);
                }
                else
                {
                    pos = new Vector2D(
                        _rng.NextDouble() * config.WorldWidth,
                        _rng.NextDouble() * config.WorldHeight);
                }

                bool reused = false;
                // scanStart only moves forward across iterations, so each consumed slot is
                // refilled at most once per call.
                while (scanStart < Pellets.Count)
                {
                    if (Pellets[scanStart].IsConsumed)
                    {
                        Pellets[scanStart].Reset(pos, config.FoodEnergy, FoodType.Phytoplankton, 40.0);
                        reused = true;
                        scanStart++;
                        break;
                    }
                    scanStart++;
                }
                if (!reused)
                {
                    Pellets.Add(new FoodPellet(pos, config.FoodEnergy, FoodType.Phytoplankton, 40.0));
                }
            }
        }
    }
}

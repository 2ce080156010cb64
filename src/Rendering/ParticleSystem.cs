/*
 * Keeps blood and flesh spray in a fixed pool of 1024 particle structs, so emitting never
 * allocates. EmitBurst writes new particles into slots in round-robin order, reusing the oldest
 * slot whether or not it is still live. Update moves and ages the active particles, and Render
 * draws them fading with their remaining life. Clear deactivates every slot. The random generator
 * uses a fixed seed, so the same sequence of calls produces the same spray.
 */
using System;
using Raylib_cs;
using Evolution.Physics2D;
using static Raylib_cs.Raylib;

namespace Evolution.Rendering;

// Value-type particle kept in a pooled array → no per-particle allocation
public struct BloodFleshParticle
{
    public Vector2D Position;
    public Vector2D Velocity;
    public Color BaseColor;
    public float Radius;
    public float Life;
    public float MaxLife;
    public bool IsActive;

    public void Reset(Vector2D pos, Vector2D vel, Color color, float radius, float maxLife)
    {
        Position = pos;
        Velocity = vel;
        BaseColor = color;
        Radius = radius;
        MaxLife = maxLife;
        Life = maxLife;
        IsActive = true;
    }

    /// <summary>
    /// Every call integrates the position, applies drag and ages the particle; it deactivates the
    /// particle once its life is spent.
    /// </summary>
    public void Update(double dt, double fluidDamping)
    {
        if (!IsActive) return;

        // Move, then apply fluid resistance drag
        Position += Velocity * dt;
        // Drag is applied per call, not per unit time: a fluidDamping of 0.1 multiplies velocity
        // by 0.85 on every update, whatever dt is.
        Velocity *= 1.0 - (fluidDamping * 1.5);

        Life -= (float)dt;
        if (Life <= 0f)
        {
            IsActive = false;
        }
    }
}

// High-performance, zero-allocation pooled particle emitter system
public sealed class ParticleSystem
{
    private const int MaxParticles = 1024;

    /// <summary>
    /// Structs in an array are updated in place through indexing, which is why callers index _pool
    /// directly rather than copying elements out.
    /// </summary>
    private readonly BloodFleshParticle[] _pool = new BloodFleshParticle[MaxParticles];
    private readonly Random _rng = new(1337);
    /// <summary>
    /// The counter only grows; the modulo in EmitBurst turns it into a slot index.
    /// </summary>
    private int _nextAvailableIndex;

    public void EmitBurst(Vector2D position, Vector2D normal, int count, Color baseColor, double baseSpeed = 80.0)
    {
        for (int i = 0; i < count; i++)
        {
            // Lateral cone fanning from collision normal
            double spreadAngle = (_rng.NextDouble() - 0.5) * Math.PI * 1.6;
            double cos = Math.Cos(spreadAngle);
            double sin = Math.Sin(spreadAngle);

            // A standard 2D rotation of the normal by spreadAngle; with a unit normal the result
            // is a unit direction.
            var dir = new Vector2D(
                normal.X * cos - normal.Y * sin,
                normal.X * sin + normal.Y * cos
            );

            // Speed ranges from 0.4× to 1.6× the base speed; with the default 80 that is 32..128.
            double speedScale = 0.4 + (_rng.NextDouble() * 1.2);
            var vel = dir * (baseSpeed * speedScale);

            // Radius falls in 1.5..4.3, and life in 0.4..1.3 seconds.
            float radius = 1.5f + ((float)_rng.NextDouble() * 2.8f);
            float maxLife = 0.4f + ((float)_rng.NextDouble() * 0.9f);

            // Drip colors: scarlet red / pale muscle flesh
            byte r = (byte)Math.Clamp(baseColor.R + _rng.Next(-25, 25), 120, 255);
            byte g = (byte)Math.Clamp(baseColor.G * 0.3 + _rng.Next(-10, 10), 0, 80);
            byte b = (byte)Math.Clamp(baseColor.B * 0.3 + _rng.Next(-10, 10), 0, 80);
            var particleColor = new Color(r, g, b, (byte)240);

            // When the burst outruns the pool, older particles are overwritten even while still
            // active.
            int slot = _nextAvailableIndex++ % MaxParticles;
            _pool[slot].Reset(position, vel, particleColor, radius, maxLife);
        }
    }

    public void Update(double dt, double fluidDamping)
    {
        for (int i = 0; i < MaxParticles; i++)
        {
            if (_pool[i].IsActive)
            {
                _pool[i].Update(dt, fluidDamping);
            }
        }
    }

    public void Render()
    {
        for (int i = 0; i < MaxParticles; i++)
        {
            ref readonly var p = ref _pool[i];
            if (!p.IsActive) continue;

            // Alpha falls linearly with remaining life, from 1 at spawn to 0 at expiry.
            float alphaRatio = Math.Clamp(p.Life / p.MaxLife, 0f, 1f);
            var fadeColor = ColorAlpha(p.BaseColor, alphaRatio);

            DrawCircleV(new System.Numerics.Vector2((float)p.Position.X, (float)p.Position.Y), p.Radius, fadeColor);
        }
    }

    public void Clear()
    {
        for (int i = 0; i < MaxParticles; i++)
        {
            _pool[i].IsActive = false;
        }
    }
}

using System;

namespace Evolution.Physics2D;

/// <summary>
/// Structural bone: a distance constraint between two joints that can be damaged and severed.
/// </summary>
public sealed class VerletBone
{
    /// <summary>
    /// How long (seconds) a bone is drawn white after a hit.
    /// </summary>
    public const double DamageFlashDuration = 0.15;

    public readonly int Id;
    public readonly VerletJoint JointA;
    public readonly VerletJoint JointB;
    public readonly double RestLength;
    public readonly double Width;
    /// <summary>
    /// Hookean stiffness; sets how much of the length error one constraint pass corrects.
    /// </summary>
    public readonly double Stiffness;

    public readonly double MaxHP;
    public double CurrentHP { get; set; }
    public double HealthRatio => MaxHP > 0.0 ? Math.Clamp(CurrentHP / MaxHP, 0.0, 1.0) : 0.0;
    public bool IsSevered { get; set; }
    /// <summary>
    /// Seconds left before a severed bone's remnant disappears; the remnant fades over its last 5 s.
    /// </summary>
    public double DecayTimer { get; set; } = 5.0;

    private long _lastDamageTicks = long.MinValue;

    /// <summary>
    /// Seconds left of the white hit flash (wall-clock, as it is only drawn).
    /// </summary>
    public double DamageFlashTimer => _lastDamageTicks == long.MinValue
        ? 0.0
        : Math.Max(0.0, DamageFlashDuration - (Environment.TickCount64 - _lastDamageTicks) / 1000.0);

    public VerletBone(int id, VerletJoint jointA, VerletJoint jointB, double width, double stiffness)
    {
        Id = id;
        JointA = jointA;
        JointB = jointB;
        Width = width;
        Stiffness = stiffness;
        RestLength = Math.Max(0.1, Vector2D.Distance(jointA.Position, jointB.Position));
        // Thicker and longer bones take more bites to break.
        MaxHP = 40.0 + 100.0 * width * Math.Sqrt(RestLength);
        CurrentHP = MaxHP;
    }

    /// <summary>
    /// Pulls the joints back towards RestLength, the heavier joint moving less. A stiffness k
    /// corrects k / (1 + k) of the error per pass.
    /// </summary>
    public void EnforceConstraint()
    {
        DistanceConstraint.RelaxBone(this, Stiffness / (1.0 + Stiffness));
    }

    /// <summary>
    /// Takes damage off the bone's health; returns true when this hit breaks it.
    /// </summary>
    public bool ApplyStructuralDamage(double damage)
    {
        if (IsSevered) return false;
        CurrentHP = Math.Max(0.0, CurrentHP - damage);
        _lastDamageTicks = Environment.TickCount64;
        return CurrentHP <= 0.0;
    }
}

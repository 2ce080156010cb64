using System;

namespace Evolution.Physics2D;

/// <summary>
/// Point mass of a soft body, integrated with position Verlet: the velocity is implicit in
/// Position - PrevPosition, so constraint corrections to Position carry into the next step.
/// </summary>
public sealed class VerletJoint
{
    public readonly int Id;
    public Vector2D Position { get; set; }
    public Vector2D PrevPosition { get; set; }
    public Vector2D LastValidPosition { get; set; }
    /// <summary>
    /// Velocity of the last step (units per second). Hydrodynamics reads it before integration.
    /// </summary>
    public Vector2D Velocity { get; set; }
    /// <summary>
    /// Force accumulated since the last ClearForces.
    /// </summary>
    public Vector2D Force { get; set; }
    public readonly double Mass;
    public readonly double Radius;
    /// <summary>
    /// Viscous drag of the joint itself, opposing its velocity.
    /// </summary>
    public readonly double DragCoefficient;
    /// <summary>
    /// True once the joint is cut off from the body (no bone path to the head).
    /// </summary>
    public bool IsIsolated { get; set; }
    public bool IsWounded { get; set; }
    /// <summary>
    /// Seconds left before a detached joint's remnant disappears.
    /// </summary>
    public double DecayTimer { get; set; }

    private double _woundTimer;

    public VerletJoint(int id, Vector2D position, double mass, double dragCoefficient)
    {
        Id = id;
        Position = position;
        PrevPosition = position;
        LastValidPosition = position;
        Mass = Math.Max(0.01, mass);
        // The radius grows with the square root of the mass, so its area follows the mass.
        Radius = 2.0 * Math.Sqrt(Mass);
        DragCoefficient = dragCoefficient;
    }

    public void AddForce(Vector2D force)
    {
        Force += force;
    }

    public void ClearForces()
    {
        Force = Vector2D.Zero;
    }

    /// <summary>
    /// Marks the joint as wounded for the given number of seconds (a stump left by a severed bone).
    /// </summary>
    public void MarkWound(double duration)
    {
        IsWounded = true;
        _woundTimer = Math.Max(_woundTimer, duration);
    }

    /// <summary>
    /// One position-Verlet step: x' = x + (x - x_prev)(1 - damping) + a dt², with the step's
    /// velocity capped at maxVelocity. Velocity is then the displacement of this step over dt.
    /// </summary>
    public void IntegrateVerlet(double dt, double linearDamping, double maxVelocity)
    {
        if (dt <= 0.0) return;

        if (IsWounded && (_woundTimer -= dt) <= 0.0)
        {
            IsWounded = false;
        }

        Vector2D implicitVelocity = (Position - PrevPosition) / dt;
        Vector2D acceleration = (Force - implicitVelocity * DragCoefficient) / Mass;
        Vector2D displacement = (Position - PrevPosition) * (1.0 - linearDamping) + acceleration * (dt * dt);

        double maxStep = maxVelocity * dt;
        double stepSq = displacement.LengthSquared;
        if (stepSq > maxStep * maxStep)
        {
            displacement *= maxStep / Math.Sqrt(stepSq);
        }

        PrevPosition = Position;
        Position += displacement;
        Velocity = displacement / dt;
    }
}

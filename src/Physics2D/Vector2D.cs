using System;
using System.Runtime.CompilerServices;

namespace Evolution.Physics2D;

/// <summary>
/// Immutable 2-D vector in double precision, used for every position, velocity and force of the simulation.
/// </summary>
public readonly struct Vector2D
{
    public readonly double X;
    public readonly double Y;

    public static readonly Vector2D Zero = new(0.0, 0.0);
    public static readonly Vector2D UnitX = new(1.0, 0.0);
    public static readonly Vector2D UnitY = new(0.0, 1.0);

    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double Length => Math.Sqrt(X * X + Y * Y);
    public double LengthSquared => X * X + Y * Y;

    /// <summary>
    /// Unit vector in the same direction; a zero or non-finite vector gives Zero instead of NaN.
    /// </summary>
    public Vector2D Normalized
    {
        get
        {
            double len = Length;
            return len > 1e-12 && double.IsFinite(len) ? new Vector2D(X / len, Y / len) : Zero;
        }
    }

    /// <summary>
    /// The vector turned 90 degrees counter-clockwise (-Y, X).
    /// </summary>
    public Vector2D Perpendicular => new(-Y, X);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Dot(Vector2D a, Vector2D b) => a.X * b.X + a.Y * b.Y;

    /// <summary>
    /// Z component of the 3-D cross product; positive when b lies counter-clockwise of a.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Cross(Vector2D a, Vector2D b) => a.X * b.Y - a.Y * b.X;

    public static double Distance(Vector2D a, Vector2D b) => (a - b).Length;
    public static double DistanceSquared(Vector2D a, Vector2D b) => (a - b).LengthSquared;
    public static Vector2D Lerp(Vector2D a, Vector2D b, double t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    public static Vector2D operator +(Vector2D a, Vector2D b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2D operator -(Vector2D a, Vector2D b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2D operator -(Vector2D v) => new(-v.X, -v.Y);
    public static Vector2D operator *(Vector2D v, double s) => new(v.X * s, v.Y * s);
    public static Vector2D operator *(double s, Vector2D v) => new(v.X * s, v.Y * s);
    public static Vector2D operator /(Vector2D v, double s) => new(v.X / s, v.Y / s);

    public override string ToString() => $"({X:F2}, {Y:F2})";
}

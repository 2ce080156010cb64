using System;

namespace Evolution.Physics2D;

/// <summary>
/// Shared numeric helpers of the Verlet solver.
/// </summary>
public static class VerletSolver
{
    /// <summary>
    /// Normalizes v and returns its length through the out argument. When the two ends coincide
    /// (or the vector is not finite) there is no direction, so a fixed direction derived from the
    /// caller's id is returned: coincident pairs are then pushed apart along distinct axes instead
    /// of producing NaN.
    /// </summary>
    public static Vector2D SafeNormalize(Vector2D v, out double length, int id)
    {
        length = v.Length;
        if (length > 1e-9 && double.IsFinite(length))
        {
            return v / length;
        }

        length = 0.0;
        // The golden angle spreads successive ids evenly around the circle.
        double angle = id * 2.399963229728653;
        return new Vector2D(Math.Cos(angle), Math.Sin(angle));
    }
}

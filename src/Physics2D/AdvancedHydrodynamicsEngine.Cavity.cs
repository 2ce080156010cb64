using System;

namespace Evolution.Physics2D;

public sealed partial class AdvancedHydrodynamicsEngine
{
    /// <summary>
    /// Area enclosed by the attached joints: they are ordered by angle around their centroid, so
    /// the ring is traced whatever the joint numbering, and the shoelace formula gives its area.
    /// Fewer than three attached joints enclose nothing.
    /// </summary>
    public static double ComputeEnclosedCavityArea(ReadOnlySpan<VerletJoint> joints)
    {
        int n = 0;
        Vector2D centroid = Vector2D.Zero;
        for (int i = 0; i < joints.Length; i++)
        {
            if (!joints[i].IsIsolated)
            {
                centroid += joints[i].Position;
                n++;
            }
        }
        if (n < 3) return 0.0;
        centroid /= n;

        Span<double> angles = n <= 64 ? stackalloc double[n] : new double[n];
        Span<int> order = n <= 64 ? stackalloc int[n] : new int[n];
        for (int i = 0, k = 0; i < joints.Length; i++)
        {
            if (joints[i].IsIsolated) continue;
            Vector2D d = joints[i].Position - centroid;
            angles[k] = Math.Atan2(d.Y, d.X);
            order[k++] = i;
        }
        angles.Sort(order);

        double twiceArea = 0.0;
        for (int k = 0; k < n; k++)
        {
            Vector2D a = joints[order[k]].Position - centroid;
            Vector2D b = joints[order[(k + 1) % n]].Position - centroid;
            twiceArea += Vector2D.Cross(a, b);
        }
        return Math.Abs(twiceArea) * 0.5;
    }
}

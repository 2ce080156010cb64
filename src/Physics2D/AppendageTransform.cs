/*
 * Turns appendage offsets given relative to a joint into world positions by rotating them by the
 * creature heading, optionally extends them along a stalk, computes a cilium's oscillating angle,
 * and wraps angles into [-π, π]. Every operation exists twice with the same logic, once for
 * double-precision Vector2D and once for single-precision Vector2.
 */
using System;
using System.Numerics;

namespace Evolution.Physics2D;

/// <summary>
/// Socket and tip transforms for appendages, ciliary harmonic angles and angle normalization.
/// </summary>
public static class AppendageTransform
{
    /// <summary>
    /// Rotates the offset by the heading with the standard 2D rotation and adds it to the joint, so
    /// an offset of (1, 0) at heading π/2 becomes (0, 1). Offsets whose squared length is below
    /// 1e-6 return the joint position and skip the trigonometry.
    /// </summary>
    public static Vector2D ResolveSocketWorld(Vector2D jointPos, double creatureHeading, Vector2D localOffset)
    {
        if (localOffset.LengthSquared < 1e-6)
        {
            return jointPos;
        }

        FastMathLUT.SinCos(creatureHeading, out double sy, out double cx);
        Vector2D rotated = new(
            (localOffset.X * cx) - (localOffset.Y * sy),
            (localOffset.X * sy) + (localOffset.Y * cx));
        return jointPos + rotated;
    }

    /// <summary>
    /// The tip lies stalkLength beyond the socket, in the direction of the heading plus stalkAngle,
    /// so stalkAngle is measured relative to the creature heading. Lengths of 0.0001 or less return
    /// the socket itself.
    /// </summary>
    public static Vector2D ResolveTipWorld(Vector2D jointPos, double creatureHeading, Vector2D localOffset, double stalkAngle, double stalkLength)
    {
        Vector2D socket = ResolveSocketWorld(jointPos, creatureHeading, localOffset);
        if (stalkLength <= 0.0001)
        {
            return socket;
        }

        FastMathLUT.SinCos(creatureHeading + stalkAngle, out double fwdY, out double fwdX);
        Vector2D fwd = new(fwdX, fwdY);
        return socket + (fwd * stalkLength);
    }

    /// <summary>
    /// Returns heading plus baseAngle plus a sine sweep at 2π × frequency × time plus phaseOffset.
    /// The amplitude is clamped to [0.12, 0.35], so 0.5 becomes 0.35 and even zero still swings by
    /// 0.12.
    /// </summary>
    public static double ResolveCiliaHarmonicAngle(double creatureHeading, double baseAngle, double time, double frequency, double amplitude, double phaseOffset)
    {
        double wave = FastMathLUT.Sin((time * frequency * System.Math.PI * 2.0) + phaseOffset);
        double clampedAmp = System.Math.Clamp(amplitude, 0.12, 0.35);
        return creatureHeading + baseAngle + (clampedAmp * wave);
    }

    public static Vector2 ResolveSocketWorld(Vector2 jointPos, float creatureHeading, Vector2 localOffset)
    {
        if (localOffset.LengthSquared() < 1e-6f)
        {
            return jointPos;
        }

        FastMathLUT.SinCos(creatureHeading, out float sy, out float cx);
        Vector2 rotated = new(
            (localOffset.X * cx) - (localOffset.Y * sy),
            (localOffset.X * sy) + (localOffset.Y * cx));
        return jointPos + rotated;
    }

    public static Vector2 ResolveTipWorld(Vector2 jointPos, float creatureHeading, Vector2 localOffset, float stalkAngle, float stalkLength)
    {
        Vector2 socket = ResolveSocketWorld(jointPos, creatureHeading, localOffset);
        if (stalkLength <= 0.0001f)
        {
            return socket;
        }

        FastMathLUT.SinCos(creatureHeading + stalkAngle, out float fwdY, out float fwdX);
        Vector2 fwd = new(fwdX, fwdY);
        return socket + (fwd * stalkLength);
    }

    public static float ResolveCiliaHarmonicAngle(float creatureHeading, float baseAngle, float time, float frequency, float amplitude, float phaseOffset)
    {
        float wave = FastMathLUT.Sin((time * frequency * MathF.PI * 2.0f) + phaseOffset);
        float clampedAmp = System.Math.Clamp(amplitude, 0.12f, 0.35f);
        return creatureHeading + baseAngle + (clampedAmp * wave);
    }

    /// <summary>
    /// Whole turns are added or subtracted until the angle lies in [-π, π]. The number of loop
    /// passes grows with how far the input lies outside that range.
    /// </summary>
    public static float NormalizeAngle(float angle)
    {
        while (angle > MathF.PI)
        {
            angle -= MathF.Tau;
        }

        while (angle < -MathF.PI)
        {
            angle += MathF.Tau;
        }

        return angle;
    }

    public static double NormalizeAngle(double angle)
    {
        while (angle > System.Math.PI)
        {
            angle -= System.Math.Tau;
        }

        while (angle < -System.Math.PI)
        {
            angle += System.Math.Tau;
        }

        return angle;
    }
}

/*
 * Precomputes sine and cosine at 4096 evenly spaced angles over one turn, in both float and double
 * tables, once in the static constructor. Every trig call then scales its angle to a table index
 * and masks it so the index wraps. Each overload reads a single entry with no interpolation, so
 * results step in increments of 2π/4096 ≈ 0.0015 rad.
 */
using System;
using System.Runtime.CompilerServices;
using System.Numerics;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Motor matemático por Busca em Tabela (Lookup Table - LUT) zero-alloc para Sine e Cosine.
    /// Evita chamadas a Math.Sin e Math.Cos na geometria de propagação de ondas ósseas.
    /// </summary>
    public static class FastMathLUT
    {
        public const int TableSize = 4096;
        /// <summary>
        /// The mask acts as a modulo only because TableSize is a power of two. On negative indices,
        /// two's-complement masking also wraps, e.g. −651 &amp; 4095 = 3445.
        /// </summary>
        private const int TableMask = TableSize - 1;
        /// <summary>
        /// About 651.9 table entries per radian.
        /// </summary>
        private const double RadToIdx = TableSize / (2.0 * Math.PI);
        private const float RadToIdxF = (float)RadToIdx;

        private static readonly float[] SinTableF;
        private static readonly float[] CosTableF;
        private static readonly double[] SinTableD;
        private static readonly double[] CosTableD;

        static FastMathLUT()
        {
            SinTableF = new float[TableSize];
            CosTableF = new float[TableSize];
            SinTableD = new double[TableSize];
            CosTableD = new double[TableSize];

            for (int i = 0; i < TableSize; i++)
            {
                // Entry i holds the value at i·2π/4096, so entry 1024 is a quarter turn, where sin
                // is 1 and cos is about 0.
                double theta = (i * 2.0 * Math.PI) / TableSize;
                double sin = Math.Sin(theta);
                double cos = Math.Cos(theta);

                SinTableD[i] = sin;
                CosTableD[i] = cos;
                
                SinTableF[i] = (float)sin;
                CosTableF[i] = (float)cos;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Sin(float radians)
        {
            // The cast truncates toward zero, so for positive angles it picks the entry just
            // below. For example, 0.5 rad gives 325.95, which becomes 325 and returns sin(0.4986)
            // ≈ 0.478 rather than 0.479.
            int index = (int)(radians * RadToIdxF) & TableMask;
            return SinTableF[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Cos(float radians)
        {
            int index = (int)(radians * RadToIdxF) & TableMask;
            return CosTableF[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Sin(double radians)
        {
            int index = (int)(radians * RadToIdx) & TableMask;
            return SinTableD[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Cos(double radians)
        {
            int index = (int)(radians * RadToIdx) & TableMask;
            return CosTableD[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SinCos(double radians, out double sin, out double cos)
        {
            int index = (int)(radians * RadToIdx) & TableMask;
            sin = SinTableD[index];
            cos = CosTableD[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SinCos(float radians, out float sin, out float cos)
        {
            int index = (int)(radians * RadToIdxF) & TableMask;
            sin = SinTableF[index];
            cos = CosTableF[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2D DirectionFromAngle(double angle)
        {
            // Both components come from one index, so the returned (cos, sin) pair always matches
            // the same table angle and has length about 1.
            SinCos(angle, out double s, out double c);
            return new Vector2D(c, s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 DirectionFromAngle(float angle)
        {
            SinCos(angle, out float s, out float c);
            return new Vector2(c, s);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evolution.Config;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Calcula propulsão hidrodinâmica natatória, modulando o arrasto lateral
    /// pela ondulação real do corpo (amplitude cinemática).
    /// </summary>
    public static class KinematicAmplitudeThrust
    {
        /// <summary>
        /// Calcula o maior ângulo de deflexão topológica entre os ossos interconectados sequencialmente (em rad).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static double MeasureMaxBodyDeflection(List<VerletJoint> joints, List<VerletBone> bones)
        {
            // With exactly one bone there are no angles between bones, so a fixed deflection of
            // 0.35 rad is returned. An empty or null list gives 0.
            if (bones == null || bones.Count < 2) return bones != null && bones.Count == 1 ? 0.35 : 0.0;

            var spanBones = CollectionsMarshal.AsSpan(bones);
            double minAbsCos = 1.0;
            bool foundAdjacency = false;

            // This is O(n²) over all bone pairs, because adjacency is found by shared joint
            // references, not by list order.
            for (int i = 0; i < spanBones.Length - 1; i++)
            {
                ref var boneA = ref spanBones[i];
                if (boneA.IsSevered) continue;

                double ax = boneA.JointB.Position.X - boneA.JointA.Position.X;
                double ay = boneA.JointB.Position.Y - boneA.JointA.Position.Y;
                double aLenSq = ax * ax + ay * ay;
                // Near-zero bones have no defined direction and are skipped, along with every pair
                // they would form.
                if (aLenSq < 1e-10) continue;

                for (int j = i + 1; j < spanBones.Length; j++)
                {
                    ref var boneB = ref spanBones[j];
                    if (boneB.IsSevered) continue;

                    // Adjacência topológica direta (compartilham uma junta local)
                    if (boneA.JointB == boneB.JointA || boneA.JointB == boneB.JointB ||
                        boneA.JointA == boneB.JointA || boneA.JointA == boneB.JointB)
                    {
                        double bx = boneB.JointB.Position.X - boneB.JointA.Position.X;
                        double by = boneB.JointB.Position.Y - boneB.JointA.Position.Y;
                        double bLenSq = bx * bx + by * by;
                        if (bLenSq < 1e-10) continue;

                        // Produto escalar normalizado (cos(theta)). 1.0 = reto; 0.0 = perpendicular; -1.0 = dobrado em acordeão
                        double dot = ax * bx + ay * by;
                        double invMag = 1.0 / Math.Sqrt(aLenSq * bLenSq);
                        double cosTheta = dot * invMag;
                        // The absolute value treats a bend and a fold-back alike. Example: cos
                        // -0.9 counts as 0.9, about 0.45 rad.
                        double absCos = Math.Abs(Math.Clamp(cosTheta, -1.0, 1.0));

                        // The least aligned adjacent pair is tracked, so the result is the single
                        // sharpest bend on the body.
                        if (absCos < minAbsCos)
                        {
                            minAbsCos = absCos;
                            foundAdjacency = true;
                        }
                    }
                }
            }

            // No usable adjacent pair, for example when every bone is severed, means no deflection
            // and so zero thrust efficiency.
            if (!foundAdjacency) return 0.0;
            
            // Converte a unidade curvilínea alpha em desvio angular theta (rad)
            return Math.Acos(Math.Clamp(minAbsCos, 0.0, 1.0));
        }

        /// <summary>
        /// Limiar de eficiência de curvatura contínua: escala suave de [0.0 .. 1.0], sem nenhuma transição("snap").
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ComputeThrustEfficiency(double deltaTheta, double minThreshold, double idealThreshold)
        {
            if (deltaTheta <= minThreshold) return 0.0;
            if (deltaTheta >= idealThreshold) return 1.0;

            double range = idealThreshold - minThreshold;
            // If the ideal threshold sits at or just above the minimum, the ramp becomes a step at
            // minThreshold.
            if (range < 1e-6) return 1.0;

            // This is a linear ramp. Example: minimum 0.1, ideal 0.5, deflection 0.3 gives 0.5.
            return Math.Clamp((deltaTheta - minThreshold) / range, 0.0, 1.0);
        }

        /// <summary>
        /// Aplica força de arrasto hidrodinâmico/propulsivo de Morison modulada pelo gate cinemático suave e contínuo.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void ApplyGatedHydrodynamics(List<VerletJoint> joints, List<VerletBone> bones, SimulationConfig config, Vector2D ambientCurrent)
        {
            if (bones == null || bones.Count == 0) return;

            double maxDeflection = MeasureMaxBodyDeflection(joints, bones);
            double efficiency = ComputeThrustEfficiency(maxDeflection, config.MinAngularThrustThreshold, config.IdealAngularThrustThreshold);

            double rho = config.FluidDensity;
            double cdPara = config.CdParallel;
            double cdPerp = config.CdPerpendicular;

            var spanB = CollectionsMarshal.AsSpan(bones);
            for (int i = 0; i < spanB.Length; i++)
            {
                ref var b = ref spanB[i];
                if (b.IsSevered) continue;

                // The velocity is taken relative to the water, so a body drifting with the current
                // feels no drag.
                Vector2D velAvg = (b.JointA.Velocity + b.JointB.Velocity) * 0.5 - ambientCurrent;
                Vector2D edge = b.JointB.Position - b.JointA.Position;
                double lenSq = edge.LengthSquared;
                if (lenSq < 1e-12) continue;

                double lenInv = 1.0 / Math.Sqrt(lenSq);
                Vector2D axis = edge * lenInv; // Vetor normalizado paralelo ao segmento local
                Vector2D normal = new Vector2D(-axis.Y, axis.X); // Vetor perpendicular exato

                // This equals axis·velAvg, written with the unnormalised edge times lenInv.
                double vPara = (edge.X * velAvg.X + edge.Y * velAvg.Y) * lenInv;
                double vPerp = -axis.Y * velAvg.X + axis.X * velAvg.Y;

                // Arrasto Frontal Quadrático Paralelo (Sempre presente para resistir ao translado do corpo)
                Vector2D fPara = axis * (-0.5 * rho * cdPara * b.Width * b.RestLength * Math.Abs(vPara) * vPara);

                // Arrasto Lateral contínuo modulado pelo gate de curvatura cinemática contínua (floor base 0.3)
                double thrustGate = 0.30 + 0.70 * efficiency;
                Vector2D fPerp = normal * (-0.5 * rho * cdPerp * b.RestLength * Math.Abs(vPerp) * vPerp * thrustGate);

                // Calibração de equilíbrio: reduzimos o acoplamento de força em metade (*0.50)
                Vector2D totalHydroForce = (fPara + fPerp) * 0.5;

                // The same force goes to both joints, so each bone applies its halved total twice,
                // once per end.
                b.JointA.AddForce(totalHydroForce);
                b.JointB.AddForce(totalHydroForce);
            }
        }
    }
}

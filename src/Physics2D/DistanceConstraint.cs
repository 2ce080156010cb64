using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Relaxamento iterativo de restrições de distância (Distance Constraints) para estabilizar ossos e células sem motor.
    /// Preserva integral simetria do impulso (Newton Terceira Lei) e respeita isolamento de subcomponentes topológicos (IsIsolated).
    /// </summary>
    public static class DistanceConstraint
    {
        /// <summary>
        /// Alpha padrão de relaxamento.
        /// </summary>
        public const double DefaultRelaxationAlpha = 0.80;

        /// <summary>
        /// Taxa máxima de deslocamento por passo, relativa ao comprimento de repouso do osso.
        /// </summary>
        public const double MaxDisplacementRatio = 0.40;
        /// <summary>
        /// Muscle targets are clamped to between 0.20x and 2.60x the rest length. Example: rest 10
        /// gives a target range of 2 to 26.
        /// </summary>
        public const double MuscleMinCompressionRatio = 0.20;
        public const double MuscleMaxExtensionRatio = 2.60;

        /// <summary>
        /// Aplica o relaxamento de tensão em um osso biológico inelástico (VerletBone).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static void RelaxBone(VerletBone bone, double alpha = DefaultRelaxationAlpha)
        {
            // A severed bone has no constraint left to enforce, so its joints move freely.
            if (bone.IsSevered) return;

            var jA = bone.JointA;
            var jB = bone.JointB;

            // Se algum dos joints estiver isolado (sem motores compatíveis), não relaxa fisicamente
            if (jA.IsIsolated || jB.IsIsolated) return;

            double dx = jB.Position.X - jA.Position.X;
            double dy = jB.Position.Y - jA.Position.Y;
            double distSq = dx * dx + dy * dy;

            // Below 1e-14 the joints coincide, and the direction and the 1/dist below would be
            // undefined. NaN or infinite positions are left as they are rather than spread to the
            // other joint.
            if (distSq < 1e-14 || double.IsNaN(distSq) || double.IsInfinity(distSq)) return;

            double dist = Math.Sqrt(distSq);
            // The rest length is floored at 0.1, so a zero or negative rest length still gives a
            // nonzero clamp window.
            double targetLength = Math.Max(0.1, bone.RestLength);
            double delta = dist - targetLength;

            // CLAMP DE ENCOLHAMENTO (Compression Safety): 
            // Garante que o deslocamento não exceda 40% do comprimento de repouso em um único passo físico,
            // mantendo simetria de forças Newtonianas.
            double maxDisplacement = targetLength * MaxDisplacementRatio;
            // Example: rest 10 and measured 18 gives a raw delta of 8, clamped to 4. A badly
            // stretched bone takes several steps to recover instead of snapping in one.
            delta = Math.Clamp(delta, -maxDisplacement, maxDisplacement);

            double totalMass = jA.Mass + jB.Mass;
            // Zero total mass would make the weights below divide by zero.
            if (totalMass <= 0.0) return;

            double invDist = 1.0 / dist;
            // Alpha below 1 corrects only part of the error per pass, so repeated iterations
            // converge without overshooting.
            double correction = delta * alpha * invDist;

            double corrX = dx * correction;
            double corrY = dy * correction;

            // The weights are crossed, so the heavier joint moves less. The two shifts are equal
            // and opposite in mass-weighted terms. Example: masses 1 and 3 give weights 0.75 and
            // 0.25.
            double weightA = jB.Mass / totalMass;
            double weightB = jA.Mass / totalMass;

            // Only positions are changed here, and velocities are left untouched.
            jA.Position = new Vector2D(jA.Position.X + corrX * weightA, jA.Position.Y + corrY * weightA);
            jB.Position = new Vector2D(jB.Position.X - corrX * weightB, jB.Position.Y - corrY * weightB);
        }

        /// <summary>
        /// Aplica relaxamento iterativo em todos os ossos biológicos de um corpo sem motor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void RelaxAllBones(List<VerletBone> bones, int iterations, double alpha = DefaultRelaxationAlpha)
        {
            if (bones == null || bones.Count == 0 || iterations <= 0) return;
            // The span aliases the list's backing array, so the list must not be resized during
            // the loop.
            var span = CollectionsMarshal.AsSpan(bones);
            // The bones are relaxed in order, each seeing its neighbours' updated positions, so
            // the result depends on list order. More iterations bring the lengths closer to rest.
            for (int step = 0; step < iterations; step++)
            {
                for (int i = 0; i < span.Length; i++)
                {
                    RelaxBone(span[i], alpha);
                }
            }
        }

        /// <summary>
        /// Calcula o comprimento alvo do músculo contráctil de forma protetiva,
        /// mantendo faixa limite de compressão e extensão (0.20x a 2.60x o baseline).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ClampMuscleTargetLength(double restLength, double amplitude, double neuralSignal)
        {
            double lRest = Math.Max(0.1, restLength);
            // The amplitude is floored at 0.75, not clamped, so a smaller genetic amplitude still
            // contracts at 0.75. Example: rest 10, amp 0.5, signal -1 gives 10*(1-0.75) = 2.5.
            double safeAmp = Math.Max(amplitude, 0.75);
            double targetLength = lRest * (1.0 + safeAmp * neuralSignal);

            double minTarget = lRest * MuscleMinCompressionRatio;
            double maxTarget = lRest * MuscleMaxExtensionRatio;

            // For amplitudes up to 1.6, signals in [-1,1] stay inside the clamp. Larger amplitudes
            // or signals hit the 0.2x or 2.6x bounds.
            return Math.Clamp(targetLength, minTarget, maxTarget);
        }

        /// <summary>
        /// Aplica o relaxamento espacial protetivo em um músculo contráctil (ContractileMuscle).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static void RelaxMuscle(ContractileMuscle muscle, double alpha = DefaultRelaxationAlpha)
        {
            if (!muscle.IsActive || muscle.JointA.IsIsolated || muscle.JointB.IsIsolated) return;

            var jA = muscle.JointA;
            var jB = muscle.JointB;

            double dx = jB.Position.X - jA.Position.X;
            double dy = jB.Position.Y - jA.Position.Y;
            double distSq = dx * dx + dy * dy;

            if (distSq < 1e-14 || double.IsNaN(distSq) || double.IsInfinity(distSq)) return;

            double dist = Math.Sqrt(distSq);

            // Comprimento alvo clampado para evitar hiper-extensão
            double targetLength = ClampMuscleTargetLength(muscle.RestLength, muscle.ContractionAmplitude, muscle.NeuralSignal);

            // Relaxar apenas se o músculo extender em excesso (> 2.2x o baseline)
            double maxExtensionTrigger = muscle.RestLength * 2.2;
            // This is a one-sided constraint that only pulls stretched muscles back. Compression
            // and normal contraction are never pushed apart here. Since the target is at most 2.6x
            // rest, the trigger is at least 2.2x rest.
            if (dist > Math.Max(targetLength, maxExtensionTrigger))
            {
                // Example: rest 10, target 15, distance 30 gives a threshold of max(15, 22) = 22
                // and a delta of 8.
                double delta = dist - Math.Max(targetLength, maxExtensionTrigger);
                double totalMass = jA.Mass + jB.Mass;
                if (totalMass <= 0.0) return;

                double invDist = 1.0 / dist;
                double correction = delta * alpha * invDist;

                double corrX = dx * correction;
                double corrY = dy * correction;

                double weightA = jB.Mass / totalMass;
                double weightB = jA.Mass / totalMass;

                jA.Position = new Vector2D(jA.Position.X + corrX * weightA, jA.Position.Y + corrY * weightA);
                jB.Position = new Vector2D(jB.Position.X - corrX * weightB, jB.Position.Y - corrY * weightB);
            }
        }

        /// <summary>
        /// Aplica relaxamento espacial em lote, SEM alterar as velocidades.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        public static void RelaxAllMuscles(List<ContractileMuscle> muscles, double alpha = DefaultRelaxationAlpha)
        {
            if (muscles == null || muscles.Count == 0) return;
            var span = CollectionsMarshal.AsSpan(muscles);
            for (int i = 0; i < span.Length; i++)
            {
                RelaxMuscle(span[i], alpha);
            }
        }

        /// <summary>
        /// Constraint de extensão máxima para músculo contráctil (wrapper para compatibilidade).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining | MethodImplOptions.AggressiveOptimization)]
        public static void ConstrainMuscleExtension(ContractileMuscle muscle, double maxExtension = 1.35)
        {
            // The maxExtension argument is not used, and the behaviour is exactly RelaxMuscle at
            // the default alpha.
            RelaxMuscle(muscle, DefaultRelaxationAlpha);
        }
    }
}

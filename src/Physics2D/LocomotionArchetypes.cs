/*
 * Describes locomotion in two parts: a record of the muscles that drive one module around a root
 * joint, and a classifier that turns a creature template into a LocomotionArchetype and then into
 * a fixed parameter set. DetectArchetype first checks the lowercased template name for keyword
 * substrings. Only when no keyword matches does it fall back to graph and geometry tests on
 * joints, bones and muscles. GetDefaultParams maps the result to hard-coded values, which pass
 * through the ArchetypeKinematicParams constructor, where several fields are clamped or floored
 * before being stored.
 */
using System;
using Evolution.Config;
using Evolution.Template;

namespace Evolution.Physics2D
{
    /// <summary>
    /// Estrutura de um módulo locomotor de propulsão coordenado, guardando índices de juntas e músculos constituintes.
    /// </summary>
    public readonly struct LocomotorModule
    {
        public readonly LocomotorModuleType ModuleType;
        public readonly int[] MuscleIndices;
        public readonly int RootJointIndex;

        public LocomotorModule(LocomotorModuleType moduleType, int[] muscleIndices, int rootJointIndex)
        {
            ModuleType = moduleType;
            // A null index array becomes an empty one, so consumers can loop over MuscleIndices
            // without a null check.
            MuscleIndices = muscleIndices ?? Array.Empty<int>();
            RootJointIndex = rootJointIndex;
        }
    }

    /// <summary>
    /// Coleção congelada de parâmetros cinemáticos de locomoção para uma classe arquitetônica específica.
    /// </summary>
    public readonly struct ArchetypeKinematicParams
    {
        public readonly LocomotionArchetype Archetype;
        public readonly double BaseFrequency;
        public readonly double PowerStrokeDutyCycle;
        public readonly double RecoveryDragMultiplier;
        public readonly double JetThrustMultiplier;
        public readonly double TailAmplitudeGrowth;
        public readonly double TotalLongitudinalPhaseLag;
        public readonly double ContralateralPhaseLag;
        public readonly double BurstImpulseGain;
        public readonly double CavityCompressionScale;

        public ArchetypeKinematicParams(
            LocomotionArchetype archetype,
            double baseFrequency,
            double powerStrokeDutyCycle,
            double recoveryDragMultiplier,
            double jetThrustMultiplier,
            double tailAmplitudeGrowth,
            double totalLongitudinalPhaseLag,
            double contralateralPhaseLag,
            double burstImpulseGain,
            double cavityCompressionScale = 1.0)
        {
            Archetype = archetype;
            BaseFrequency = baseFrequency;
            // Duty cycle is held to [0.15, 0.60] and recovery drag to [0.10, 0.50]. Frequency and
            // both phase lags are stored unchecked.
            PowerStrokeDutyCycle = Math.Clamp(powerStrokeDutyCycle, 0.15, 0.60);
            RecoveryDragMultiplier = Math.Clamp(recoveryDragMultiplier, 0.10, 0.50);
            JetThrustMultiplier = Math.Max(0.0, jetThrustMultiplier);
            TailAmplitudeGrowth = Math.Max(0.0, tailAmplitudeGrowth);
            TotalLongitudinalPhaseLag = totalLongitudinalPhaseLag;
            ContralateralPhaseLag = contralateralPhaseLag;
            // Burst gain is floored at 1 and cavity scale at 0.1, so the AmoeboidPeristalticWave
            // default of 0.0 is stored as 0.1.
            BurstImpulseGain = Math.Max(1.0, burstImpulseGain);
            CavityCompressionScale = Math.Max(0.1, cavityCompressionScale);
        }
    }

    /// <summary>
    /// Classificador puro de arquétipos locomotores baseado na topologia do modelo genético da criatura.
    /// </summary>
    public static class ArchetypeClassifier
    {
        /// <summary>
        /// Detecta automaticamente o arquétipo locomotor mais compatível de uma criatura parametrizada.
        /// </summary>
        public static LocomotionArchetype DetectArchetype(CreatureTemplate template)
        {
            // A null template gets the same archetype as the final fallback.
            if (template == null)
                return LocomotionArchetype.CarangiformFlap;

            // Keyword tests run in order and the first hit wins. A name like "eel manta" therefore
            // becomes AnguilliformUndulation, because that check comes before BilateralRowing.
            // Matches are plain substrings, so a keyword inside a longer word also counts.
            string name = template.Name.ToLowerInvariant();

            if (name.Contains("medusa") || name.Contains("jellyfish") || name.Contains("abissal"))
                return LocomotionArchetype.RadialBellPulsation;

            if (name.Contains("cefalópode") || name.Contains("cefalopode") || name.Contains("squid") || name.Contains("polvo") || name.Contains("lula"))
                return LocomotionArchetype.SiphonJetBurst;

            if (name.Contains("serpente") || name.Contains("snake") || name.Contains("enguia") || name.Contains("eel") || name.Contains("verme"))
                return LocomotionArchetype.AnguilliformUndulation;

            if (name.Contains("arraia") || name.Contains("manta") || name.Contains("trilobita") || name.Contains("trilobite"))
                return LocomotionArchetype.BilateralRowing;

            if (name.Contains("peixe") || name.Contains("fish"))
                return LocomotionArchetype.CarangiformFlap;

            // Análise topológica genérica baseada em estrutura
            int jointCount = template.Joints.Count;
            // These counts drive the topology tests below. Order matters: a chain match is
            // returned before the amoeboid and rowing tests are tried.
            int boneCount = template.Bones.Count;
            int muscleCount = template.Muscles.Count;

            // Verificação cadeia linear (grau máximo <= 2)
            if (jointCount >= 3 && boneCount == jointCount - 1 && muscleCount >= 1)
            {
                // The stack buffer is capped at 128 joints. Bone endpoints outside it are ignored,
                // so joints past index 127 never raise maxDeg.
                Span<int> degree = stackalloc int[Math.Min(jointCount, 128)];
                degree.Clear();
                int maxDeg = 0;

                // Each bone adds one to the degree of both its joints. For 4 joints with bones
                // 0-1, 1-2 and 2-3, the degrees are 1, 2, 2, 1, giving maxDeg 2. Replacing 2-3
                // with 1-3 gives 1, 3, 1, 1, and the chain test fails.
                for (int i = 0; i < boneCount; i++)
                {
                    var bone = template.Bones[i];
                    if (bone.JointAIndex >= 0 && bone.JointAIndex < degree.Length)
                    {
                        degree[bone.JointAIndex]++;
                        if (degree[bone.JointAIndex] > maxDeg) maxDeg = degree[bone.JointAIndex];
                    }
                    if (bone.JointBIndex >= 0 && bone.JointBIndex < degree.Length)
                    {
                        degree[bone.JointBIndex]++;
                        if (degree[bone.JointBIndex] > maxDeg) maxDeg = degree[bone.JointBIndex];
                    }
                }

                // Exactly joints − 1 bones, with no joint touching more than two bones, is read as
                // an open chain.
                if (maxDeg <= 2)
                    return LocomotionArchetype.AnguilliformUndulation;
            }

            // Verificação estrutural Amoeboid: densa, simétrica, com picos locais de conexão muscular.
            if (jointCount >= 15 && muscleCount >= 6)
            {
                // This bounding box of the template's relative joint positions is used only to
                // measure how elongated the body is.
                double minX = double.MaxValue, maxX = double.MinValue;
                double minY = double.MaxValue, maxY = double.MinValue;

                for (int i = 0; i < jointCount; i++)
                {
                    var pos = template.Joints[i].RelativePosition;
                    if (pos.X < minX) minX = pos.X;
                    if (pos.X > maxX) maxX = pos.X;
                    if (pos.Y < minY) minY = pos.Y;
                    if (pos.Y > maxY) maxY = pos.Y;
                }

                // Extents are floored at 1 so the ratio never divides by zero. A 40 × 30 box gives
                // 1.33 and passes the 1.4 limit, while 40 × 20 gives 2.0 and skips the amoeboid
                // test.
                double sx = Math.Max(1.0, maxX - minX);
                double sy = Math.Max(1.0, maxY - minY);
                double maxDim = Math.Max(sx, sy);
                double minDim = Math.Min(sx, sy);
                double spreadRatio = maxDim / minDim;

                // Amebóide exige corpo denso sem eixo de alongamento (razão largura/altura entre 1.0x e 1.4x)
                if (spreadRatio <= 1.4)
                {
                    // Capped at 256 entries; muscle ends attached past that index are not counted.
                    Span<int> adjCounts = stackalloc int[Math.Min(jointCount, 256)];
                    adjCounts.Clear();

                    for (int i = 0; i < muscleCount; i++)
                    {
                        var muscle = template.Muscles[i];
                        if (muscle.JointAIndex >= 0 && muscle.JointAIndex < adjCounts.Length) adjCounts[muscle.JointAIndex]++;
                        if (muscle.JointBIndex >= 0 && muscle.JointBIndex < adjCounts.Length) adjCounts[muscle.JointBIndex]++;
                    }

                    // Keeps the three largest counts in m1 ≥ m2 ≥ m3. Equal values shift into the
                    // lower slots, so counts 5, 5, 2 give m1 = 5, m2 = 5, m3 = 2.
                    int m1 = 0, m2 = 0, m3 = 0;
                    for (int i = 0; i < adjCounts.Length; i++)
                    {
                        int c = adjCounts[i];
                        if (c > m1) { m3 = m2; m2 = m1; m1 = c; }
                        else if (c > m2) { m3 = m2; m2 = c; }
                        else if (c > m3) { m3 = c; }
                    }
                    
                    // Every muscle adds two to the counts in total, so this sum can reach twice
                    // the muscle count. With 10 muscles the threshold is ceil(4.5) = 5, so peaks
                    // 5, 4, 3 (sum 12) pass, provided m1 is at least 4.
                    int globalMaxima = m1 + m2 + m3;

                    // Exige ao menos 1 pico central de junção grande (grau >= 4) e que os três maiores picos
                    // somem pelo menos 45% da contagem de músculos.
                    if (m1 >= 4 && globalMaxima >= Math.Ceiling(muscleCount * 0.45))
                    {
                        return LocomotionArchetype.AmoeboidPeristalticWave;
                    }
                }
            }

            // Verificação de eixo lateral para propulsão par de remadores
            if (jointCount >= 5 && boneCount >= jointCount)
            {
                // This block is reached only with at least 5 joints and at least as many bones as
                // joints. Any such template returns from here, so the final fallback covers only
                // smaller or sparser bodies not matched earlier.
                double maxAbsY = 0.0;
                for (int i = 0; i < template.Joints.Count; i++)
                {
                    // Uses absolute Y, so a joint at Y = −30 qualifies just as one at +30 does.
                    double absY = Math.Abs(template.Joints[i].RelativePosition.Y);
                    if (absY > maxAbsY) maxAbsY = absY;
                }

                // A joint lying more than 25 units from the Y = 0 axis counts as lateral
                // extension.
                if (maxAbsY > 25.0)
                    return LocomotionArchetype.BilateralRowing;

                // Corpo fechado sem extensão lateral e sem etiqueta de nome: tratado como medusa.
                return LocomotionArchetype.RadialBellPulsation;
            }

            // Default universal de locomoção ondulatória
            return LocomotionArchetype.CarangiformFlap;
        }

        /// <summary>
        /// Retorna os parâmetros cinemáticos padrões imutáveis associados do arquétipo detectado.
        /// </summary>
        public static ArchetypeKinematicParams GetDefaultParams(LocomotionArchetype archetype)
        {
            // Each listed archetype maps to a fixed parameter set, and every listed value already
            // sits inside the constructor's clamps except the amoeboid cavity scale. Any other
            // enum value takes the discard arm. That arm is labelled CarangiformFlap but uses
            // different numbers from the CarangiformFlap arm, e.g. a base frequency of 1.5 instead
            // of 2.2 and jet thrust of 1.0 instead of 0.0.
            return archetype switch
            {
                LocomotionArchetype.RadialBellPulsation => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.RadialBellPulsation,
                    baseFrequency: 1.2,
                    powerStrokeDutyCycle: 0.30,
                    recoveryDragMultiplier: 0.20,
                    jetThrustMultiplier: 3.8,
                    tailAmplitudeGrowth: 0.0,
                    totalLongitudinalPhaseLag: 0.25,
                    contralateralPhaseLag: 0.0,
                    burstImpulseGain: 2.2,
                    cavityCompressionScale: 2.5),

                LocomotionArchetype.SiphonJetBurst => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.SiphonJetBurst,
                    baseFrequency: 1.1,
                    powerStrokeDutyCycle: 0.25,
                    recoveryDragMultiplier: 0.18,
                    jetThrustMultiplier: 4.2,
                    tailAmplitudeGrowth: 0.5,
                    totalLongitudinalPhaseLag: 0.40,
                    contralateralPhaseLag: 0.0,
                    burstImpulseGain: 3.5,
                    cavityCompressionScale: 3.0),

                LocomotionArchetype.AnguilliformUndulation => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.AnguilliformUndulation,
                    baseFrequency: 1.85,
                    powerStrokeDutyCycle: 0.50,
                    recoveryDragMultiplier: 0.30,
                    jetThrustMultiplier: 0.0,
                    tailAmplitudeGrowth: 1.6,
                    totalLongitudinalPhaseLag: 1.75 * Math.PI,
                    contralateralPhaseLag: Math.PI,
                    burstImpulseGain: 1.2,
                    cavityCompressionScale: 0.5),

                LocomotionArchetype.CarangiformFlap => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.CarangiformFlap,
                    baseFrequency: 2.2,
                    powerStrokeDutyCycle: 0.45,
                    recoveryDragMultiplier: 0.25,
                    jetThrustMultiplier: 0.0,
                    tailAmplitudeGrowth: 1.4,
                    totalLongitudinalPhaseLag: 0.9 * Math.PI,
                    contralateralPhaseLag: Math.PI,
                    burstImpulseGain: 1.5,
                    cavityCompressionScale: 1.0),

                LocomotionArchetype.BilateralRowing => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.BilateralRowing,
                    baseFrequency: 1.85,
                    powerStrokeDutyCycle: 0.42,
                    recoveryDragMultiplier: 0.18,
                    jetThrustMultiplier: 0.0,
                    tailAmplitudeGrowth: 0.8,
                    totalLongitudinalPhaseLag: Math.PI / 2.0,
                    contralateralPhaseLag: 0.0,
                    burstImpulseGain: 2.2,
                    cavityCompressionScale: 1.5),

                LocomotionArchetype.AmoeboidPeristalticWave => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.AmoeboidPeristalticWave,
                    baseFrequency: 0.65,
                    powerStrokeDutyCycle: 0.50,
                    recoveryDragMultiplier: 0.45,
                    jetThrustMultiplier: 0.0,
                    tailAmplitudeGrowth: 0.0,
                    totalLongitudinalPhaseLag: Math.PI,
                    contralateralPhaseLag: 0.0,
                    burstImpulseGain: 1.0,
                    cavityCompressionScale: 0.0),

                _ => new ArchetypeKinematicParams(
                    archetype: LocomotionArchetype.CarangiformFlap,
                    baseFrequency: 1.5,
                    powerStrokeDutyCycle: 0.45,
                    recoveryDragMultiplier: 0.25,
                    jetThrustMultiplier: 1.0,
                    tailAmplitudeGrowth: 1.0,
                    totalLongitudinalPhaseLag: Math.PI,
                    contralateralPhaseLag: Math.PI,
                    burstImpulseGain: 1.0,
                    cavityCompressionScale: 1.0)
            };
        }
    }
}

/*
 * Describes a creature body as lists of joints, bones, muscles and sensor organs, together with
 * appearance settings and two flags. It can copy the body, validate it and scale it uniformly.
 * Bones and muscles name their joints by position in Joints, so the order of that list matters and
 * every index has to stay in range when the lists are edited. Clear and ScaleMorphology reset
 * CachedLimbDetector whenever the geometry changes, while Clone passes the same reference on. Each
 * static factory builds one preset body in which joint 0 is labelled as the mouth and is the only
 * joint given a true third argument.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evolution.Organism;
using Evolution.Physics2D;

namespace Evolution.Template
{
    /// <summary>
    /// Template morfológico de uma criatura:
    /// articulações, ossos, músculos e órgãos sensoriais posicionados no espaço relativo.
    /// </summary>
    public sealed class CreatureTemplate
    {
        /// <summary>
        /// These two flags and the cache below carry no JsonPropertyName, unlike the fields that
        /// follow. Their JSON names therefore come from the serializer options instead of a fixed
        /// key.
        /// </summary>
        public bool AddToNativePool { get; set; }

        public bool IsHallOfFame { get; set; }

        /// <summary>
        /// Held as a plain object and set back to null by Clear and ScaleMorphology, so it is
        /// discarded whenever the joints are removed or moved.
        /// </summary>
        public object CachedLimbDetector { get; set; }

        [JsonPropertyName("creatureName")]
        public string Name { get; set; } = "Nova Criatura";

        /// <summary>
        /// Kept as a hex string; nothing in this class parses or checks it.
        /// </summary>
        [JsonPropertyName("customColor")]
        public string CustomColorHex { get; set; } = "#00FFFF"; // Cyan por padrão

        [JsonPropertyName("enableCilia")]
        public bool EnableCilia { get; set; } = true;

        [JsonPropertyName("ciliaDensity")]
        public double CiliaDensity { get; set; } = 1.0;

        [JsonPropertyName("muscleStrengthMultiplier")]
        public double MuscleStrengthMultiplier { get; set; } = 1.0;

        /// <summary>
        /// A get-only list: the factories' collection initializers and other callers add to this
        /// one instance instead of replacing it. Bones, muscles and sensors refer to its entries by
        /// index.
        /// </summary>
        [JsonPropertyName("joints")]
        public List<TemplateJoint> Joints { get; } = new();

        [JsonPropertyName("bones")]
        public List<TemplateBone> Bones { get; } = new();

        [JsonPropertyName("muscles")]
        public List<TemplateMuscle> Muscles { get; } = new();

        [JsonPropertyName("sensors")]
        public List<TemplateSensor> Sensors { get; } = new();

        public CreatureTemplate()
        {
        }

        /// <summary>
        /// Sets only the name; all other settings keep their initializer defaults.
        /// </summary>
        public CreatureTemplate(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Empties the four part lists but keeps the name, colour, cilia, strength settings and
        /// both flags.
        /// </summary>
        public void Clear()
        {
            Joints.Clear();
            Bones.Clear();
            Muscles.Clear();
            Sensors.Clear();
            CachedLimbDetector = null;
        }

        /// <summary>
        /// Valida se há pelo menos uma boca e se cada boca está ligada a algum osso.
        /// </summary>
        public bool IsValid()
        {
            // A body needs at least two joints and one bone. For example, a single joint, or two
            // joints with no bone, is rejected before any mouth is counted.
            if (Joints.Count < 2 || Bones.Count < 1)
            {
                return false;
            }

            int mouthCount = 0;
            for (int i = 0; i < Joints.Count; i++)
            {
                // Each mouth joint i has to be an endpoint of at least one bone, so a single
                // unconnected mouth fails the whole template. For the fish, joint 0 passes this
                // check through bone (0, 1). Exists runs right away inside the loop, so the lambda
                // reads the current i.
                if (Joints[i].HasMouth)
                {
                    // Exige-se apenas que a boca esteja ligada a algum osso.
                    if (!Bones.Exists(b => b.JointAIndex == i || b.JointBIndex == i))
                    {
                        return false;
                    }

                    mouthCount++;
                }
            }

            // A template with zero mouths fails even when every bone is connected.
            return mouthCount >= 1;
        }

        /// <summary>
        /// Cria uma cópia profunda do modelo.
        /// </summary>
        public CreatureTemplate Clone()
        {
            // Scalar settings are copied by value. CachedLimbDetector receives the same reference,
            // so both templates share one cached object until either one clears it.
            CreatureTemplate clone = new(Name)
            {
                CustomColorHex = CustomColorHex,
                EnableCilia = EnableCilia,
                CiliaDensity = CiliaDensity,
                MuscleStrengthMultiplier = MuscleStrengthMultiplier,
                AddToNativePool = AddToNativePool,
                IsHallOfFame = IsHallOfFame,
                CachedLimbDetector = CachedLimbDetector
            };

            // The clone has its own lists and fills them in the same order, so the joint indexes
            // stored in bones, muscles and sensors still point at matching entries.
            foreach (var j in Joints)
            {
                clone.Joints.Add(j.Clone());
            }

            foreach (var b in Bones)
            {
                clone.Bones.Add(b.Clone());
            }

            foreach (var m in Muscles)
            {
                clone.Muscles.Add(m.Clone());
            }

            foreach (var s in Sensors)
            {
                clone.Sensors.Add(s.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Escala posições dos joints e dimensões dos sensores pelo fator.
        /// </summary>
        public void ScaleMorphology(double factor)
        {
            // A factor at or below 0.01, which includes zero and negative values, returns at once.
            // So does any factor within 0.0001 of 1. In both cases the template and its cache stay
            // as they were.
            if (factor <= 0.01 || Math.Abs(factor - 1.0) < 0.0001)
            {
                return;
            }

            // Joint positions are about to change, so the cached detector is dropped first.
            CachedLimbDetector = null;

            // Only joint positions and sensor values change here; bones and muscles keep their
            // arguments. With factor 0.5, the fish's mouth joint (36, 0) moves to (18, 0).
            for (int i = 0; i < Joints.Count; i++)
            {
                // Escala das posições relativas dos joints em relação ao centro
                Joints[i].RelativePosition = new Vector2D(
                    Joints[i].RelativePosition.X * factor,
                    Joints[i].RelativePosition.Y * factor
                );
            }

            // After scaling, stalk length is held at 2.0 or more and eyeball radius at 1.5 or
            // more. With factor 0.5, a stalk of 5.0 becomes 2.5, but 3.0 becomes 2.0 instead of
            // 1.5; an eyeball of 3.2 becomes 1.6, and 2.8 becomes 1.5. Because of this, shrinking
            // and then growing by the inverse factor can leave different sizes, for example a
            // stalk of 3.0 that ends up as 4.0.
            for (int i = 0; i < Sensors.Count; i++)
            {
                // Escala dos parâmetros e do encaixe dos sensores
                Sensors[i].StalkLength = Math.Max(2.0, Sensors[i].StalkLength * factor);
                Sensors[i].EyeballRadius = Math.Max(1.5, Sensors[i].EyeballRadius * factor);
                // The socket offset has no floor, so it scales exactly in step with the joint
                // positions.
                Sensors[i].LocalSocketOffset = new Vector2D(
                    Sensors[i].LocalSocketOffset.X * factor,
                    Sensors[i].LocalSocketOffset.Y * factor
                );
            }
        }

        // =====================================================================
        // FÁBRICA DE MOLDES
        // =====================================================================

        /// <summary>
        /// Cria um peixe de recife.
        /// </summary>
        public static CreatureTemplate CreateFish()
        {
            // Seven joints with joint 0 at the front. The bones include the cross bones (1, 2) and
            // (5, 6), which close the triangles 0-1-2, 1-2-3 and 4-5-6. Every muscle connects two
            // joints that no bone joins directly; for example, (0, 3) spans bones 0-1 and 1-3.
            CreatureTemplate template = new("Peixe de Recife")
            {
                Joints =
                {
                    new TemplateJoint(new Vector2D(36, 0), 1.2, true, MouthType.Herbivore),       // 0: Boca
                    new TemplateJoint(new Vector2D(18, -9), 1.0, false, MouthType.Herbivore),     // 1: Direita Frontal
                    new TemplateJoint(new Vector2D(18, 9), 1.0, false, MouthType.Herbivore),      // 2: Esquerda Frontal
                    new TemplateJoint(new Vector2D(0, 0), 1.0, false, MouthType.Herbivore),       // 3: Medial
                    new TemplateJoint(new Vector2D(-21, 0), 0.8, false, MouthType.Herbivore),     // 4: Traseiro Proximal
                    new TemplateJoint(new Vector2D(-42, -12), 0.6, false, MouthType.Herbivore),   // 5: Cauda Superior
                    new TemplateJoint(new Vector2D(-42, 12), 0.6, false, MouthType.Herbivore)     // 6: Cauda Inferior
                },
                Bones =
                {
                    new TemplateBone(0, 1, 0.35),
                    new TemplateBone(0, 2, 0.35),
                    new TemplateBone(1, 3, 0.35),
                    new TemplateBone(2, 3, 0.35),
                    new TemplateBone(1, 2, 0.35),
                    new TemplateBone(3, 4, 0.35),
                    new TemplateBone(4, 5, 0.35),
                    new TemplateBone(4, 6, 0.35),
                    new TemplateBone(5, 6, 0.35)
                },
                Muscles =
                {
                    new TemplateMuscle(0, 3, 550.0, 8.0, 0.4),
                    new TemplateMuscle(1, 4, 580.0, 8.0, 0.45),
                    new TemplateMuscle(2, 4, 580.0, 8.0, 0.45),
                    new TemplateMuscle(3, 5, 620.0, 9.0, 0.5),
                    new TemplateMuscle(3, 6, 620.0, 9.0, 0.5)
                }
            };

            // Olhos frontais laterais
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.5, 5.0, 120.0, 140.0, 3, 0.35, 3.5,
                eyeballRadius: 3.2));
            // This matches the previous sensor except for the sign of the third argument. The
            // cilium pairs on joints 1/2 and 5/6 follow the same pattern.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.5, 5.0, 120.0, 140.0, 3, 0.35, 3.5,
                eyeballRadius: 3.2));

            // Cílios frontais nos joints 1 e 2
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 1, -1.2, 10.0, 90.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 2, 1.2, 10.0, 90.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 4.5));

            // Propulsores de cauda nos joints 5 e 6
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 5, -1.4, 12.0, 90.0, 180.0, 3, 0.45, 3.5, 1.2,
                eyeballRadius: 4.5));
            // Like its partner above, this tail sensor passes an extra positional argument, 1.2,
            // before eyeballRadius. The front cilia leave that parameter out and so take its
            // default value.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 6, 1.4, 12.0, 90.0, 180.0, 3, 0.45, 3.5, 1.2,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria uma serpente marinha de 6 segmentos.
        /// </summary>
        public static CreatureTemplate CreateSnake()
        {
            // Built with loops instead of literals, so changing count or len changes the body
            // length. count has to be at least 2 for IsValid to pass, and at least 3 for any
            // muscle to appear.
            CreatureTemplate template = new("Serpente Marinha");
            int count = 6;
            double len = 17.0;

            // Articulações dispostas em linha horizontal
            for (int i = 0; i < count; i++)
            {
                // Joints step back from x = count / 2 · len by len each time. With count 6 and len
                // 17 they sit at 51, 34, 17, 0, -17 and -34.
                double x = (count / 2.0 - i) * len;
                // i == 0 gives the true third argument only to the head joint, and every joint is
                // created as Carnivore.
                template.Joints.Add(new TemplateJoint(new Vector2D(x, 0), 1.0, i == 0, MouthType.Carnivore));
            }

            // Ossos sequenciais
            for (int i = 0; i < count - 1; i++)
            {
                // Bones chain neighbouring joints, (0, 1) through (4, 5): five bones for six
                // joints.
                template.Bones.Add(new TemplateBone(i, i + 1, 0.35));
            }

            // Músculos oscilantes em cada par de ossos adjacentes
            for (int i = 0; i < count - 2; i++)
            {
                // Each muscle skips one joint and spans two consecutive bones: (0, 2), (1, 3), (2,
                // 4) and (3, 5).
                template.Muscles.Add(new TemplateMuscle(i, i + 2, 580.0, 8.0, 0.5));
            }

            // 2 Olhos no focinho (boca)
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.3, 4.0, 75.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 3.0));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.3, 4.0, 75.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 3.0));

            // 2 Antenas longas na boca
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, -0.65, 20.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, 0.65, 20.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria uma raia manta de 5 joints.
        /// </summary>
        public static CreatureTemplate CreateManta()
        {
            // Five joints arranged as a cross: a spine 0-1-2 along x, with wing joints 3 and 4 on
            // either side of joint 1. All four bones meet at joint 1. The muscles connect only the
            // bone ends, tying each wing to both the mouth and the tail, plus one muscle between
            // the two wings.
            CreatureTemplate template = new("Arraia Manta")
            {
                Joints =
                {
                    new TemplateJoint(new Vector2D(27, 0), 1.3, true, MouthType.Herbivore),    // 0: Boca frontal
                    new TemplateJoint(new Vector2D(0, 0), 1.1, false, MouthType.Herbivore),    // 1: Centro Dorsal
                    new TemplateJoint(new Vector2D(-27, 0), 0.8, false, MouthType.Herbivore),  // 2: Cauda
                    new TemplateJoint(new Vector2D(0, -39), 0.7, false, MouthType.Herbivore),  // 3: Asa Lateral Superior
                    new TemplateJoint(new Vector2D(0, 39), 0.7, false, MouthType.Herbivore)    // 4: Asa Lateral Inferior
                },
                Bones =
                {
                    new TemplateBone(0, 1, 0.35),
                    new TemplateBone(1, 2, 0.35),
                    new TemplateBone(1, 3, 0.35),
                    new TemplateBone(1, 4, 0.35)
                },
                Muscles =
                {
                    new TemplateMuscle(0, 3, 580.0, 8.0, 0.5),
                    new TemplateMuscle(0, 4, 580.0, 8.0, 0.5),
                    new TemplateMuscle(2, 3, 580.0, 8.0, 0.5),
                    new TemplateMuscle(2, 4, 580.0, 8.0, 0.5),
                    new TemplateMuscle(3, 4, 500.0, 7.0, 0.35)
                }
            };

            // Olhos frontais laterais
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.6, 6.0, 140.0, 120.0, 3, 0.35, 3.5,
                eyeballRadius: 3.5));
            // The eye pair and the wing cilium pair each differ only in the sign of the third
            // argument. No sensor is placed on joint 1 or joint 2.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.6, 6.0, 140.0, 120.0, 3, 0.35, 3.5,
                eyeballRadius: 3.5));

            // Propulsores das asas nos joints 3 e 4
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 3, -1.5, 13.0, 90.0, 180.0, 3, 0.4, 3.0,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 4, 1.5, 13.0, 90.0, 180.0, 3, 0.4, 3.0,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria uma medusa abissal de 6 joints.
        /// </summary>
        public static CreatureTemplate CreateJellyfish()
        {
            // Six joints form the closed ring 0-1-3-5-4-2-0 with no cross bones. The three muscles
            // cross the ring, pairing 1 with 2, 0 with 5, and 3 with 4.
            CreatureTemplate template = new("Medusa Abissal")
            {
                Joints =
                {
                    new TemplateJoint(new Vector2D(24, 0), 1.4, true, MouthType.Herbivore),      // 0: Boca
                    new TemplateJoint(new Vector2D(6, -24), 0.8, false, MouthType.Herbivore),    // 1: Ombro Superior Frontal
                    new TemplateJoint(new Vector2D(6, 24), 0.8, false, MouthType.Herbivore),     // 2: Ombro Inferior Frontal
                    new TemplateJoint(new Vector2D(-12, -15), 0.6, false, MouthType.Herbivore),  // 3: Ombro Superior Traseiro
                    new TemplateJoint(new Vector2D(-12, 15), 0.6, false, MouthType.Herbivore),   // 4: Ombro Inferior Traseiro
                    new TemplateJoint(new Vector2D(-36, 0), 0.5, false, MouthType.Herbivore)     // 5: Topo dorsal
                },
                Bones =
                {
                    new TemplateBone(0, 1, 0.35),
                    new TemplateBone(0, 2, 0.35),
                    new TemplateBone(1, 3, 0.35),
                    new TemplateBone(2, 4, 0.35),
                    new TemplateBone(3, 5, 0.35),
                    new TemplateBone(4, 5, 0.35)
                },
                Muscles =
                {
                    new TemplateMuscle(1, 2, 650.0, 9.0, 0.55),
                    new TemplateMuscle(0, 5, 600.0, 8.0, 0.5),
                    new TemplateMuscle(3, 4, 550.0, 8.0, 0.45)
                }
            };

            // Cílios nos joints 1 e 2
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 1, -1.3, 12.0, 90.0, 180.0, 3, 0.45, 3.0,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 2, 1.3, 12.0, 90.0, 180.0, 3, 0.45, 3.0,
                eyeballRadius: 4.5));

            // Cílios nos joints 3 e 4
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 3, -2.0, 14.0, 90.0, 180.0, 3, 0.45, 3.0, 1.0,
                eyeballRadius: 4.5));
            // The cilia on joints 3 and 4 pass 1.0 as the extra positional argument, which the
            // joint 1 and 2 cilia leave at its default. The single sensor on joint 5 below passes
            // 2.0 there and has no partner with the opposite sign.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 4, 2.0, 14.0, 90.0, 180.0, 3, 0.45, 3.0, 1.0,
                eyeballRadius: 4.5));

            // Propulsor dorsal no joint 5
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 5, 3.14, 17.0, 90.0, 180.0, 3, 0.5, 3.0, 2.0,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria uma enguia pelágica de 8 segmentos.
        /// </summary>
        public static CreatureTemplate CreateEel()
        {
            CreatureTemplate template = new("Enguia Pelágica");
            // Uses the same layout loops as CreateSnake with count 8 and len 13. Joints sit at x =
            // 52, 39, 26, 13, 0, -13, -26 and -39, joined by seven bones and six muscles, (0, 2)
            // through (5, 7).
            int count = 8;
            double len = 13.0;

            // Articulações dispostas em linha horizontal
            for (int i = 0; i < count; i++)
            {
                double x = (count / 2.0 - i) * len;
                // Compared with the snake, only the third TemplateJoint argument changes here, 0.9
                // instead of 1.0. Joint 0 is again the only one flagged, and every joint is
                // Carnivore.
                template.Joints.Add(new TemplateJoint(new Vector2D(x, 0), 0.9, i == 0, MouthType.Carnivore));
            }

            // Ossos sequenciais
            for (int i = 0; i < count - 1; i++)
            {
                template.Bones.Add(new TemplateBone(i, i + 1, 0.35));
            }

            // Músculos oscilantes em cada par de ossos adjacentes
            for (int i = 0; i < count - 2; i++)
            {
                template.Muscles.Add(new TemplateMuscle(i, i + 2, 600.0, 8.5, 0.52));
            }

            // Olhos e antenas na boca
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.25, 3.5, 65.0, 190.0, 3, 0.35, 3.5,
                eyeballRadius: 3.0));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.25, 3.5, 65.0, 190.0, 3, 0.35, 3.5,
                eyeballRadius: 3.0));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, -0.6, 18.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, 0.6, 18.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria uma trilobita bêntica de 6 joints.
        /// </summary>
        public static CreatureTemplate CreateTrilobite()
        {
            // The outer bones of the six joints form the ring 0-1-3-5-4-2-0, braced by the cross
            // bones (1, 2) and (3, 4). One muscle runs from mouth to tail, and two run diagonally,
            // (1, 4) and (2, 3), across the braced middle.
            CreatureTemplate template = new("Trilobita Bêntico")
            {
                Joints =
                {
                    new TemplateJoint(new Vector2D(24, 0), 1.5, true, MouthType.Herbivore),      // 0: Boca frontal
                    new TemplateJoint(new Vector2D(9, -21), 0.9, false, MouthType.Herbivore),    // 1: Joint Superior
                    new TemplateJoint(new Vector2D(9, 21), 0.9, false, MouthType.Herbivore),     // 2: Joint Inferior
                    new TemplateJoint(new Vector2D(-12, -18), 0.8, false, MouthType.Herbivore),  // 3: Traseiro Superior
                    new TemplateJoint(new Vector2D(-12, 18), 0.8, false, MouthType.Herbivore),   // 4: Traseiro Inferior
                    new TemplateJoint(new Vector2D(-30, 0), 0.7, false, MouthType.Herbivore)     // 5: Cauda Centro Traseiro
                },
                Bones =
                {
                    new TemplateBone(0, 1, 0.35),
                    new TemplateBone(0, 2, 0.35),
                    new TemplateBone(1, 3, 0.35),
                    new TemplateBone(2, 4, 0.35),
                    new TemplateBone(3, 5, 0.35),
                    new TemplateBone(4, 5, 0.35),
                    new TemplateBone(1, 2, 0.35),
                    new TemplateBone(3, 4, 0.35)
                },
                Muscles =
                {
                    new TemplateMuscle(0, 5, 580.0, 8.0, 0.4),
                    new TemplateMuscle(1, 4, 520.0, 7.5, 0.45),
                    new TemplateMuscle(2, 3, 520.0, 7.5, 0.45)
                }
            };

            // Olhos frontais
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.5, 4.5, 150.0, 110.0, 3, 0.35, 3.5,
                eyeballRadius: 3.8));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.5, 4.5, 150.0, 110.0, 3, 0.35, 3.5,
                eyeballRadius: 3.8));

            // Cílios nos joints 1 e 2
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 1, -1.5, 10.0, 90.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 4.5));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 2, 1.5, 10.0, 90.0, 180.0, 3, 0.35, 3.5,
                eyeballRadius: 4.5));

            // Cílios nos joints 3 e 4
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 3, -1.5, 10.0, 90.0, 180.0, 3, 0.35, 3.5, 0.8,
                eyeballRadius: 4.5));
            // The rear cilia on joints 3 and 4 pass 0.8 as the extra positional argument; the
            // front cilia on joints 1 and 2 keep its default.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Cilium, 4, 1.5, 10.0, 90.0, 180.0, 3, 0.35, 3.5, 0.8,
                eyeballRadius: 4.5));

            return template;
        }

        /// <summary>
        /// Cria um cefalópode pelágico predador de 6 joints.
        /// </summary>
        public static CreatureTemplate CreateCephalopod()
        {
            // This is the only preset that mixes mouth types: joint 0 is Carnivore and the rest
            // are Herbivore. The bones form a tree from joint 0 through joint 1 into two arms,
            // 1-2-4 and 1-3-5. The muscles connect the mouth to each arm's first joint, run along
            // (2, 4) and (3, 5), which are also bones, and connect the two tips.
            CreatureTemplate template = new("Cefalópode")
            {
                Joints =
                {
                    new TemplateJoint(new Vector2D(30, 0), 1.4, true, MouthType.Carnivore),     // 0: Boca Predadora
                    new TemplateJoint(new Vector2D(6, 0), 1.1, false, MouthType.Herbivore),     // 1: Cabeça
                    new TemplateJoint(new Vector2D(-18, -18), 0.7, false, MouthType.Herbivore), // 2: Apêndice Superior
                    new TemplateJoint(new Vector2D(-18, 18), 0.7, false, MouthType.Herbivore),  // 3: Apêndice Inferior
                    new TemplateJoint(new Vector2D(-42, -27), 0.5, false, MouthType.Herbivore), // 4: Ponta Superior
                    new TemplateJoint(new Vector2D(-42, 27), 0.5, false, MouthType.Herbivore)   // 5: Ponta Inferior
                },
                Bones =
                {
                    new TemplateBone(0, 1, 0.35),
                    new TemplateBone(1, 2, 0.35),
                    new TemplateBone(1, 3, 0.35),
                    new TemplateBone(2, 4, 0.35),
                    new TemplateBone(3, 5, 0.35)
                },
                Muscles =
                {
                    new TemplateMuscle(0, 2, 600.0, 8.5, 0.5),
                    new TemplateMuscle(0, 3, 600.0, 8.5, 0.5),
                    new TemplateMuscle(2, 4, 580.0, 8.0, 0.55),
                    new TemplateMuscle(3, 5, 580.0, 8.0, 0.55),
                    new TemplateMuscle(4, 5, 480.0, 7.0, 0.4)
                }
            };

            // Olhos frontais pelágicos
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, -0.4, 7.0, 90.0, 170.0, 3, 0.35, 3.5,
                eyeballRadius: 4.0));
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Eye, 0, 0.4, 7.0, 90.0, 170.0, 3, 0.35, 3.5,
                eyeballRadius: 4.0));

            // Antenas longas na boca
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, -0.75, 22.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));
            // Both antennas on joint 0 differ only in the sign of the third argument, as the eye
            // pair above does.
            template.Sensors.Add(new TemplateSensor(
                SensorOrganType.Antenna, 0, 0.75, 22.0, 90.0, 180.0, 4, 0.35, 3.5,
                eyeballRadius: 4.5));

            return template;
        }
    }
}

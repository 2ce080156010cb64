/*
 * Defines the JSON form of a saved creature collection and converts between it and
 * CreatureTemplate objects. A CreatureDatabaseDTO holds a version number and a list of
 * CreatureDataDTO entries. Each entry flattens a template's joints, bones, muscles and sensors
 * into plain lists with System.Text.Json property names. FromTemplate copies a template out,
 * turning enums into their names and vectors into X/Y pairs. ToTemplate rebuilds a template,
 * parsing those names back and filling zero sensor values with defaults or older field names.
 * Bones, muscles and sensors refer to joints by list position, so joint order carries meaning
 * through both conversions.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;

namespace Evolution.Template;

public sealed class CreatureDatabaseDTO
{
    /// <summary>
    /// The initializer value 5 applies to new objects and to JSON that lacks the property.
    /// </summary>
    [JsonPropertyName("version")] 
    public int Version { get; set; } = 5;
    
    [JsonPropertyName("templates")]
    public List<CreatureDataDTO> Templates { get; set; } = new();
}

public sealed class CreatureDataDTO
{
    [JsonPropertyName("name")] 
    public string Name { get; set; } = "Nova Espécie";
    
    [JsonPropertyName("customColorHex")]
    public string CustomColorHex { get; set; } = "#00FFFF";
    
    [JsonPropertyName("enableCilia")]
    public bool EnableCilia { get; set; } = true;
    
    [JsonPropertyName("ciliaDensity")]
    public double CiliaDensity { get; set; } = 1.0;
    
    [JsonPropertyName("muscleStrengthMultiplier")]
    public double MuscleStrengthMultiplier { get; set; } = 1.0;

    [JsonPropertyName("addToNativePool")]
    public bool AddToNativePool { get; set; } = false;

    [JsonPropertyName("joints")]
    public List<JointDataDTO> Joints { get; set; } = new();

    [JsonPropertyName("bones")]
    public List<BoneDataDTO> Bones { get; set; } = new();

    [JsonPropertyName("muscles")]
    public List<MuscleDataDTO> Muscles { get; set; } = new();

    [JsonPropertyName("sensors")]
    public List<SensorDataDTO> Sensors { get; set; } = new();

    //Converte a classe CreatureTemplate para um objeto serializável (DTO)
    public static CreatureDataDTO FromTemplate(CreatureTemplate template)
    {
        // Scalar settings are copied first; the lists are then appended in the template's own
        // order, so joint indices stored in bones, muscles and sensors still point at the same
        // joints.
        var dto = new CreatureDataDTO
        {
            Name = template.Name,
            CustomColorHex = template.CustomColorHex,
            EnableCilia = template.EnableCilia,
            CiliaDensity = template.CiliaDensity,
            MuscleStrengthMultiplier = template.MuscleStrengthMultiplier,
            AddToNativePool = template.AddToNativePool
        };

        foreach (var j in template.Joints)
        {
            // The mouth type is stored by enum member name, so renaming a member makes older files
            // load it as Herbivore through the fallback in ToTemplate.
            dto.Joints.Add(new JointDataDTO
            {
                X = j.RelativePosition.X,
                Y = j.RelativePosition.Y,
                Mass = j.Mass,
                HasMouth = j.HasMouth,
                MouthType = j.MouthType.ToString()
            });
        }

        foreach (var b in template.Bones)
        {
            dto.Bones.Add(new BoneDataDTO
            {
                JointAIndex = b.JointAIndex,
                JointBIndex = b.JointBIndex,
                Width = b.Width
            });
        }

        foreach (var m in template.Muscles)
        {
            dto.Muscles.Add(new MuscleDataDTO
            {
                JointAIndex = m.JointAIndex,
                JointBIndex = m.JointBIndex,
                Stiffness = m.Stiffness,
                Damping = m.Damping,
                Amplitude = m.Amplitude
            });
        }
        
        foreach (var s in template.Sensors)
        {
            // Only the current field names are written; LegacyAngle, Length and Scale stay 0 here,
            // so reloading this entry takes the first branch of each fallback whenever the stored
            // value is positive.
            dto.Sensors.Add(new SensorDataDTO
            {
                Type = s.Type.ToString(),
                JointIndex = s.AttachedJointIndex,
                OffsetX = s.LocalSocketOffset.X,
                OffsetY = s.LocalSocketOffset.Y,
                BaseAngle = s.BaseAngle,
                StalkLength = s.StalkLength,
                FOV = s.FOV,
                Range = s.Range,
                PupilOffsetAngle = s.PupilOffsetAngle,
                EyeballRadius = s.EyeballRadius,
                SegmentCount = s.SegmentCount,
                Amplitude = s.Amplitude,
                Frequency = s.Frequency,
                PhaseOffset = s.PhaseOffset,
                FlexuralStiffness = s.FlexuralStiffness,
                Sensitivity = s.Sensitivity
            });
        }

        return dto;
    }

    //Cria um CreatureTemplate real a partir do read-only DTO
    public CreatureTemplate ToTemplate()
    {
        // Name goes through the constructor, while the other settings are set by the initializer.
        var template = new CreatureTemplate(Name)
        {
            CustomColorHex = CustomColorHex,
            EnableCilia = EnableCilia,
            CiliaDensity = CiliaDensity,
            MuscleStrengthMultiplier = MuscleStrengthMultiplier,
            AddToNativePool = AddToNativePool
        };

        foreach (var j in Joints)
        {
            // Enum.TryParse fails on an unrecognized or null name, and that joint then gets
            // Herbivore.
            MouthType parsedMouthType = System.Enum.TryParse(j.MouthType, out MouthType mt) ? mt : MouthType.Herbivore;
            // Joint index values are not checked against this list here; they are copied as read.
            template.Joints.Add(new TemplateJoint(new Vector2D(j.X, j.Y), j.Mass, j.HasMouth, parsedMouthType));
        }

        foreach (var b in Bones)
        {
            template.Bones.Add(new TemplateBone(b.JointAIndex, b.JointBIndex, b.Width));
        }

        foreach (var m in Muscles)
        {
            template.Muscles.Add(new TemplateMuscle(m.JointAIndex, m.JointBIndex, m.Stiffness, m.Damping, m.Amplitude));
        }
        
        // An explicit "sensors": null in the JSON replaces the empty-list initializer, so this
        // check is needed to skip the loop in that case.
        if (Sensors != null)
        {
            foreach (var s in Sensors)
            {
                // An unrecognized type name becomes Eye. A base angle of exactly 0 counts as
                // absent, so it falls back to the "angle" value.
                SensorOrganType parsedType = System.Enum.TryParse(s.Type, out SensorOrganType t) ? t : SensorOrganType.Eye;
                
                // For backward compatibility
                double baseAngle = s.BaseAngle != 0 ? s.BaseAngle : s.LegacyAngle;
                // Example: an older entry with length 4, scale 5 and no stalkLength gives 4 * 5 =
                // 20; with no length either, it gives 16.0. Because SegmentCount has an
                // initializer of 3, the Length fallback for segments applies only when
                // "segmentCount" is present and is 0 or less.
                double stalkLength = s.StalkLength > 0 ? s.StalkLength : (s.Length > 0 ? s.Length * s.Scale : 16.0);
                int segmentCount = s.SegmentCount > 0 ? s.SegmentCount : (s.Length > 0 ? s.Length : 3);
                
                // Arguments are positional and must follow TemplateSensor's parameter order. Zero
                // or negative values are replaced with the same defaults as the property
                // initializers. PhaseOffset, the socket offset and PupilOffsetAngle pass through
                // unchanged, since 0 is accepted for them.
                template.Sensors.Add(new TemplateSensor(
                    parsedType, 
                    s.JointIndex, 
                    baseAngle, 
                    stalkLength,
                    s.FOV > 0 ? s.FOV : 90.0,
                    s.Range > 0 ? s.Range : 180.0,
                    segmentCount,
                    s.Amplitude > 0 ? s.Amplitude : 0.35,
                    s.Frequency > 0 ? s.Frequency : 3.5,
                    s.PhaseOffset,
                    s.FlexuralStiffness > 0 ? s.FlexuralStiffness : 160.0,
                    s.Sensitivity > 0 ? s.Sensitivity : 1.0,                
                    new Vector2D(s.OffsetX, s.OffsetY),
                    s.PupilOffsetAngle,
                    s.EyeballRadius > 0 ? s.EyeballRadius : 4.5
                    ));
            }
        }

        return template;
    }
}

/// <summary>
/// Holds one joint's position relative to the creature, its mass and its mouth settings.
/// </summary>
public sealed class JointDataDTO
{
    [JsonPropertyName("x")] public double X { get; set; }
    [JsonPropertyName("y")] public double Y { get; set; }
    [JsonPropertyName("mass")] public double Mass { get; set; } = 1.0;
    [JsonPropertyName("hasMouth")] public bool HasMouth { get; set; }
    [JsonPropertyName("mouthType")] public string MouthType { get; set; } = "Herbivore";
}

/// <summary>
/// JointAIndex and JointBIndex are positions in the creature's Joints list; the JSON names are
/// "jointA" and "jointB".
/// </summary>
public sealed class BoneDataDTO
{
    [JsonPropertyName("jointA")] public int JointAIndex { get; set; }
    [JsonPropertyName("jointB")] public int JointBIndex { get; set; }
    [JsonPropertyName("width")] public double Width { get; set; } = 0.35;
}

/// <summary>
/// Uses the same joint-index convention as bones, with spring and oscillation values defaulting to
/// 600, 8 and 0.75.
/// </summary>
public sealed class MuscleDataDTO
{
    [JsonPropertyName("jointA")] public int JointAIndex { get; set; }
    [JsonPropertyName("jointB")] public int JointBIndex { get; set; }
    [JsonPropertyName("stiffness")] public double Stiffness { get; set; } = 600.0;
    [JsonPropertyName("damping")] public double Damping { get; set; } = 8.0;
    [JsonPropertyName("amplitude")] public double Amplitude { get; set; } = 0.75;
}

/// <summary>
/// Holds the settings for every sensor type in one shape, plus older fields that are read only as
/// fallbacks in ToTemplate.
/// </summary>
public sealed class SensorDataDTO
{
    [JsonPropertyName("jointIndex")] public int JointIndex { get; set; }

    [JsonPropertyName("type")] public string Type { get; set; } = "Eye";

    [JsonPropertyName("offsetX")] public double OffsetX { get; set; }
    [JsonPropertyName("offsetY")] public double OffsetY { get; set; }
    
    [JsonPropertyName("baseAngle")] public double BaseAngle { get; set; }
    
    // For backward compatibility
    [JsonPropertyName("angle")] public double LegacyAngle { get; set; }

    [JsonPropertyName("stalkLength")] public double StalkLength { get; set; }

    /// <summary>
    /// These initializer defaults match the fallback values in ToTemplate, so a missing property
    /// and a zero value produce the same template.
    /// </summary>
    [JsonPropertyName("fov")] public double FOV { get; set; } = 90.0;
    [JsonPropertyName("range")] public double Range { get; set; } = 180.0;

    [JsonPropertyName("pupilOffsetAngle")] public double PupilOffsetAngle { get; set; }
    [JsonPropertyName("eyeballRadius")] public double EyeballRadius { get; set; } = 4.5;
    
    [JsonPropertyName("segmentCount")] public int SegmentCount { get; set; } = 3;

    // For backward compatibility
    [JsonPropertyName("length")] public int Length { get; set; }
    /// <summary>
    /// Multiplied by Length to give the stalk length when stalkLength is missing or 0.
    /// </summary>
    [JsonPropertyName("scale")] public double Scale { get; set; }

    [JsonPropertyName("amplitude")] public double Amplitude { get; set; } = 0.35;
    [JsonPropertyName("frequency")] public double Frequency { get; set; } = 3.5;
    [JsonPropertyName("phaseOffset")] public double PhaseOffset { get; set; }
    [JsonPropertyName("flexuralStiffness")] public double FlexuralStiffness { get; set; } = 160.0;
    [JsonPropertyName("sensitivity")] public double Sensitivity { get; set; } = 1.0;
}

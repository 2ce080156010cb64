#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable IL2026, IL3050

namespace Evolution.Config
{
    using System;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using MuscleDataDTO = Evolution.Template.MuscleDataDTO;
    using CreatureDatabaseDTO = Evolution.Template.CreatureDatabaseDTO;
    using CreatureDataDTO = Evolution.Template.CreatureDataDTO;
    using JointDataDTO = Evolution.Template.JointDataDTO;
    using BoneDataDTO = Evolution.Template.BoneDataDTO;
    using SensorDataDTO = Evolution.Template.SensorDataDTO;
    using SessionSaveDTO = Evolution.Ecosystem.SessionSaveDTO;
    using CreatureAgentSaveDTO = Evolution.Ecosystem.CreatureAgentSaveDTO;
    using NeatGenomeSaveDTO = Evolution.Ecosystem.NeatGenomeSaveDTO;
    using NeatNodeGeneSaveDTO = Evolution.Ecosystem.NeatNodeGeneSaveDTO;
    using NeatConnectionGeneSaveDTO = Evolution.Ecosystem.NeatConnectionGeneSaveDTO;
    using CPGGenomeSaveDTO = Evolution.Ecosystem.CPGGenomeSaveDTO;
    using CPGGeneSaveDTO = Evolution.Ecosystem.CPGGeneSaveDTO;
    using FoodPelletSaveDTO = Evolution.Ecosystem.FoodPelletSaveDTO;
    using GenerationRecordSaveDTO = Evolution.Ecosystem.GenerationRecordSaveDTO;
    using PhylogenyRecordSaveDTO = Evolution.Ecosystem.PhylogenyRecordSaveDTO;
    using HallOfFameSaveDTO = Evolution.Ecosystem.HallOfFameSaveDTO;
    using QDNicheCellSaveDTO = Evolution.Ecosystem.QDNicheCellSaveDTO;
    using GenomeTopologyExportDTO = Evolution.NeuralMotor.GenomeTopologyExportDTO;
    using NodeExportDTO = Evolution.NeuralMotor.NodeExportDTO;
    using ConnectionExportDTO = Evolution.NeuralMotor.ConnectionExportDTO;
    using CpgMuscleExportDTO = Evolution.NeuralMotor.CpgMuscleExportDTO;
    using CpgExportDTO = Evolution.NeuralMotor.CpgExportDTO;

    public partial class EvolutionJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Returns the property metadata for MuscleDataDTO with a fixed slot per property, so a
        /// property's index here is its position in the metadata. The CLR and JSON names differ for
        /// the joint indices: JointAIndex reads and writes as "jointA" and JointBIndex as "jointB".
        /// Converter is null in every entry, so each value's converter is resolved from the options
        /// passed in.
        /// </summary>
        private static JsonPropertyInfo[] MuscleDataDTOPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of entries filled below. Adding a property
            // means growing this array and adding a matching write in the serialize handler.
            var properties = new JsonPropertyInfo[5];

            // IgnoreCondition and NumberHandling are left at their defaults, so this property
            // takes no per-property override. Only the options' global settings apply.
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MuscleDataDTO),
                Converter = null,
                Getter = static obj => ((MuscleDataDTO)obj).JointAIndex,
                Setter = static (obj, value) => ((MuscleDataDTO)obj).JointAIndex = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "JointAIndex",
                JsonPropertyName = "jointA"
            };
            // Binds the descriptor to these options, which is how the null converter becomes a
            // concrete int converter.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MuscleDataDTO),
                Converter = null,
                Getter = static obj => ((MuscleDataDTO)obj).JointBIndex,
                Setter = static (obj, value) => ((MuscleDataDTO)obj).JointBIndex = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "JointBIndex",
                JsonPropertyName = "jointB"
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            // Stiffness, Damping and Amplitude are doubles, so unlike the two joint indices they
            // can hold fractional values.
            var info2 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MuscleDataDTO),
                Converter = null,
                Getter = static obj => ((MuscleDataDTO)obj).Stiffness,
                Setter = static (obj, value) => ((MuscleDataDTO)obj).Stiffness = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Stiffness",
                JsonPropertyName = "stiffness"
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            var info3 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MuscleDataDTO),
                Converter = null,
                Getter = static obj => ((MuscleDataDTO)obj).Damping,
                Setter = static (obj, value) => ((MuscleDataDTO)obj).Damping = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Damping",
                JsonPropertyName = "damping"
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<double>(options, info3);

            var info4 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MuscleDataDTO),
                Converter = null,
                Getter = static obj => ((MuscleDataDTO)obj).Amplitude,
                Setter = static (obj, value) => ((MuscleDataDTO)obj).Amplitude = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Amplitude",
                JsonPropertyName = "amplitude"
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            return properties;
        }

        /// <summary>
        /// Fast path that bypasses the per-property metadata and writes the object field by field.
        /// For example, JointAIndex 2, JointBIndex 5, Stiffness 1.5, Damping 0.1 and Amplitude 3
        /// produce {"jointA":2,"jointB":5,"stiffness":1.5,"damping":0.1,"amplitude":3}.
        /// </summary>
        private void MuscleDataDTOSerializeHandler(Utf8JsonWriter writer, MuscleDataDTO? value)
        {
            // A null reference becomes a JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteNumber(PropName_jointA, value.JointAIndex);
            writer.WriteNumber(PropName_jointB, value.JointBIndex);
            // Utf8JsonWriter rejects NaN and infinities for double values with an
            // ArgumentException. A non-finite Stiffness, Damping or Amplitude therefore fails
            // serialization here.
            writer.WriteNumber(PropName_stiffness, value.Stiffness);
            writer.WriteNumber(PropName_damping, value.Damping);
            writer.WriteNumber(PropName_amplitude, value.Amplitude);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Fetched on first access and cached in the backing field by ??=. GetTypeInfo goes through
        /// the options' resolver, so a customised resolver decides what is returned, and the cast
        /// assumes it is typed for SensorDataDTO.
        /// </summary>
        public JsonTypeInfo<SensorDataDTO> SensorDataDTO
        {
            get => _SensorDataDTO ??= (JsonTypeInfo<SensorDataDTO>)Options.GetTypeInfo(typeof(SensorDataDTO));
        }

        private JsonTypeInfo<SensorDataDTO> Create_SensorDataDTO(JsonSerializerOptions options)
        {
            // If the options register a custom converter for SensorDataDTO, that converter's
            // metadata is used as is. The object metadata below is built only otherwise.
            if (!TryGetTypeInfoForRuntimeCustomConverter<SensorDataDTO>(options, out JsonTypeInfo<SensorDataDTO> jsonTypeInfo))
            {
                // Objects are created through the parameterless constructor. Property metadata is
                // produced lazily by the initializer delegate, and SensorDataDTOSerializeHandler
                // serves as the direct write path.
                var objectInfo = new JsonObjectInfoValues<SensorDataDTO>
                {
                    ObjectCreator = () => new SensorDataDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SensorDataDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = SensorDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<SensorDataDTO>(options, objectInfo);
                // Type-level number handling is left at its default, so only the options' setting
                // applies.
                jsonTypeInfo.NumberHandling = default;
            }
            // Set on both branches, so even converter-backed metadata records this context as the
            // resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

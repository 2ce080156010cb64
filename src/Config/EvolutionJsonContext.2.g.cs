#pragma warning disable 219, 162

namespace Evolution.Config
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::Evolution.Ecosystem;
    using global::Evolution.NeuralMotor;
    using global::Evolution.Template;

    public partial class EvolutionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void SessionSaveDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Evolution.Ecosystem.SessionSaveDTO value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_version, value.Version);
            writer.WriteString(PropName_savedAt, value.SavedAt);
            writer.WriteNumber(PropName_tickCount, value.TickCount);
            writer.WriteNumber(PropName_simulationTime, value.SimulationTime);
            writer.WriteNumber(PropName_currentGeneration, value.CurrentGeneration);
            writer.WriteNumber(PropName_epochTimer, value.EpochTimer);
            writer.WriteNumber(PropName_epochDurationSeconds, value.EpochDurationSeconds);
            writer.WriteNumber(PropName_totalEpochsCompleted, value.TotalEpochsCompleted);
            writer.WriteNumber(PropName_totalBirths, value.TotalBirths);
            writer.WriteNumber(PropName_totalDeaths, value.TotalDeaths);
            writer.WriteNumber(PropName_totalPredationEvents, value.TotalPredationEvents);
            writer.WriteNumber(PropName_worldWidth, value.WorldWidth);
            writer.WriteNumber(PropName_worldHeight, value.WorldHeight);
            writer.WriteString(PropName_worldSizePreset, value.WorldSizePreset);
            writer.WritePropertyName(PropName_activeTemplate);
            CreatureDataDTOSerializeHandler(writer, value.ActiveTemplate);
            writer.WritePropertyName(PropName_creatures);
            ListCreatureAgentSaveDTOSerializeHandler(writer, value.Creatures);
            writer.WritePropertyName(PropName_foodPellets);
            ListFoodPelletSaveDTOSerializeHandler(writer, value.FoodPellets);
            writer.WritePropertyName(PropName_history);
            ListGenerationRecordSaveDTOSerializeHandler(writer, value.History);
            writer.WritePropertyName(PropName_phylogenyRecords);
            ListPhylogenyRecordSaveDTOSerializeHandler(writer, value.PhylogenyRecords);
            writer.WritePropertyName(PropName_hallOfFame);
            ListHallOfFameSaveDTOSerializeHandler(writer, value.HallOfFame);
            writer.WritePropertyName(PropName_qdNiches);
            ListQDNicheCellSaveDTOSerializeHandler(writer, value.QDNiches);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract for global::Evolution.NeuralMotor.ConnectionExportDTO.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.ConnectionExportDTO> ConnectionExportDTO
        {
            get => _ConnectionExportDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.ConnectionExportDTO>)Options.GetTypeInfo(typeof(global::Evolution.NeuralMotor.ConnectionExportDTO));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.ConnectionExportDTO> Create_ConnectionExportDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Evolution.NeuralMotor.ConnectionExportDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.ConnectionExportDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Evolution.NeuralMotor.ConnectionExportDTO>
                {
                    ObjectCreator = static () => new global::Evolution.NeuralMotor.ConnectionExportDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ConnectionExportDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = ConnectionExportDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Evolution.NeuralMotor.ConnectionExportDTO>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ConnectionExportDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var propertyInfos = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).InnovationNumber,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).InnovationNumber = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InnovationNumber",
                JsonPropertyName = "innovationNumber"
            };

            propertyInfos[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).InNodeId,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).InNodeId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InNodeId",
                JsonPropertyName = "inNodeId"
            };

            propertyInfos[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).OutNodeId,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).OutNodeId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OutNodeId",
                JsonPropertyName = "outNodeId"
            };

            propertyInfos[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).Weight,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).Weight = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Weight",
                JsonPropertyName = "weight"
            };

            propertyInfos[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).Enabled,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };

            propertyInfos[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).IsRecurrent,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).IsRecurrent = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsRecurrent",
                JsonPropertyName = "isRecurrent"
            };

            propertyInfos[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.ConnectionExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).PlasticityCoefficient,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.ConnectionExportDTO)obj).PlasticityCoefficient = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PlasticityCoefficient",
                JsonPropertyName = "plasticityCoefficient"
            };

            propertyInfos[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            return propertyInfos;
        }

        private void ConnectionExportDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Evolution.NeuralMotor.ConnectionExportDTO value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_innovationNumber, value.InnovationNumber);
            writer.WriteNumber(PropName_inNodeId, value.InNodeId);
            writer.WriteNumber(PropName_outNodeId, value.OutNodeId);
            writer.WriteNumber(PropName_weight, value.Weight);
            writer.WriteBoolean(PropName_enabled, value.Enabled);
            writer.WriteBoolean(PropName_isRecurrent, value.IsRecurrent);
            writer.WriteNumber(PropName_plasticityCoefficient, value.PlasticityCoefficient);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract for global::Evolution.NeuralMotor.CpgExportDTO.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgExportDTO> CpgExportDTO
        {
            get => _CpgExportDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgExportDTO>)Options.GetTypeInfo(typeof(global::Evolution.NeuralMotor.CpgExportDTO));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgExportDTO> Create_CpgExportDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Evolution.NeuralMotor.CpgExportDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgExportDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Evolution.NeuralMotor.CpgExportDTO>
                {
                    ObjectCreator = static () => new global::Evolution.NeuralMotor.CpgExportDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CpgExportDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = CpgExportDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Evolution.NeuralMotor.CpgExportDTO>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CpgExportDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var propertyInfos = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.CpgExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).MuscleCount,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).MuscleCount = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MuscleCount",
                JsonPropertyName = "muscleCount"
            };

            propertyInfos[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.CpgExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).DisplayIntensity,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).DisplayIntensity = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DisplayIntensity",
                JsonPropertyName = "displayIntensity"
            };

            propertyInfos[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.NeuralMotor.CpgExportDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).Muscles,
                Setter = static (obj, value) => ((global::Evolution.NeuralMotor.CpgExportDTO)obj).Muscles = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Muscles",
                JsonPropertyName = "muscles"
            };

            propertyInfos[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            return propertyInfos;
        }

        private void CpgExportDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Evolution.NeuralMotor.CpgExportDTO value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_muscleCount, value.MuscleCount);
            writer.WriteNumber(PropName_displayIntensity, value.DisplayIntensity);
            writer.WritePropertyName(PropName_muscles);
            ListCpgMuscleExportDTOSerializeHandler(writer, value.Muscles);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract for global::Evolution.NeuralMotor.CpgMuscleExportDTO.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgMuscleExportDTO> CpgMuscleExportDTO
        {
            get => _CpgMuscleExportDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgMuscleExportDTO>)Options.GetTypeInfo(typeof(global::Evolution.NeuralMotor.CpgMuscleExportDTO));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgMuscleExportDTO> Create_CpgMuscleExportDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Evolution.NeuralMotor.CpgMuscleExportDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.NeuralMotor.CpgMuscleExportDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Evolution.NeuralMotor.CpgMuscleExportDTO>
                {
                    ObjectCreator = static () => new global::Evolution.NeuralMotor.CpgMuscleExportDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CpgMuscleExportDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = CpgMuscleExportDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Evolution.NeuralMotor.CpgMuscleExportDTO>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

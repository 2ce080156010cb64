namespace Evolution.Config
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public partial class EvolutionJsonContext : JsonSerializerContext
    {
        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>> Create_ListCpgMuscleExportDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>(),
                    SerializeHandler = ListCpgMuscleExportDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>, global::Evolution.NeuralMotor.CpgMuscleExportDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListCpgMuscleExportDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                CpgMuscleExportDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.NeuralMotor.NodeExportDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>> ListNodeExportDTO => _ListNodeExportDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>> Create_ListNodeExportDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>(),
                    SerializeHandler = ListNodeExportDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>, global::Evolution.NeuralMotor.NodeExportDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListNodeExportDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                NodeExportDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.Template.BoneDataDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>> ListBoneDataDTO => _ListBoneDataDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>> Create_ListBoneDataDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>(),
                    SerializeHandler = ListBoneDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>, global::Evolution.Template.BoneDataDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListBoneDataDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                BoneDataDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.Template.CreatureDataDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>> ListCreatureDataDTO => _ListCreatureDataDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>> Create_ListCreatureDataDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>(),
                    SerializeHandler = ListCreatureDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>, global::Evolution.Template.CreatureDataDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListCreatureDataDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                CreatureDataDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.Template.JointDataDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>> ListJointDataDTO => _ListJointDataDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>> Create_ListJointDataDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>(),
                    SerializeHandler = ListJointDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>, global::Evolution.Template.JointDataDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListJointDataDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                JointDataDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.Template.MuscleDataDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>> ListMuscleDataDTO => _ListMuscleDataDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>> Create_ListMuscleDataDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>(),
                    SerializeHandler = ListMuscleDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>, global::Evolution.Template.MuscleDataDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListMuscleDataDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                MuscleDataDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Collections.Generic.List&lt;Evolution.Template.SensorDataDTO&gt;'.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>> ListSensorDataDTO => _ListSensorDataDTO ??= (JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>));

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>> Create_ListSensorDataDTO(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>(),
                    SerializeHandler = ListSensorDataDTOSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>, global::Evolution.Template.SensorDataDTO>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListSensorDataDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                SensorDataDTOSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.DateTime'.
        /// </summary>
        public JsonTypeInfo<global::System.DateTime> DateTime => _DateTime ??= (JsonTypeInfo<global::System.DateTime>)Options.GetTypeInfo(typeof(global::System.DateTime));

        private JsonTypeInfo<global::System.DateTime> Create_DateTime(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTime>(options, out JsonTypeInfo<global::System.DateTime> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTime>(options, JsonMetadataServices.DateTimeConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.Int32'.
        /// </summary>
        public JsonTypeInfo<global::System.Int32> Int32 => _Int32 ??= (JsonTypeInfo<global::System.Int32>)Options.GetTypeInfo(typeof(global::System.Int32));

        private JsonTypeInfo<global::System.Int32> Create_Int32(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Int32>(options, out JsonTypeInfo<global::System.Int32> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Int32>(options, JsonMetadataServices.Int32Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// The cached JsonTypeInfo for the type 'System.String'.
        /// </summary>
        public JsonTypeInfo<global::System.String> String => _String ??= (JsonTypeInfo<global::System.String>)Options.GetTypeInfo(typeof(global::System.String));

        private JsonTypeInfo<global::System.String> Create_String(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.String>(options, out JsonTypeInfo<global::System.String> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.String>(options, JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <inheritdoc/>
        protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="EvolutionJsonContext" /> class.
        /// </summary>
        public EvolutionJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvolutionJsonContext" /> class
        /// with a specified <see cref="JsonSerializerOptions" />.
        /// </summary>
        public EvolutionJsonContext(JsonSerializerOptions options) : base(options)
        {
        }
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            JsonConverter converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static JsonConverter GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
        {
            IList<JsonConverter> converters = options.Converters;
            for (int i = 0; i < converters.Count; i++)
            {
                JsonConverter converter = converters[i];
                if (converter != null && converter.CanConvert(type))
                {
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }
            
            if (converter is JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                if (converter is null || converter is JsonConverterFactory)
                {
                    throw new InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        /// <inheritdoc/>
        public override JsonTypeInfo GetTypeInfo(Type type)
        {
            Options.TryGetTypeInfo(type, out JsonTypeInfo typeInfo);
            return typeInfo;
        }
    }
}

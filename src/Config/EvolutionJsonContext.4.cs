/*
 * Describes to System.Text.Json how to read and write the saved form of NEAT genomes, their node
 * genes and phylogeny records without runtime reflection. The PropInit methods build one
 * JsonPropertyInfo per property, each pairing a C# property name with a camel-case JSON key and
 * typed getter and setter delegates. The SerializeHandler methods write the same values straight
 * to a Utf8JsonWriter in a fixed order, handing nested lists and the CPG object to their own
 * handlers. The Create_ methods join a PropInit method and a handler into a JsonTypeInfo unless
 * the options supply a converter for the type, and the public properties fetch that info through
 * the options once and cache it in a field.
 */
namespace Evolution.Config
{
    #nullable disable annotations

    /// <summary>
    /// Source generated implementation of <see cref="global::System.Text.Json.Serialization.JsonSerializerContext"/> for Evolution.Config.EvolutionJsonContext.
    /// </summary>
    public partial class EvolutionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns the property contract for NeatGenomeSaveDTO as eight descriptors in a fixed slot
        /// order: fitness, adjustedFitness, parentAId, parentBId, lineageId, nodes, connections,
        /// cpg. Each slot is built the same way: a JsonPropertyInfoValues record is filled in, then
        /// turned into a JsonPropertyInfo bound to the given options.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NeatGenomeSaveDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length must equal the number of slots filled below. Writing a ninth slot without
            // growing the array throws IndexOutOfRangeException, and a larger array leaves a null
            // entry.
            var props = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            // Converter, IgnoreCondition and NumberHandling are null on every property here, so
            // the options' own converter for double and their default ignore and number rules
            // apply.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Fitness,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Fitness = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Fitness",
                JsonPropertyName = "fitness"
            };
            // Binding to the options here gives the descriptor access to the options' converters
            // and naming settings.
            props[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).AdjustedFitness,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).AdjustedFitness = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AdjustedFitness",
                JsonPropertyName = "adjustedFitness"
            };
            props[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info1);

            // ParentAId, ParentBId and LineageId are plain ints, so any value in the int range
            // round-trips as a JSON number.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).ParentAId,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).ParentAId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ParentAId",
                JsonPropertyName = "parentAId"
            };
            props[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).ParentBId,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).ParentBId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ParentBId",
                JsonPropertyName = "parentBId"
            };
            props[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).LineageId,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).LineageId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LineageId",
                JsonPropertyName = "lineageId"
            };
            props[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

            // For the Nodes list, the collection converter is taken from the options, and each
            // element uses the NeatNodeGeneSaveDTO contract defined further down.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Nodes,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Nodes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Nodes",
                JsonPropertyName = "nodes"
            };
            props[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>>(options, info5);

            // Connections follows the same pattern as Nodes, but with NeatConnectionGeneSaveDTO
            // elements.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatConnectionGeneSaveDTO>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Connections,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).Connections = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Connections",
                JsonPropertyName = "connections"
            };
            props[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatConnectionGeneSaveDTO>>(options, info6);

            // CPG is a nested object, so its value is read and written through the
            // CPGGenomeSaveDTO contract rather than as a number.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Evolution.Ecosystem.CPGGenomeSaveDTO>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).CPG,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatGenomeSaveDTO)obj).CPG = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CPG",
                JsonPropertyName = "cpg"
            };
            props[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Evolution.Ecosystem.CPGGenomeSaveDTO>(options, info7);

            // The array is returned with all eight slots filled in the same order as the JSON
            // contract.
            return props;
        }

        /// <summary>
        /// Writes a NeatGenomeSaveDTO directly, without going through the property descriptors. The
        /// keys and their order must stay in step with NeatGenomeSaveDTOPropInit, or written JSON
        /// and read JSON would disagree. A null instance is written as the JSON literal null.
        /// </summary>
        private void NeatGenomeSaveDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Evolution.Ecosystem.NeatGenomeSaveDTO value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Each WriteNumber call writes the key and the numeric value as one property; a
            // Fitness of 1.5 becomes "fitness":1.5. The handler does not consult NumberHandling,
            // so a NaN or infinite double makes the writer throw.
            writer.WriteNumber(PropName_fitness, value.Fitness);
            writer.WriteNumber(PropName_adjustedFitness, value.AdjustedFitness);
            writer.WriteNumber(PropName_parentAId, value.ParentAId);
            writer.WriteNumber(PropName_parentBId, value.ParentBId);
            writer.WriteNumber(PropName_lineageId, value.LineageId);
            // The property name is written first and left open; the nested list handler then
            // writes the value that completes the property.
            writer.WritePropertyName(PropName_nodes);
            ListNeatNodeGeneSaveDTOSerializeHandler(writer, value.Nodes);
            writer.WritePropertyName(PropName_connections);
            // Connections are written in the same way as nodes, name first and then the list
            // handler's output.
            ListNeatConnectionGeneSaveDTOSerializeHandler(writer, value.Connections);
            writer.WritePropertyName(PropName_cpg);
            // The CPG object is written by its own handler as the last property.
            CPGGenomeSaveDTOSerializeHandler(writer, value.CPG);
            // Closes the object opened by WriteStartObject so that the writer's depth returns to
            // where it was on entry.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO> NeatNodeGeneSaveDTO
        {
            // On first access the type info is fetched from the options and cached in the field;
            // later reads return the cached instance. If two threads read it at the same time,
            // both may call GetTypeInfo, and the last assignment is kept. The cast assumes the
            // options return the typed info for NeatNodeGeneSaveDTO.
            get => _NeatNodeGeneSaveDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>)Options.GetTypeInfo(typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO));
        }

        /// <summary>
        /// Builds the contract for NeatNodeGeneSaveDTO. If the options register a custom converter
        /// for this type, the info for that converter is used and the object metadata below is
        /// skipped. Otherwise the info combines a parameterless creator, a property initializer
        /// that runs on demand and the direct serialize handler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO> Create_NeatNodeGeneSaveDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>()
                {
                    // Deserialization creates the instance with the parameterless constructor and
                    // then fills each property through the setters from
                    // NeatNodeGeneSaveDTOPropInit; no parameterized constructor is used.
                    ObjectCreator = static () => new global::Evolution.Ecosystem.NeatNodeGeneSaveDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NeatNodeGeneSaveDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = NeatNodeGeneSaveDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>(options, objectInfo);
                // A null NumberHandling sets no rule for the type, so the options' setting
                // applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Both branches mark this context as the resolver that produced the info, including
            // the branch that uses the custom converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns the five property descriptors of NeatNodeGeneSaveDTO in a fixed order: id, type,
        /// layer, activation, memoryDecay. Layer and MemoryDecay are doubles and the other three
        /// are ints.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NeatNodeGeneSaveDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Five slots, one for each descriptor filled below; this must grow together with any
            // new property.
            var props = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Id,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };
            props[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            // Type is held as an int, so it is stored as a JSON number, not as a name.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Type,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Type = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = "type"
            };
            props[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            // Layer is a double, so fractional values such as 0.5 are kept exactly as written by
            // the double converter.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Layer,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Layer = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Layer",
                JsonPropertyName = "layer"
            };
            props[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            // Activation is also an int and is written as a number.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Activation,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).Activation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Activation",
                JsonPropertyName = "activation"
            };
            props[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            // MemoryDecay is the last double; it fills the final slot, index 4.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO),
                Converter = null,
                Getter = static obj => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).MemoryDecay,
                Setter = static (obj, value) => ((global::Evolution.Ecosystem.NeatNodeGeneSaveDTO)obj).MemoryDecay = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MemoryDecay",
                JsonPropertyName = "memoryDecay"
            };
            props[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            return props;
        }

        /// <summary>
        /// Writes a node gene as a flat object with five numeric properties, in the same order as
        /// NeatNodeGeneSaveDTOPropInit. A null instance is written as the JSON literal null.
        /// </summary>
        private void NeatNodeGeneSaveDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Evolution.Ecosystem.NeatNodeGeneSaveDTO value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // For example, a node with Id 3, Type 1, Layer 0.5, Activation 2 and MemoryDecay 0.9
            // is written as {"id":3,"type":1,"layer":0.5,"activation":2,"memoryDecay":0.9}.
            writer.WriteNumber(PropName_id, value.Id);
            writer.WriteNumber(PropName_type, value.Type);
            // Layer and MemoryDecay are doubles, so a non-finite value makes the writer throw
            // here, because no number-handling rule is applied.
            writer.WriteNumber(PropName_layer, value.Layer);
            writer.WriteNumber(PropName_activation, value.Activation);
            writer.WriteNumber(PropName_memoryDecay, value.MemoryDecay);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO> PhylogenyRecordSaveDTO
        {
            // This cache works the same way as the NeatNodeGeneSaveDTO property: the first read
            // fetches the info through the options and later reads return the stored field.
            get => _PhylogenyRecordSaveDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO>)Options.GetTypeInfo(typeof(global::Evolution.Ecosystem.PhylogenyRecordSaveDTO));
        }

        /// <summary>
        /// Builds the contract for PhylogenyRecordSaveDTO in the same way as
        /// Create_NeatNodeGeneSaveDTO. A custom converter from the options takes precedence;
        /// otherwise the info uses the parameterless creator, PhylogenyRecordSaveDTOPropInit and
        /// PhylogenyRecordSaveDTOSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO> Create_PhylogenyRecordSaveDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO>()
                {
                    ObjectCreator = static () => new global::Evolution.Ecosystem.PhylogenyRecordSaveDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => PhylogenyRecordSaveDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = PhylogenyRecordSaveDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO>(options, objectInfo);
                // No number-handling rule is set for the type, so the options' setting applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // This context is recorded as the origin of the info on both paths before it is
            // returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

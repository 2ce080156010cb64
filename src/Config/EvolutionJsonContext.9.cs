/*
 * Describes how GenomeTopologyExportDTO and NodeExportDTO are read from and written to JSON with
 * System.Text.Json, using fixed metadata instead of reflection. GenomeTopologyExportDTOPropInit
 * builds one property descriptor per member, with a typed getter, an optional setter and a
 * camelCase JSON name. The metadata-driven serializer uses these descriptors for reading, and for
 * writing when the fast path is not used. GenomeTopologyExportDTOSerializeHandler is that fast
 * path: it writes the same fourteen members straight to a Utf8JsonWriter and hands nested lists
 * and the CPG object to their own handlers. NodeExportDTO is built lazily, and
 * Create_NodeExportDTO assembles its object metadata.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Evolution.Config;

public partial class EvolutionJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Returns the fourteen property descriptors in the order they should appear in JSON. Each
    /// descriptor pairs a CLR property name with its camelCase JSON name, so "CreatureId" is read
    /// and written as "creatureId". The options passed in are handed to every CreatePropertyInfo
    /// call, so the converters and naming the serializer uses come from that instance.
    /// </summary>
    private static JsonPropertyInfo[] GenomeTopologyExportDTOPropInit(JsonSerializerOptions options)
    {
        // The array size must match the number of descriptors filled below, indexes 0 to 13.
        // Adding a member means raising this size and adding a matching slot, or the last
        // assignment goes out of range.
        var properties = new JsonPropertyInfo[14];

        // The first descriptor sets the shared pattern for the rest. The getter and setter cast
        // the untyped object to the DTO. A null Converter, IgnoreCondition and NumberHandling mean
        // the defaults from the options apply.
        JsonPropertyInfoValues<int> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).CreatureId,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).CreatureId = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "CreatureId",
            JsonPropertyName = "creatureId"
        };
        // CreatePropertyInfo turns the plain values into a live JsonPropertyInfo bound to these
        // options; the slot index decides the member's position.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

        JsonPropertyInfoValues<string> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).BodyPlanBucket,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).BodyPlanBucket = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "BodyPlanBucket",
            JsonPropertyName = "bodyPlanBucket"
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

        JsonPropertyInfoValues<int> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Generation,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Generation = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Generation",
            JsonPropertyName = "generation"
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

        JsonPropertyInfoValues<int> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).LineageId,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).LineageId = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "LineageId",
            JsonPropertyName = "lineageId"
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

        JsonPropertyInfoValues<int> info4 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ParentAId,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ParentAId = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ParentAId",
            JsonPropertyName = "parentAId"
        };
        properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

        JsonPropertyInfoValues<int> info5 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ParentBId,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ParentBId = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ParentBId",
            JsonPropertyName = "parentBId"
        };
        properties[5] = JsonMetadataServices.CreatePropertyInfo<int>(options, info5);

        // Fitness is a double. On the fast write path it goes through WriteNumber, which rejects
        // NaN and infinite values, so such a fitness makes serialization throw.
        JsonPropertyInfoValues<double> info6 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Fitness,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Fitness = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Fitness",
            JsonPropertyName = "fitness"
        };
        properties[6] = JsonMetadataServices.CreatePropertyInfo<double>(options, info6);

        // ExportTimestamp is a DateTime with no converter set. It is therefore written as an ISO
        // 8601 string, not as a number.
        JsonPropertyInfoValues<System.DateTime> info7 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ExportTimestamp,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).ExportTimestamp = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ExportTimestamp",
            JsonPropertyName = "exportTimestamp"
        };
        properties[7] = JsonMetadataServices.CreatePropertyInfo<System.DateTime>(options, info7);

        // TotalNodes has no setter, so when JSON is read back the "totalNodes" value has nowhere
        // to go. The value on the object comes from its getter, not from the input.
        JsonPropertyInfoValues<int> info8 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).TotalNodes,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalNodes",
            JsonPropertyName = "totalNodes"
        };
        properties[8] = JsonMetadataServices.CreatePropertyInfo<int>(options, info8);

        // As with totalNodes, TotalConnections is get-only. A "totalConnections" value in input
        // JSON cannot be stored on the object.
        JsonPropertyInfoValues<int> info9 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).TotalConnections,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalConnections",
            JsonPropertyName = "totalConnections"
        };
        properties[9] = JsonMetadataServices.CreatePropertyInfo<int>(options, info9);

        // The Nodes list is settable, so on read the serializer builds a new list and assigns it
        // rather than adding to an existing one.
        JsonPropertyInfoValues<List<Evolution.NeuralMotor.NodeExportDTO>> info10 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Nodes,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Nodes = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Nodes",
            JsonPropertyName = "nodes"
        };
        properties[10] = JsonMetadataServices.CreatePropertyInfo<List<Evolution.NeuralMotor.NodeExportDTO>>(options, info10);

        JsonPropertyInfoValues<List<Evolution.NeuralMotor.ConnectionExportDTO>> info11 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Connections,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).Connections = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Connections",
            JsonPropertyName = "connections"
        };
        properties[11] = JsonMetadataServices.CreatePropertyInfo<List<Evolution.NeuralMotor.ConnectionExportDTO>>(options, info11);

        JsonPropertyInfoValues<List<double>> info12 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).SensorAttentionGains,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).SensorAttentionGains = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "SensorAttentionGains",
            JsonPropertyName = "sensorAttentionGains"
        };
        properties[12] = JsonMetadataServices.CreatePropertyInfo<List<double>>(options, info12);

        // CPG maps to the lowercase JSON name "cpg", not "cPG". Its nested object is described by
        // CpgExportDTO's own metadata.
        JsonPropertyInfoValues<Evolution.NeuralMotor.CpgExportDTO> info13 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO),
            Converter = null,
            Getter = static (obj) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).CPG,
            Setter = static (obj, value) => ((Evolution.NeuralMotor.GenomeTopologyExportDTO)obj).CPG = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "CPG",
            JsonPropertyName = "cpg"
        };
        properties[13] = JsonMetadataServices.CreatePropertyInfo<Evolution.NeuralMotor.CpgExportDTO>(options, info13);

        // The caller owns the array from here; nothing else in this method keeps a reference to
        // it.
        return properties;
    }

    /// <summary>
    /// Fast write path used instead of the descriptors above. It writes members in the same order
    /// as the properties array, so output matches the metadata path. Any member added to the
    /// descriptors must also be added here, or it will be dropped from fast-path output.
    /// </summary>
    private void GenomeTopologyExportDTOSerializeHandler(Utf8JsonWriter writer, Evolution.NeuralMotor.GenomeTopologyExportDTO value)
    {
        // A null DTO becomes a single JSON null token, not an empty object, and nothing else is
        // written.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Every WriteStartObject here is paired with the WriteEndObject at the end. Returning
        // early between them would leave the writer's JSON unbalanced.
        writer.WriteStartObject();

        writer.WriteNumber(PropName_creatureId, value.CreatureId);
        // If BodyPlanBucket is null, WriteString writes the property with a JSON null value, so
        // the key is still present.
        writer.WriteString(PropName_bodyPlanBucket, value.BodyPlanBucket);
        writer.WriteNumber(PropName_generation, value.Generation);
        writer.WriteNumber(PropName_lineageId, value.LineageId);
        writer.WriteNumber(PropName_parentAId, value.ParentAId);
        writer.WriteNumber(PropName_parentBId, value.ParentBId);
        writer.WriteNumber(PropName_fitness, value.Fitness);
        // The DateTime overload of WriteString formats the timestamp as ISO 8601, matching the
        // metadata path.
        writer.WriteString(PropName_exportTimestamp, value.ExportTimestamp);
        // The two totals are written from their getters even though they cannot be read back.
        writer.WriteNumber(PropName_totalNodes, value.TotalNodes);
        writer.WriteNumber(PropName_totalConnections, value.TotalConnections);
        // Nested values are written as a property name followed by a separate handler call. Each
        // handler then writes the whole value for that name, such as an array or null.
        writer.WritePropertyName(PropName_nodes);
        ListNodeExportDTOSerializeHandler(writer, value.Nodes);
        writer.WritePropertyName(PropName_connections);
        ListConnectionExportDTOSerializeHandler(writer, value.Connections);
        writer.WritePropertyName(PropName_sensorAttentionGains);
        ListDoubleSerializeHandler(writer, value.SensorAttentionGains);
        writer.WritePropertyName(PropName_cpg);
        // The CPG object goes through its own handler under the "cpg" key, so its null case is
        // handled there.
        CpgExportDTOSerializeHandler(writer, value.CPG);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Lazily resolves and caches NodeExportDTO's type info in _NodeExportDTO on first access.
    /// Options.GetTypeInfo may return a custom-converter form rather than object metadata, and the
    /// cast to the generic type is what lets callers pass it to typed serializer calls.
    /// </summary>
    public JsonTypeInfo<Evolution.NeuralMotor.NodeExportDTO> NodeExportDTO => _NodeExportDTO ??= (JsonTypeInfo<Evolution.NeuralMotor.NodeExportDTO>)Options.GetTypeInfo(typeof(Evolution.NeuralMotor.NodeExportDTO));

    /// <summary>
    /// Builds NodeExportDTO metadata against the given options. A custom converter registered for
    /// the type takes priority over the object description.
    /// </summary>
    private JsonTypeInfo<Evolution.NeuralMotor.NodeExportDTO> Create_NodeExportDTO(JsonSerializerOptions options)
    {
        // When a converter is registered, that converter's type info is used and the object
        // metadata below is never built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<Evolution.NeuralMotor.NodeExportDTO>(options, out JsonTypeInfo<Evolution.NeuralMotor.NodeExportDTO> jsonTypeInfo))
        {
            // The parameterless constructor creates instances on read. Property descriptors are
            // supplied lazily by a lambda that ignores its argument and calls
            // NodeExportDTOPropInit with the captured options, so they are built only when first
            // needed.
            JsonObjectInfoValues<Evolution.NeuralMotor.NodeExportDTO> objectInfo = new()
            {
                ObjectCreator = static () => new Evolution.NeuralMotor.NodeExportDTO(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => NodeExportDTOPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                SerializeHandler = NodeExportDTOSerializeHandler
            };

            // CreateObjectInfo ties the object description to these options.
            // NodeExportDTOSerializeHandler becomes the fast write path.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<Evolution.NeuralMotor.NodeExportDTO>(options, objectInfo);
            // Null number handling means the options' own number handling applies to this type.
            jsonTypeInfo.NumberHandling = null;
        }

        // Both branches mark this context as the resolver that produced the type info, including
        // the converter case.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

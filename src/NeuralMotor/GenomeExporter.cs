/*
 * Turns a NeatGenome into a flat JSON description and writes it to disk. ExportToJson copies
 * nodes, connections, sensor attention gains and per-muscle CPG genes into the DTO classes. It
 * marks each connection recurrent by comparing node layers and serializes through a
 * source-generated JSON context. It returns the written path, or an empty string on null input or
 * any exception. ExportHallOfFameGenomes walks the phylogeny's genome per body-plan key and calls
 * ExportToJson with a filesystem-safe name, collecting only the paths that were actually written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evolution.Config;

namespace Evolution.NeuralMotor;

/// <summary>
/// Node record; type and activation are stored as enum names rather than numeric values.
/// </summary>
public sealed class NodeExportDTO
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("type")] public string Type { get; set; } = "";
    [JsonPropertyName("layer")] public double Layer { get; set; }
    [JsonPropertyName("activation")] public string Activation { get; set; } = "";
    [JsonPropertyName("memoryDecay")] public double MemoryDecay { get; set; }
}

/// <summary>
/// Connection record; isRecurrent is computed at export time from node layers rather than read from
/// the genome.
/// </summary>
public sealed class ConnectionExportDTO
{
    [JsonPropertyName("innovationNumber")] public int InnovationNumber { get; set; }
    [JsonPropertyName("inNodeId")] public int InNodeId { get; set; }
    [JsonPropertyName("outNodeId")] public int OutNodeId { get; set; }
    [JsonPropertyName("weight")] public double Weight { get; set; }
    [JsonPropertyName("enabled")] public bool Enabled { get; set; }
    [JsonPropertyName("isRecurrent")] public bool IsRecurrent { get; set; }
    [JsonPropertyName("plasticityCoefficient")] public double PlasticityCoefficient { get; set; }
}

/// <summary>
/// Oscillator and mechanical multipliers for one muscle, one entry per muscle index of the genome's
/// CPG.
/// </summary>
public sealed class CpgMuscleExportDTO
{
    [JsonPropertyName("frequency")] public double Frequency { get; set; }
    [JsonPropertyName("phaseOffset")] public double PhaseOffset { get; set; }
    [JsonPropertyName("amplitude")] public double Amplitude { get; set; }
    [JsonPropertyName("couplingWeight")] public double CouplingWeight { get; set; }
    [JsonPropertyName("stiffnessMultiplier")] public double StiffnessMultiplier { get; set; }
    [JsonPropertyName("dampingMultiplier")] public double DampingMultiplier { get; set; }
}

/// <summary>
/// muscleCount is copied from the genome's CPG and equals the number of entries added to the
/// muscles list.
/// </summary>
public sealed class CpgExportDTO
{
    [JsonPropertyName("muscleCount")] public int MuscleCount { get; set; }
    [JsonPropertyName("displayIntensity")] public double DisplayIntensity { get; set; }
    [JsonPropertyName("muscles")] public List<CpgMuscleExportDTO> Muscles { get; set; } = new();
}

/// <summary>
/// Root export document: lineage metadata, fitness, node and connection lists, plus optional
/// attention gains and CPG.
/// </summary>
public sealed class GenomeTopologyExportDTO
{
    [JsonPropertyName("creatureId")] public int CreatureId { get; set; }
    [JsonPropertyName("bodyPlanBucket")] public string BodyPlanBucket { get; set; } = "";
    [JsonPropertyName("generation")] public int Generation { get; set; }
    [JsonPropertyName("lineageId")] public int LineageId { get; set; }
    [JsonPropertyName("parentAId")] public int ParentAId { get; set; }
    [JsonPropertyName("parentBId")] public int ParentBId { get; set; }
    [JsonPropertyName("fitness")] public double Fitness { get; set; }
    [JsonPropertyName("exportTimestamp")] public DateTime ExportTimestamp { get; set; }
    [JsonPropertyName("nodes")] public List<NodeExportDTO> Nodes { get; set; } = new();
    [JsonPropertyName("connections")] public List<ConnectionExportDTO> Connections { get; set; } = new();

    /// <summary>
    /// Derived from the list at serialization time, so it matches the serialized nodes.
    /// </summary>
    [JsonPropertyName("totalNodes")]
    public int TotalNodes => Nodes.Count;

    [JsonPropertyName("totalConnections")]
    public int TotalConnections => Connections.Count;

    /// <summary>
    /// Stays null when the genome carries no attention gains, so readers of the JSON must handle
    /// its absence.
    /// </summary>
    [JsonPropertyName("sensorAttentionGains")]
    public List<double> SensorAttentionGains { get; set; } = null!;

    /// <summary>
    /// Stays null when the genome has no CPG.
    /// </summary>
    [JsonPropertyName("cpg")]
    public CpgExportDTO CPG { get; set; } = null!;
}

/// <summary>
/// Genome topology exporter for cross-platform interoperability.
/// </summary>
public static class GenomeExporter
{
    /// <summary>
    /// Indented output with null properties omitted; ExportToJson itself serializes through
    /// EvolutionJsonContext.Default rather than these options.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Exports a single NeatGenome to a JSON file and returns the file path.
    /// </summary>
    public static string ExportToJson(NeatGenome genome, int creatureId = -1, string bodyPlan = "Unknown", string? customPath = null)
    {
        // A null genome returns the same empty string used for failure, so callers check with
        // IsNullOrEmpty.
        if (genome == null) return string.Empty;

        try
        {
            string exportDir = GamePathHelper.GetExportsDirectory("Genomes");

            // The default name combines body plan, creature id, generation and local time to the
            // second, so two exports of the same genome within one second share a name and the
            // later overwrites the earlier. A custom path is used verbatim and its directory is
            // not created here.
            string fileName = string.IsNullOrWhiteSpace(customPath)
                ? Path.Combine(exportDir, $"genome_{bodyPlan}_id{creatureId}_gen{genome.Generation}_{DateTime.Now:yyyyMMdd_HHmmss}.json")
                : customPath;

            // Lookup by id lets each connection's endpoints be found directly; a duplicated id
            // keeps the last node listed.
            var nodeLookup = new Dictionary<int, NeatNodeGene>(genome.Nodes.Count);
            foreach (var node in genome.Nodes)
            {
                nodeLookup[node.Id] = node;
            }

            // The timestamp is UTC, while the default file name uses local time.
            var dto = new GenomeTopologyExportDTO
            {
                CreatureId = creatureId,
                BodyPlanBucket = bodyPlan,
                Generation = genome.Generation,
                LineageId = genome.LineageId,
                ParentAId = genome.ParentAId,
                ParentBId = genome.ParentBId,
                Fitness = genome.Fitness,
                ExportTimestamp = DateTime.UtcNow
            };

            foreach (var node in genome.Nodes)
            {
                dto.Nodes.Add(new NodeExportDTO
                {
                    Id = node.Id,
                    Type = node.Type.ToString(),
                    Layer = node.Layer,
                    Activation = node.Activation.ToString(),
                    MemoryDecay = node.MemoryDecay
                });
            }

            foreach (var conn in genome.Connections)
            {
                bool isRecurrent = false;
                // If either endpoint id is not among the nodes, the connection is exported as
                // non-recurrent.
                if (nodeLookup.TryGetValue(conn.InNodeId, out var inNode) &&
                    nodeLookup.TryGetValue(conn.OutNodeId, out var outNode))
                {
                    // Any connection that does not go to a strictly higher layer counts as
                    // recurrent: layers 0.5→0.5 or 0.8→0.3 are recurrent, while 0.3→0.8 is not.
                    isRecurrent = inNode.Layer >= outNode.Layer;
                }

                dto.Connections.Add(new ConnectionExportDTO
                {
                    InnovationNumber = conn.InnovationNumber,
                    InNodeId = conn.InNodeId,
                    OutNodeId = conn.OutNodeId,
                    Weight = conn.Weight,
                    Enabled = conn.Enabled,
                    IsRecurrent = isRecurrent,
                    PlasticityCoefficient = conn.PlasticityCoefficient
                });
            }

            if (genome.SensorAttentionGains != null)
            {
                // A new list is built so later changes to the genome's array do not alter the DTO.
                dto.SensorAttentionGains = new List<double>(genome.SensorAttentionGains);
            }

            if (genome.CPG != null)
            {
                dto.CPG = new CpgExportDTO
                {
                    MuscleCount = genome.CPG.MuscleCount,
                    DisplayIntensity = genome.CPG.DisplayIntensity
                };

                // This loop runs MuscleCount times, so Genes must hold at least that many entries.
                // A shorter collection throws, the exception lands in the catch, and the method
                // returns an empty path.
                for (int i = 0; i < genome.CPG.MuscleCount; i++)
                {
                    var gene = genome.CPG.Genes[i];
                    dto.CPG.Muscles.Add(new CpgMuscleExportDTO
                    {
                        Frequency = gene.Frequency,
                        PhaseOffset = gene.PhaseOffset,
                        Amplitude = gene.Amplitude,
                        CouplingWeight = gene.CouplingWeight,
                        StiffnessMultiplier = gene.StiffnessMultiplier,
                        DampingMultiplier = gene.DampingMultiplier
                    });
                }
            }

            // Serialization uses the generated context's type metadata.
            string json = JsonSerializer.Serialize(dto, EvolutionJsonContext.Default.GenomeTopologyExportDTO);
            File.WriteAllText(fileName, json);
            return fileName;
        }
        catch (Exception ex)
        {
            // Any failure from directory lookup, I/O or serialization is written to stderr and
            // swallowed.
            Console.Error.WriteLine($"[GENOME EXPORT ERROR] {ex.Message}");
            return string.Empty;
        }
    }

    /// <summary>
    /// Exports all genomes stored in PhylogenyTracker.HallOfFame as JSON files.
    /// </summary>
    public static List<string> ExportHallOfFameGenomes(Ecosystem.PhylogenyTracker phylogeny, string? directory = null)
    {
        var exportedPaths = new List<string>();
        // A null tracker yields an empty list rather than an exception.
        if (phylogeny == null) return exportedPaths;

        // The default directory sits under the application base directory; CreateDirectory does
        // nothing if it already exists.
        string exportDir = directory ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exports", "Genomes");
        Directory.CreateDirectory(exportDir);

        foreach (var kvp in phylogeny.HallOfFame)
        {
            string bodyPlan = kvp.Key;
            var entry = kvp.Value;
            // Entries without a genome are skipped silently.
            if (entry?.Genome == null) continue;

            // Splitting on invalid file-name characters and rejoining the pieces removes them:
            // "Fish/Eel" becomes "FishEel". The unsanitized key is still passed as the body plan
            // inside the JSON.
            string safeBodyPlanName = string.Concat(bodyPlan.Split(Path.GetInvalidFileNameChars()));
            // These names carry no timestamp, so re-exporting overwrites the earlier file for the
            // same body plan, id and generation.
            string customPath = Path.Combine(exportDir, $"hof_{safeBodyPlanName}_id{entry.CreatureId}_gen{entry.Generation}.json");

            string path = ExportToJson(entry.Genome, entry.CreatureId, bodyPlan, customPath);
            // Only successful writes are collected; failed exports have already been logged by
            // ExportToJson.
            if (!string.IsNullOrEmpty(path))
                exportedPaths.Add(path);
        }

        return exportedPaths;
    }
}

using System.Text.Json.Serialization;
using Evolution.Template;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;

namespace Evolution.Config;

/// <summary>
/// Source-generated JSON context for Native AOT deployment (Android).
/// 
/// Reflection-based JsonSerializer doesn't work under AOT compilation via ILCompiler.
/// These annotations tell the compiler to generate serialization code at build time
/// for ALL DTO types used by the Android build.
/// 
/// To add new DTO types: add another [JsonSerializable(typeof(YourType))] line.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    GenerationMode = JsonSourceGenerationMode.Default)]

// Template layer
[JsonSerializable(typeof(CreatureDatabaseDTO))]
[JsonSerializable(typeof(CreatureDataDTO))]
[JsonSerializable(typeof(JointDataDTO))]
[JsonSerializable(typeof(BoneDataDTO))]
[JsonSerializable(typeof(MuscleDataDTO))]
[JsonSerializable(typeof(SensorDataDTO))]

// Ecosystem layer
[JsonSerializable(typeof(SessionSaveDTO))]
[JsonSerializable(typeof(CreatureAgentSaveDTO))]
[JsonSerializable(typeof(NeatGenomeSaveDTO))]
[JsonSerializable(typeof(NeatNodeGeneSaveDTO))]
[JsonSerializable(typeof(NeatConnectionGeneSaveDTO))]
[JsonSerializable(typeof(CPGGenomeSaveDTO))]
[JsonSerializable(typeof(CPGGeneSaveDTO))]

// Others
[JsonSerializable(typeof(FoodPelletSaveDTO))]
[JsonSerializable(typeof(GenerationRecordSaveDTO))]
[JsonSerializable(typeof(PhylogenyRecordSaveDTO))]
[JsonSerializable(typeof(HallOfFameSaveDTO))]
[JsonSerializable(typeof(QDNicheCellSaveDTO))]

// NeuralMotor layer (ROM behavior export)
[JsonSerializable(typeof(GenomeTopologyExportDTO))]
[JsonSerializable(typeof(NodeExportDTO))]
[JsonSerializable(typeof(ConnectionExportDTO))]
[JsonSerializable(typeof(CpgMuscleExportDTO))]
[JsonSerializable(typeof(CpgExportDTO))]
public partial class EvolutionJsonContext : JsonSerializerContext
{
}

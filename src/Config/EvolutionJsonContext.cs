/*
 * Gives System.Text.Json compile-time serialization metadata for the creature template DTOs, the
 * ecosystem session-save DTOs and the neural genome export DTOs. The class is partial and has no
 * body because the source generator writes its members. Callers serialize and deserialize through
 * the generated Default instance or its per-type properties instead of reflection.
 */
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Template;
using System.Text.Json.Serialization;

namespace Evolution.Config {
    // WriteIndented applies to all output through this context, so saves come out as multi-line
    // JSON. Each JsonSerializable line makes the generator emit a typed metadata property, such as
    // Default.CreatureDatabaseDTO. A new root save type needs its own line here.
    [JsonSourceGenerationOptions(WriteIndented = true)]
    [JsonSerializable(typeof(CreatureDatabaseDTO))]
    [JsonSerializable(typeof(CreatureDataDTO))]
    [JsonSerializable(typeof(JointDataDTO))]
    [JsonSerializable(typeof(BoneDataDTO))]
    [JsonSerializable(typeof(MuscleDataDTO))]
    [JsonSerializable(typeof(SensorDataDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.SessionSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.CreatureAgentSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.NeatGenomeSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.NeatNodeGeneSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.NeatConnectionGeneSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.CPGGenomeSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.CPGGeneSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.FoodPelletSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.GenerationRecordSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.PhylogenyRecordSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.HallOfFameSaveDTO))]
    [JsonSerializable(typeof(Evolution.Ecosystem.QDNicheCellSaveDTO))]
    [JsonSerializable(typeof(Evolution.NeuralMotor.GenomeTopologyExportDTO))]
    [JsonSerializable(typeof(Evolution.NeuralMotor.NodeExportDTO))]
    [JsonSerializable(typeof(Evolution.NeuralMotor.ConnectionExportDTO))]
    [JsonSerializable(typeof(Evolution.NeuralMotor.CpgMuscleExportDTO))]
    [JsonSerializable(typeof(Evolution.NeuralMotor.CpgExportDTO))]
    public partial class EvolutionJsonContext : JsonSerializerContext;
}

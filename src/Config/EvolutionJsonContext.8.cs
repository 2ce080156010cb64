using System.Text.Json.Serialization;

namespace Evolution.Config
{
    // Ecco il Context che unisce TUTTI i DTO in un'unica mappa.
    [JsonSourceGenerationOptions(WriteIndented = true, GenerationMode = JsonSourceGenerationMode.Default)]
    [JsonSerializable(typeof(Template.CreatureDatabaseDTO))]
    [JsonSerializable(typeof(Template.CreatureDataDTO))]
    [JsonSerializable(typeof(Template.JointDataDTO))]
    [JsonSerializable(typeof(Template.BoneDataDTO))]
    [JsonSerializable(typeof(Template.MuscleDataDTO))]
    [JsonSerializable(typeof(Template.SensorDataDTO))]
    [JsonSerializable(typeof(Ecosystem.SessionSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.CreatureAgentSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.NeatGenomeSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.NeatNodeGeneSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.NeatConnectionGeneSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.CPGGenomeSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.CPGGeneSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.FoodPelletSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.GenerationRecordSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.PhylogenyRecordSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.HallOfFameSaveDTO))]
    [JsonSerializable(typeof(Ecosystem.QDNicheCellSaveDTO))]

    // DTO esportazione rete neurale
    [JsonSerializable(typeof(NeuralMotor.GenomeTopologyExportDTO))]
    [JsonSerializable(typeof(NeuralMotor.NodeExportDTO))]
    [JsonSerializable(typeof(NeuralMotor.ConnectionExportDTO))]
    [JsonSerializable(typeof(NeuralMotor.CpgMuscleExportDTO))]
    [JsonSerializable(typeof(NeuralMotor.CpgExportDTO))]
    public partial class EvolutionJsonContext : JsonSerializerContext
    {
    }
}

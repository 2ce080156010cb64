using System.Text.Json.Serialization;
using Evolution.Ecosystem;
using Evolution.Template;
using Evolution.NeuralMotor;

namespace Evolution.Config;

[JsonSourceGenerationOptions(WriteIndented = true)]
// Template DTOs
[JsonSerializable(typeof(CreatureDatabaseDTO))]
[JsonSerializable(typeof(CreatureDataDTO))]
[JsonSerializable(typeof(JointDataDTO))]
[JsonSerializable(typeof(BoneDataDTO))]
[JsonSerializable(typeof(MuscleDataDTO))]
[JsonSerializable(typeof(SensorDataDTO))]

// Session DTOs
[JsonSerializable(typeof(SessionSaveDTO))]
[JsonSerializable(typeof(CreatureAgentSaveDTO))]
[JsonSerializable(typeof(NeatGenomeSaveDTO))]
[JsonSerializable(typeof(NeatNodeGeneSaveDTO))]
[JsonSerializable(typeof(NeatConnectionGeneSaveDTO))]
[JsonSerializable(typeof(CPGGenomeSaveDTO))]
[JsonSerializable(typeof(CPGGeneSaveDTO))]
[JsonSerializable(typeof(FoodPelletSaveDTO))]
[JsonSerializable(typeof(GenerationRecordSaveDTO))]
[JsonSerializable(typeof(PhylogenyRecordSaveDTO))]
[JsonSerializable(typeof(HallOfFameSaveDTO))]
[JsonSerializable(typeof(QDNicheCellSaveDTO))]

// Brain DTOs
[JsonSerializable(typeof(GenomeTopologyExportDTO))]
[JsonSerializable(typeof(NodeExportDTO))]
[JsonSerializable(typeof(ConnectionExportDTO))]
[JsonSerializable(typeof(CpgMuscleExportDTO))]
[JsonSerializable(typeof(CpgExportDTO))]
public partial class EvolutionJsonContext : JsonSerializerContext
{
}

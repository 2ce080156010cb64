using System.Text.Json;
using System.Text.Json.Serialization;
using Evolution.Template;
using Evolution.NeuralMotor;
using Evolution.Ecosystem;

namespace Evolution.Config;

[JsonSourceGenerationOptions(WriteIndented = true, GenerationMode = JsonSourceGenerationMode.Default)]
[JsonSerializable(typeof(CreatureDatabaseDTO))]
[JsonSerializable(typeof(CreatureDataDTO))]
[JsonSerializable(typeof(JointDataDTO))]
[JsonSerializable(typeof(BoneDataDTO))]
[JsonSerializable(typeof(MuscleDataDTO))]
[JsonSerializable(typeof(SensorDataDTO))]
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
[JsonSerializable(typeof(GenomeTopologyExportDTO))]
[JsonSerializable(typeof(NodeExportDTO))]
[JsonSerializable(typeof(ConnectionExportDTO))]
[JsonSerializable(typeof(CpgMuscleExportDTO))]
[JsonSerializable(typeof(CpgExportDTO))]
public partial class EvolutionJsonContext : JsonSerializerContext
{
}

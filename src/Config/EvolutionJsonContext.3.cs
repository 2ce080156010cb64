using System.Text.Json.Serialization;
using Evolution.Template;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;

namespace Evolution.Config;
[JsonSerializable (typeof(CreatureDatabaseDTO))]
[JsonSerializable (typeof(CreatureDataDTO))]
[JsonSerializable (typeof(JointDataDTO))]
[JsonSerializable (typeof(BoneDataDTO))]
[JsonSerializable (typeof(MuscleDataDTO))]
[JsonSerializable (typeof(SensorDataDTO))]
[JsonSerializable (typeof(SessionSaveDTO))]
[JsonSerializable (typeof(CreatureAgentSaveDTO))]
[JsonSerializable (typeof(NeatGenomeSaveDTO))]
[JsonSerializable (typeof(NeatNodeGeneSaveDTO))]
[JsonSerializable (typeof(NeatConnectionGeneSaveDTO))]
[JsonSerializable (typeof(CPGGenomeSaveDTO))]
[JsonSerializable (typeof(CPGGeneSaveDTO))]
[JsonSerializable (typeof(FoodPelletSaveDTO))]
[JsonSerializable (typeof(GenerationRecordSaveDTO))]
[JsonSerializable (typeof(PhylogenyRecordSaveDTO))]
[JsonSerializable (typeof(HallOfFameSaveDTO))]
[JsonSerializable (typeof(QDNicheCellSaveDTO))]
[JsonSerializable (typeof(GenomeTopologyExportDTO))]
[JsonSerializable (typeof(NodeExportDTO))]
[JsonSerializable (typeof(ConnectionExportDTO))]
[JsonSerializable (typeof(CpgMuscleExportDTO))]
[JsonSerializable (typeof(CpgExportDTO))]
[JsonSourceGenerationOptions (WriteIndented = true)]
public partial class EvolutionJsonContext : JsonSerializerContext
{
}

namespace Evolution.Config
{
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public partial class EvolutionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <inheritdoc/>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.CPGGeneSaveDTO))
            {
                return Create_CPGGeneSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.CPGGenomeSaveDTO))
            {
                return Create_CPGGenomeSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.CreatureAgentSaveDTO))
            {
                return Create_CreatureAgentSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.FoodPelletSaveDTO))
            {
                return Create_FoodPelletSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.GenerationRecordSaveDTO))
            {
                return Create_GenerationRecordSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.HallOfFameSaveDTO))
            {
                return Create_HallOfFameSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.NeatConnectionGeneSaveDTO))
            {
                return Create_NeatConnectionGeneSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.NeatGenomeSaveDTO))
            {
                return Create_NeatGenomeSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.NeatNodeGeneSaveDTO))
            {
                return Create_NeatNodeGeneSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.PhylogenyRecordSaveDTO))
            {
                return Create_PhylogenyRecordSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.QDNicheCellSaveDTO))
            {
                return Create_QDNicheCellSaveDTO(options);
            }

            if (type == typeof(global::Evolution.Ecosystem.SessionSaveDTO))
            {
                return Create_SessionSaveDTO(options);
            }

            if (type == typeof(global::Evolution.NeuralMotor.ConnectionExportDTO))
            {
                return Create_ConnectionExportDTO(options);
            }

            if (type == typeof(global::Evolution.NeuralMotor.CpgExportDTO))
            {
                return Create_CpgExportDTO(options);
            }

            if (type == typeof(global::Evolution.NeuralMotor.CpgMuscleExportDTO))
            {
                return Create_CpgMuscleExportDTO(options);
            }

            if (type == typeof(global::Evolution.NeuralMotor.GenomeTopologyExportDTO))
            {
                return Create_GenomeTopologyExportDTO(options);
            }

            if (type == typeof(global::Evolution.NeuralMotor.NodeExportDTO))
            {
                return Create_NodeExportDTO(options);
            }

            if (type == typeof(global::Evolution.Template.BoneDataDTO))
            {
                return Create_BoneDataDTO(options);
            }

            if (type == typeof(global::Evolution.Template.CreatureDatabaseDTO))
            {
                return Create_CreatureDatabaseDTO(options);
            }

            if (type == typeof(global::Evolution.Template.CreatureDataDTO))
            {
                return Create_CreatureDataDTO(options);
            }

            if (type == typeof(global::Evolution.Template.JointDataDTO))
            {
                return Create_JointDataDTO(options);
            }

            if (type == typeof(global::Evolution.Template.MuscleDataDTO))
            {
                return Create_MuscleDataDTO(options);
            }

            if (type == typeof(global::Evolution.Template.SensorDataDTO))
            {
                return Create_SensorDataDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<double>))
            {
                return Create_ListDouble(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.CPGGeneSaveDTO>))
            {
                return Create_ListCPGGeneSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.CreatureAgentSaveDTO>))
            {
                return Create_ListCreatureAgentSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.FoodPelletSaveDTO>))
            {
                return Create_ListFoodPelletSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.GenerationRecordSaveDTO>))
            {
                return Create_ListGenerationRecordSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.HallOfFameSaveDTO>))
            {
                return Create_ListHallOfFameSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatConnectionGeneSaveDTO>))
            {
                return Create_ListNeatConnectionGeneSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.NeatNodeGeneSaveDTO>))
            {
                return Create_ListNeatNodeGeneSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.PhylogenyRecordSaveDTO>))
            {
                return Create_ListPhylogenyRecordSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Ecosystem.QDNicheCellSaveDTO>))
            {
                return Create_ListQDNicheCellSaveDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.NeuralMotor.ConnectionExportDTO>))
            {
                return Create_ListConnectionExportDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.NeuralMotor.CpgMuscleExportDTO>))
            {
                return Create_ListCpgMuscleExportDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.NeuralMotor.NodeExportDTO>))
            {
                return Create_ListNodeExportDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Template.BoneDataDTO>))
            {
                return Create_ListBoneDataDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Template.CreatureDataDTO>))
            {
                return Create_ListCreatureDataDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Template.JointDataDTO>))
            {
                return Create_ListJointDataDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Template.MuscleDataDTO>))
            {
                return Create_ListMuscleDataDTO(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Evolution.Template.SensorDataDTO>))
            {
                return Create_ListSensorDataDTO(options);
            }

            if (type == typeof(global::System.DateTime))
            {
                return Create_DateTime(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
    }
}

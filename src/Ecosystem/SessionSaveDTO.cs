/*
 * Plain property bags that System.Text.Json reads and writes as one session save. SessionSaveDTO
 * is the root, and the creature, genome, food, history, phylogeny, Hall of Fame and grid records
 * nest below it; none of them has behaviour of its own. Properties marked JsonPropertyName keep
 * that key whatever the property is called. The unmarked classes are keyed by their property
 * names, so renaming one of those properties changes the file format. Lists start empty, so a
 * freshly built object, or a file that omits a list key, yields an empty list rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Evolution.Template;

namespace Evolution.Ecosystem;

/// <summary>
/// Root of a session save file: world counters, templates, creatures, food, history, phylogeny,
/// Hall of Fame and the quality-diversity grid.
/// </summary>
public sealed class SessionSaveDTO
{
    [JsonPropertyName("version")] public int Version { get; set; }
    [JsonPropertyName("savedAt")] public string SavedAt { get; set; } = "";
    [JsonPropertyName("tickCount")] public int TickCount { get; set; }
    [JsonPropertyName("simulationTime")] public double SimulationTime { get; set; }
    [JsonPropertyName("currentGeneration")] public int CurrentGeneration { get; set; }
    [JsonPropertyName("epochTimer")] public double EpochTimer { get; set; }
    [JsonPropertyName("epochDurationSeconds")] public double EpochDurationSeconds { get; set; }
    [JsonPropertyName("totalEpochsCompleted")] public int TotalEpochsCompleted { get; set; }
    [JsonPropertyName("totalBirths")] public int TotalBirths { get; set; }
    [JsonPropertyName("totalDeaths")] public int TotalDeaths { get; set; }
    [JsonPropertyName("totalPredationEvents")] public int TotalPredationEvents { get; set; }
    [JsonPropertyName("worldWidth")] public double WorldWidth { get; set; }
    [JsonPropertyName("worldHeight")] public double WorldHeight { get; set; }
    [JsonPropertyName("worldSizePreset")] public string WorldSizePreset { get; set; } = "";
    /// <summary>
    /// Null when no active template is stored, since System.Text.Json leaves a property at its
    /// default when its key is missing.
    /// </summary>
    [JsonPropertyName("activeTemplate")] public CreatureDataDTO? ActiveTemplate { get; set; }
    [JsonPropertyName("creatures")] public List<CreatureAgentSaveDTO> Creatures { get; set; } = new();
    [JsonPropertyName("foodPellets")] public List<FoodPelletSaveDTO> FoodPellets { get; set; } = new();
    [JsonPropertyName("history")] public List<GenerationRecordSaveDTO> History { get; set; } = new();
    [JsonPropertyName("phylogenyRecords")] public List<PhylogenyRecordSaveDTO> PhylogenyRecords { get; set; } = new();
    [JsonPropertyName("hallOfFame")] public List<HallOfFameSaveDTO> HallOfFame { get; set; } = new();
    [JsonPropertyName("qdNiches")] public List<QDNicheCellSaveDTO> QDNiches { get; set; } = new();
}

/// <summary>One living creature; the body is rebuilt from its template around PosX/PosY.</summary>
public sealed class CreatureAgentSaveDTO
{
    public int Id { get; set; }
    public int SpeciesId { get; set; }
    public string LineageName { get; set; } = "";
    public string TemplateName { get; set; } = "";
    public CreatureDataDTO? CustomTemplate { get; set; }
    public double PosX { get; set; }
    public double PosY { get; set; }
    public double Energy { get; set; }
    public double Age { get; set; }
    public double BiomassGained { get; set; }
    /// <summary>
    /// Initialised to an empty genome, so a creature entry without a genome key still has a
    /// non-null Genome to read.
    /// </summary>
    public NeatGenomeSaveDTO Genome { get; set; } = new();
}

/// <summary>A NEAT genome with its optional CPG.</summary>
public sealed class NeatGenomeSaveDTO
{
    [JsonPropertyName("fitness")] public double Fitness { get; set; }
    [JsonPropertyName("adjustedFitness")] public double AdjustedFitness { get; set; }
    [JsonPropertyName("parentAId")] public int ParentAId { get; set; }
    [JsonPropertyName("parentBId")] public int ParentBId { get; set; }
    [JsonPropertyName("lineageId")] public int LineageId { get; set; }
    [JsonPropertyName("nodes")] public List<NeatNodeGeneSaveDTO> Nodes { get; set; } = new();
    [JsonPropertyName("connections")] public List<NeatConnectionGeneSaveDTO> Connections { get; set; } = new();
    [JsonPropertyName("cpg")] public CPGGenomeSaveDTO? CPG { get; set; }
}

/// <summary>One node; Type and Activation hold the enum values as ints.</summary>
public sealed class NeatNodeGeneSaveDTO
{
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("type")] public int Type { get; set; }
    [JsonPropertyName("layer")] public double Layer { get; set; }
    /// <summary>
    /// Because Type and Activation are stored as numbers, renumbering or reordering those enums'
    /// members changes what a saved node means when it is read back.
    /// </summary>
    [JsonPropertyName("activation")] public int Activation { get; set; }
    [JsonPropertyName("memoryDecay")] public double MemoryDecay { get; set; }
}

public sealed class NeatConnectionGeneSaveDTO
{
    public int InnovationNumber { get; set; }
    public int InNodeId { get; set; }
    public int OutNodeId { get; set; }
    public double Weight { get; set; }
    public bool Enabled { get; set; }
}

public sealed class CPGGenomeSaveDTO
{
    [JsonPropertyName("muscleCount")] public int MuscleCount { get; set; }
    [JsonPropertyName("genes")] public List<CPGGeneSaveDTO> Genes { get; set; } = new();
}

public sealed class CPGGeneSaveDTO
{
    /// <summary>
    /// The short JSON keys are fixed by the attributes; changing one makes existing saves load that
    /// field as 0.
    /// </summary>
    [JsonPropertyName("freq")] public double Frequency { get; set; }
    [JsonPropertyName("phase")] public double PhaseOffset { get; set; }
    [JsonPropertyName("amp")] public double Amplitude { get; set; }
    [JsonPropertyName("coupl")] public double CouplingWeight { get; set; }
    [JsonPropertyName("lag")] public double CouplingPhaseLag { get; set; }
}

/// <summary>A food pellet; Type holds the FoodType value as an int.</summary>
public sealed class FoodPelletSaveDTO
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Energy { get; set; }
    public bool IsConsumed { get; set; }
    public int Type { get; set; }
}

public sealed class GenerationRecordSaveDTO
{
    public int Generation { get; set; }
    public double BestFitness { get; set; }
    public double MeanFitness { get; set; }
    public int SurvivorsCount { get; set; }
    public int TotalSpecies { get; set; }
    public double MeanGeneticDistance { get; set; }
    public bool IsDisruptionActive { get; set; }
    public string DisruptionEvent { get; set; } = "";
    public double EpochDuration { get; set; }
    public double TimeStamp { get; set; }
}

public sealed class PhylogenyRecordSaveDTO
{
    [JsonPropertyName("creatureId")] public int CreatureId { get; set; }
    [JsonPropertyName("parentAId")] public int ParentAId { get; set; }
    [JsonPropertyName("parentBId")] public int ParentBId { get; set; }
    [JsonPropertyName("lineageId")] public int LineageId { get; set; }
    [JsonPropertyName("generation")] public int Generation { get; set; }
    [JsonPropertyName("fitness")] public double Fitness { get; set; }
    [JsonPropertyName("bodyPlanBucket")] public string BodyPlanBucket { get; set; } = "";
    [JsonPropertyName("timeStamp")] public double TimeStamp { get; set; }
}

/// <summary>One Hall of Fame entry; Bucket becomes the dictionary key again on load.</summary>
public sealed class HallOfFameSaveDTO
{
    public string Bucket { get; set; } = "";
    public int CreatureId { get; set; }
    public int LineageId { get; set; }
    public int Generation { get; set; }
    public double Fitness { get; set; }
    public double AchievedTimeStamp { get; set; }
    public CreatureDataDTO? Template { get; set; }
    public NeatGenomeSaveDTO? Genome { get; set; }
}

/// <summary>One filled cell of the quality-diversity grid.</summary>
public sealed class QDNicheCellSaveDTO
{
    /// <summary>
    /// QDNicheGrid builds this key as the bucket, then K and the Kuramoto band, then V and the
    /// velocity band, joined by bars. LoadDirect files each cell under its key, so a later cell
    /// restored with the same key replaces the earlier one.
    /// </summary>
    public string CellKey { get; set; } = "";
    public string Bucket { get; set; } = "";
    /// <summary>
    /// Bands run from 0 to the configured band count minus 1. UpdateNiche takes (int)(r × bins)
    /// capped at bins − 1, so with 4 bands r = 0.95 gives band 3, and r = 1.0 also gives 3 rather
    /// than 4.
    /// </summary>
    public int KuramotoBand { get; set; }
    /// <summary>
    /// The velocity band comes from the displacement score divided by 100, clamped to [0, 1] and
    /// binned the same way, so a score of 55 with 4 bands gives (int)2.2 = 2.
    /// </summary>
    public int VelocityBand { get; set; }
    public int CreatureId { get; set; }
    /// <summary>
    /// SampleEliteForInjection prefers cells whose lineage id no living creature carries, so this
    /// id decides whether the saved elite counts as a lost lineage.
    /// </summary>
    public int LineageId { get; set; }
    public int Generation { get; set; }
    public double DenseReward { get; set; }
    public double Fitness { get; set; }
    public double AchievedTimeStamp { get; set; }
    /// <summary>
    /// Nullable here, although the grid stores a cloned template and genome for every cell it
    /// fills.
    /// </summary>
    public CreatureDataDTO? Template { get; set; }
    public NeatGenomeSaveDTO? Genome { get; set; }
}

/*
 * Holds one quality-diversity archive cell: init-only keys fix its place by Kuramoto band,
 * velocity band and body-plan bucket, while settable fields record the current occupant's id,
 * lineage, scores, genome and template.
 */
using Evolution.NeuralMotor;
using Evolution.Template;

namespace Evolution.Ecosystem;

public sealed class QDNicheCell
{
    public int KuramotoBand { get; init; }
    public int VelocityBand { get; init; }
    public string CellKey { get; init; } = "";
    public string BodyPlanBucket { get; init; } = "";

    // Actual record
    public int CreatureId { get; set; }
    public int LineageId { get; set; }
    public int Generation { get; set; }
    public double DenseReward { get; set; }
    public double Fitness { get; set; }
    public NeatGenome? Genome { get; set; }
    public CreatureTemplate? Template { get; set; }
    public double DiscoveredTimestamp { get; set; }
}

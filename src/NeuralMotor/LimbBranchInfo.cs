namespace Evolution.NeuralMotor;

/// <summary>
/// Describes a single locomotor limb branch after spatial decomposition.
/// The "nose→tail, dorsal→ventral" ordering gives each limb a unique RostroCaudalRank
/// that maps directly to front-to-back body position.
///
/// Key fields for bench/autopsy/paint:
///   - LimbId: unique within this agent's locomotor module, used for DNA cross-reference
///   - Side: -1 = left, +1 = right (for bilateral symmetry checks in MAP-Elites)
///   - RostroCaudalRank: 0.0 (nose) to 1.0 (tail) — used for metachronal phase ordering
///   - PrimaryMuscleIndex: the first muscle in this branch (used for
///     phase and power-weight inheritance from DNA)
/// </summary>
public struct LimbBranchInfo
{
    /// <summary>
    /// Severed limbs keep their LimbId, so ids stay stable for DNA cross-reference after a bite.
    /// </summary>
    public int LimbId;
    public int Side;                  // -1 = left, +1 = right
    /// <summary>
    /// Example: with three limbs in nose-to-tail order, ranks would be 0.0, 0.5 and 1.0.
    /// </summary>
    public double RostroCaudalRank;   // 0.0 = rostral (nose), 1.0 = caudal (tail)
    /// <summary>
    /// Joint indices are only valid while the agent's Joints list keeps its order.
    /// </summary>
    public int RootJointIndex;        // Index in Agent.Joints
    public int TipJointIndex;         // Index of the most distal joint
    public int PrimaryMuscleIndex;    // First muscle driving this branch
    public bool IsSevered;            // True if predator bitten this limb
}

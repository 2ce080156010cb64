/*
 * Assigns each muscle of a creature template to a limb group, with a phase offset and a side sign,
 * so that one set of network outputs can drive many muscles. The constructor first measures the
 * joints' mean position and bounding box and picks a dominant axis. It then tries
 * DetectHeterogeneousModules; if that finds no modules, it counts bone degrees per joint and falls
 * back to the chain layout or the bilateral layout. All results are fixed in readonly fields at
 * construction, after which MapGroupModulations can be called repeatedly to turn per-group outputs
 * into per-muscle buffers indexed like Assignments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evolution.Physics2D;
using Evolution.Template;

namespace Evolution.NeuralMotor;

/// <summary>
/// Clusters a morphology's muscle set into functional limb groups. The bone topology decides which
/// of three layouts is used:
///
/// - <b>Heterogeneous appendage composition</b>: a branch of at least three joints hangs off a
///   branch point, and the remaining trunk is tall and holds at least two branch points. The trunk
///   muscles become an oscillatory module split into left/right groups; the branch muscles become an
///   undulatory chain spread over the remaining groups.
/// - <b>Repeating-chain / worm morphology</b>: no joint carries more than two bones; groups are keyed
///   to position along the dominant body axis.
/// - <b>Bilateral limb distribution</b>: otherwise, near-axis muscles are partitioned along the axis
///   and the remaining muscles are paired across the axis into limb groups.
///
/// The resulting assignment is consumed by <see cref="MapGroupModulations"/>: every muscle in a limb
/// group is phase-locked to a shared oscillator and modulated by one shared set of NEAT outputs.
/// </summary>
public sealed class LimbGroupDetector
{
    /// <summary>
    /// Number of groups in use; MapGroupModulations reads four outputs per group, so group g uses
    /// outputs 4g to 4g+3.
    /// </summary>
    public readonly int GroupCount;
    /// <summary>
    /// One entry per template muscle, indexed by muscle number; the layout branch that runs decides
    /// which entries are written.
    /// </summary>
    public readonly MuscleGroupAssignment[] Assignments;
    public readonly bool IsRepeatingChainMorphology;
    public readonly int RepeatedSegmentStride;

    /// <summary>True when a morphologically distinct appendage was found and given its own dedicated modules; false if the creature is treated as chained/bilateral.</summary>
    public readonly bool IsHeterogeneousMorphology;

    /// <summary>Specialized functional modules (oscillatory and undulatory) discovered in the morphology.</summary>
    public readonly LocomotorModule[] Modules;

    /// <summary>
    /// Example: four groups in a heterogeneous body with two modules give 3 + 16 + 2 = 21 outputs;
    /// a non-heterogeneous body with four groups gives 19.
    /// </summary>
    public int ExpectedNeatOutputs => 3 + GroupCount * 4 + (IsHeterogeneousMorphology ? Modules.Length : 0);

    public int TotalMuscles => Assignments.Length;

    /// <summary>
    /// Upper bound on groups in every layout; the bilateral layout stops opening new pairs once it
    /// is reached.
    /// </summary>
    public const int MaxLimbGroups = 8;

    /// <summary>
    /// axialSubgroups is clamped to 1..MaxLimbGroups before use, so a zero or negative request
    /// behaves as one group.
    /// </summary>
    public LimbGroupDetector(CreatureTemplate template, int axialSubgroups = 4)
    {
        int muscleCount = template.Muscles.Count;
        int jointCount = template.Joints.Count;
        Assignments = new MuscleGroupAssignment[muscleCount];

        int requestedAxialGroups = Math.Clamp(axialSubgroups, 1, MaxLimbGroups);

        // With no muscles or no joints there is nothing to place: one group is reported and no
        // assignment is written, which also keeps the division by jointCount below from seeing
        // zero.
        if (muscleCount == 0 || jointCount == 0)
        {
            GroupCount = 1;
            IsRepeatingChainMorphology = false;
            RepeatedSegmentStride = 1;
            IsHeterogeneousMorphology = false;
            Modules = Array.Empty<LocomotorModule>();
            return;
        }

        // Reference frame: center of mass plus the body's dominant axis (longer span distinguishes
        // a length-dominant creature from a depth-dominant or isotropic one).
        Vector2D center = Vector2D.Zero;
        double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
        for (int j = 0; j < jointCount; j++)
        {
            Vector2D p = template.Joints[j].RelativePosition;
            center += p;
            if (p.X < minX)
            {
                minX = p.X;
            }

            if (p.X > maxX)
            {
                maxX = p.X;
            }

            if (p.Y < minY)
            {
                minY = p.Y;
            }

            if (p.Y > maxY)
            {
                maxY = p.Y;
            }
        }

        // The center is the unweighted mean of joint positions.
        center /= jointCount;
        // Spans are floored at 1.0 so later divisions by the axis length never divide by zero,
        // even when every joint shares one X or one Y.
        double axisLengthX = Math.Max(1.0, maxX - minX);
        double axisLengthY = Math.Max(1.0, maxY - minY);
        // X counts as dominant unless the Y span exceeds it by more than 20%; e.g. spans of 40 in
        // X and 45 in Y give 45 <= 48, so X wins.
        bool dominantAxisIsX = axisLengthY <= axisLengthX * 1.2;
        double dominantAxisLength = dominantAxisIsX ? axisLengthX : axisLengthY;

        // Heterogeneous detection runs before any degree counting here and takes priority over the
        // other two layouts.
        var detected = DetectHeterogeneousModules(template, center);
        IsHeterogeneousMorphology = detected.IsHeterogeneous;
        Modules = detected.Modules;

        if (IsHeterogeneousMorphology)
        {
            IsRepeatingChainMorphology = false;
            RepeatedSegmentStride = 1;

            // Relies on DetectHeterogeneousModules returning the trunk module first and the branch
            // module second; muscles in neither module are not written in this branch.
            LocomotorModule wing = Modules[0];
            LocomotorModule chain = Modules[1];

            // Oscillatory module: muscles alternate between up to two groups, anti-phased by side.
            int wingGroupCount = Math.Clamp((wing.MuscleIndices.Length + 1) / 2, 1, 2);
            for (int w = 0; w < wing.MuscleIndices.Length; w++)
            {
                int muscleIndex = wing.MuscleIndices[w];
                var mus = template.Muscles[muscleIndex];
                Vector2D posA = template.Joints[mus.JointAIndex].RelativePosition;
                Vector2D posB = template.Joints[mus.JointBIndex].RelativePosition;
                // The side comes from Y relative to the center whatever the dominant axis; muscles
                // at or above the center get phase 0 and sign +1, those below get π and -1.
                double side = ((posA + posB) * 0.5 - center).Y >= 0.0 ? 1.0 : -1.0;
                // Consecutive pairs share a group: with two groups, muscles 0 and 1 go to group 0,
                // 2 and 3 to group 1, 4 and 5 back to group 0.
                int groupIndex = w / 2 % wingGroupCount;
                Assignments[muscleIndex] = new MuscleGroupAssignment
                {
                    GroupIndex = groupIndex,
                    PhaseOffset = side > 0.0 ? 0.0 : Math.PI,
                    LateralMultiplier = side
                };
            }

            // Undulatory module: muscles spread in order over the remaining groups with a travelling phase.
            int chainGroupCount = Math.Clamp(requestedAxialGroups - wingGroupCount, 2, MaxLimbGroups - wingGroupCount);
            for (int c = 0; c < chain.MuscleIndices.Length; c++)
            {
                int muscleIndex = chain.MuscleIndices[c];
                // Position runs from 0 for the first branch muscle to 1 for the last, e.g. 0,
                // 0.25, 0.5, 0.75, 1 for five muscles; the Math.Max guard keeps the divisor at
                // least 1.
                double position = (double)c / Math.Max(1, chain.MuscleIndices.Length - 1);
                // With two chain groups those five positions map to offsets 0, 0, 1, 1, and 2
                // clamped to 1, all shifted past the trunk groups.
                int groupIndex = wingGroupCount + Math.Clamp((int)(position * chainGroupCount), 0, chainGroupCount - 1);
                Assignments[muscleIndex] = new MuscleGroupAssignment
                {
                    GroupIndex = groupIndex,
                    PhaseOffset = position * Math.PI * 2.0,
                    LateralMultiplier = 0.0
                };
            }

            GroupCount = wingGroupCount + chainGroupCount;
            return;
        }

        // This count accepts each bone end on its own whenever its index is below jointCount,
        // unlike the count in DetectHeterogeneousModules, which drops the whole bone if either end
        // is out of range.
        var degree = new int[jointCount];
        for (int b = 0; b < template.Bones.Count; b++)
        {
            var bone = template.Bones[b];
            if (bone.JointAIndex < jointCount)
            {
                degree[bone.JointAIndex]++;
            }

            if (bone.JointBIndex < jointCount)
            {
                degree[bone.JointBIndex]++;
            }
        }

        int maxDegree = 0;
        int branchJointCount = 0;
        for (int j = 0; j < jointCount; j++)
        {
            if (degree[j] > maxDegree)
            {
                maxDegree = degree[j];
            }

            if (degree[j] > 2)
            {
                branchJointCount++;
            }
        }

        // Repeating chain: no joint carries more than two bones.
        if (jointCount >= 3 && muscleCount >= 1 && branchJointCount <= 1 && maxDegree <= 2)
        {
            IsRepeatingChainMorphology = true;
            RepeatedSegmentStride = 1;

            // The request is clamped to 2..min(MaxLimbGroups, muscleCount), never below 2; e.g. a
            // request of 4 with 3 muscles gives 3 groups.
            int chainGroupCount = Math.Clamp(requestedAxialGroups, 2, Math.Max(2, Math.Min(MaxLimbGroups, muscleCount)));
            for (int m = 0; m < muscleCount; m++)
            {
                var mus = template.Muscles[m];
                Vector2D posA = template.Joints[mus.JointAIndex].RelativePosition;
                Vector2D posB = template.Joints[mus.JointBIndex].RelativePosition;
                Vector2D mCenter = (posA + posB) * 0.5;

                // Along is the muscle midpoint's normalized position on the dominant axis: 0 at
                // the low edge of the bounding box and 1 at the high edge.
                double along = dominantAxisIsX
                    ? Math.Clamp((mCenter.X - minX) / dominantAxisLength, 0.0, 1.0)
                    : Math.Clamp((mCenter.Y - minY) / dominantAxisLength, 0.0, 1.0);
                double leftRightSign = dominantAxisIsX
                    ? (mCenter.Y - center.Y >= 0.0 ? 1.0 : -1.0)
                    : (mCenter.X - center.X >= 0.0 ? 1.0 : -1.0);
                // Muscles whose midpoint lies within 3.5 units of the center across the axis get
                // side sign 0, so steering leaves them alone in MapGroupModulations.
                if ((dominantAxisIsX ? Math.Abs(mCenter.Y - center.Y) : Math.Abs(mCenter.X - center.X)) <= 3.5)
                {
                    leftRightSign = 0.0;
                }

                int groupIndex;
                // Fixed thresholds for two and three groups make the first band differ from an
                // even split: two groups break at 0.4, three at 0.25 and 0.8.
                if (chainGroupCount <= 2)
                {
                    groupIndex = along <= 0.4 ? 0 : 1;
                }
                else if (chainGroupCount == 3)
                {
                    if (along <= 0.25)
                    {
                        groupIndex = 0;
                    }
                    else if (along >= 0.8)
                    {
                        groupIndex = 2;
                    }
                    else
                    {
                        groupIndex = 1;
                    }
                }
                else
                {
                    // Four or more groups split evenly: along 0.6 with 4 groups gives group 2, and
                    // along 1.0 would give 4, clamped to 3.
                    groupIndex = Math.Clamp((int)(along * chainGroupCount), 0, chainGroupCount - 1);
                }

                // Phase grows with along up to 2.5π at the far end, a wave of one and a quarter
                // cycles over the body.
                Assignments[m] = new MuscleGroupAssignment
                {
                    GroupIndex = groupIndex,
                    PhaseOffset = along * Math.PI * 2.5,
                    LateralMultiplier = leftRightSign
                };
            }

            GroupCount = chainGroupCount;
            return;
        }

        // Bilateral distribution: near-axis muscles are partitioned along the axis, the rest are paired across it.
        IsRepeatingChainMorphology = false;
        RepeatedSegmentStride = 1;

        // Muscles within 3.5 units of the center across the axis are axial; Along here is signed
        // relative to the center and is used only for sorting.
        var axialMuscles = new List<(int Muscle, double Along)>();
        var lateralMuscles = new List<int>(muscleCount);
        for (int m = 0; m < muscleCount; m++)
        {
            var mus = template.Muscles[m];
            Vector2D posA = template.Joints[mus.JointAIndex].RelativePosition;
            Vector2D posB = template.Joints[mus.JointBIndex].RelativePosition;
            Vector2D offset = (posA + posB) * 0.5 - center;
            double across = dominantAxisIsX ? offset.Y : offset.X;
            double along = dominantAxisIsX ? offset.X : offset.Y;
            if (Math.Abs(across) <= 3.5)
            {
                axialMuscles.Add((m, along));
            }
            else
            {
                lateralMuscles.Add(m);
            }
        }

        // If there are no axial muscles, groupCount stays 0 and the first lateral group becomes
        // group 0.
        int groupCount = 0;
        // Splitting needs at least two axial muscles per requested group, e.g. eight for four
        // groups; otherwise all axial muscles share group 0.
        if (axialMuscles.Count >= 2 * requestedAxialGroups && requestedAxialGroups > 1)
        {
            axialMuscles.Sort((a, b) => a.Along.CompareTo(b.Along));
            for (int k = 0; k < axialMuscles.Count; k++)
            {
                // Rank-based split: with 8 sorted muscles and 4 groups, ranks 0–1 go to group 0,
                // 2–3 to group 1, and so on.
                int groupIndex = Math.Clamp((int)((double)k / axialMuscles.Count * requestedAxialGroups), 0, requestedAxialGroups - 1);
                // Phase steps by 0.8π divided by the group count, e.g. 0, 0.2π, 0.4π, 0.6π for
                // four groups.
                Assignments[axialMuscles[k].Muscle] = new MuscleGroupAssignment
                {
                    GroupIndex = groupIndex,
                    PhaseOffset = (double)groupIndex / requestedAxialGroups * Math.PI * 0.8,
                    LateralMultiplier = 0.0
                };
            }

            groupCount = requestedAxialGroups;
        }
        else if (axialMuscles.Count > 0)
        {
            for (int k = 0; k < axialMuscles.Count; k++)
            {
                Assignments[axialMuscles[k].Muscle] = new MuscleGroupAssignment
                {
                    GroupIndex = 0,
                    PhaseOffset = 0.0,
                    LateralMultiplier = 0.0
                };
            }

            groupCount = 1;
        }

        // Lateral muscles are taken in template order; each one opens a new group, and the loop
        // stops once MaxLimbGroups groups exist even if muscles remain.
        while (lateralMuscles.Count > 0 && groupCount < MaxLimbGroups)
        {
            int muscleIndex = lateralMuscles[0];
            // Removing the muscle from the front first keeps it from being chosen as its own
            // partner.
            lateralMuscles.RemoveAt(0);

            var mus = template.Muscles[muscleIndex];
            Vector2D offset = (template.Joints[mus.JointAIndex].RelativePosition + template.Joints[mus.JointBIndex].RelativePosition) * 0.5 - center;
            double across = dominantAxisIsX ? offset.Y : offset.X;
            double along = dominantAxisIsX ? offset.X : offset.Y;
            double side = across >= 0.0 ? 1.0 : -1.0;

            int groupIndex = groupCount++;
            Assignments[muscleIndex] = new MuscleGroupAssignment
            {
                GroupIndex = groupIndex,
                PhaseOffset = side > 0.0 ? 0.0 : Math.PI,
                LateralMultiplier = side
            };

            // Look for the mirrored partner on the other side of the axis.
            int partner = -1;
            // A candidate must score below 18.0; if none does, the muscle keeps a group of its
            // own.
            double bestScore = 18.0;
            for (int l = 0; l < lateralMuscles.Count; l++)
            {
                var other = template.Muscles[lateralMuscles[l]];
                Vector2D otherOffset = (template.Joints[other.JointAIndex].RelativePosition + template.Joints[other.JointBIndex].RelativePosition) * 0.5 - center;
                double otherAcross = dominantAxisIsX ? otherOffset.Y : otherOffset.X;
                double otherAlong = dominantAxisIsX ? otherOffset.X : otherOffset.Y;
                // A mirrored partner has a similar along and an opposite across, so both terms
                // approach zero; e.g. (along 10, across 6) against (12, -5) scores 2 + 1 = 3.
                double score = Math.Abs(along - otherAlong) + Math.Abs(across + otherAcross);
                // Strict less-than keeps the earliest candidate on a tie.
                if (score < bestScore)
                {
                    bestScore = score;
                    partner = l;
                }
            }

            if (partner >= 0)
            {
                int partnerIndex = lateralMuscles[partner];
                // The partner is removed so it cannot open a group of its own later.
                lateralMuscles.RemoveAt(partner);

                var partnerMus = template.Muscles[partnerIndex];
                Vector2D partnerOffset = (template.Joints[partnerMus.JointAIndex].RelativePosition + template.Joints[partnerMus.JointBIndex].RelativePosition) * 0.5 - center;
                // The partner's phase and sign follow its own side, not the first muscle's.
                double partnerSide = (dominantAxisIsX ? partnerOffset.Y : partnerOffset.X) >= 0.0 ? 1.0 : -1.0;
                Assignments[partnerIndex] = new MuscleGroupAssignment
                {
                    GroupIndex = groupIndex,
                    PhaseOffset = partnerSide > 0.0 ? 0.0 : Math.PI,
                    LateralMultiplier = partnerSide
                };
            }
        }

        // Muscles left after the group cap all join the last group with side 0 and phases l*0.5
        // mod π, e.g. 0, 0.5, 1.0, … 3.0, then 3.5 − π ≈ 0.36.
        for (int l = 0; l < lateralMuscles.Count; l++)
        {
            Assignments[lateralMuscles[l]] = new MuscleGroupAssignment
            {
                GroupIndex = Math.Max(0, groupCount - 1),
                PhaseOffset = l * 0.5 % Math.PI,
                LateralMultiplier = 0.0
            };
        }

        // The clamp keeps the reported count within 1..MaxLimbGroups.
        GroupCount = Math.Clamp(groupCount, 1, MaxLimbGroups);
    }

    /// <summary>
    /// Maps per-group NEAT outputs (4 floats per group) into the shared delta buffers, scaled by the
    /// group's detected <c>LateralMultiplier</c> for a small, bounded differential-thrust effect.
    ///
    /// Per-group input layout (4 consecutive floats starting at <c>groupOutputs[groupIndex * 4]</c>):
    /// [0]=deltaFreq, [1]=deltaPhaseOffset, [2]=deltaAmp, [3]=gate.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public void MapGroupModulations(ReadOnlySpan<double> groupOutputs, double steering,
        Span<double> outDeltaFreq, Span<double> outDeltaPhase, Span<double> outDeltaAmp, Span<double> outGates)
    {
        // Only as many muscles as the shortest of Assignments and the four output buffers are
        // written; longer buffers keep their tails untouched.
        int muscleCount = Math.Min(Assignments.Length, Math.Min(outDeltaFreq.Length,
            Math.Min(outDeltaPhase.Length, Math.Min(outDeltaAmp.Length, outGates.Length))));

        for (int m = 0; m < muscleCount; m++)
        {
            ref readonly MuscleGroupAssignment assignment = ref Assignments[m];
            int groupBase = assignment.GroupIndex * 4;

            // Outputs missing for a group fall back to 0 for frequency, phase and amplitude and to
            // 1 for the gate, which maps to a fully open gate below.
            double groupFreq = groupBase < groupOutputs.Length ? groupOutputs[groupBase] : 0d;
            double groupPhase = groupBase + 1 < groupOutputs.Length ? groupOutputs[groupBase + 1] : 0d;
            double groupAmp = groupBase + 2 < groupOutputs.Length ? groupOutputs[groupBase + 2] : 0d;
            double groupGate = groupBase + 3 < groupOutputs.Length ? groupOutputs[groupBase + 3] : 1d;

            // Gentle lateral differential: left-side muscles (LateralMultiplier < 0) lean with
            // negative steering and right-side muscles lean with positive steering, scaled down so
            // it can't meaningfully rewrite the group's shared rhythm.
            double lateralInfluence = assignment.LateralMultiplier * steering * 0.5;

            // Lateral influence example: steering 0.5 on a left muscle (-1) gives -0.25, while
            // muscles with multiplier 0 get none.
            outDeltaFreq[m] = groupFreq * 1.2;
            // Phase is the muscle's fixed offset from the constructor plus the scaled group output
            // and the steering lean.
            outDeltaPhase[m] = assignment.PhaseOffset + (groupPhase * 0.8) + lateralInfluence;
            // Example: groupAmp 0.5 and lateralInfluence 0.25 give 1 + 0.3 + 0.075 = 1.375; the
            // result always stays within 0.1..1.8.
            outDeltaAmp[m] = Math.Clamp(1.0 + (groupAmp * 0.6) + (lateralInfluence * 0.3), 0.1, 1.8);
            // Maps an output in -1..1 linearly onto 0..1, e.g. 0 becomes 0.5; values outside are
            // clamped.
            outGates[m] = Math.Clamp((groupGate + 1.0) * 0.5, 0.0, 1.0);
        }
    }

    /// <summary>
    /// Returns the trunk module and the branch module in that order, or false with an empty array
    /// as soon as any check fails.
    /// </summary>
    private static (bool IsHeterogeneous, LocomotorModule[] Modules) DetectHeterogeneousModules(CreatureTemplate template, Vector2D center)
    {
        int jointCount = template.Joints.Count;
        int muscleCount = template.Muscles.Count;
        int boneCount = template.Bones.Count;

        // Bodies with fewer than 6 joints, 4 muscles or 4 bones are never treated as
        // heterogeneous.
        if (jointCount < 6 || muscleCount < 4 || boneCount < 4)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        var degree = new int[jointCount];
        var adjacency = new List<int>[jointCount];
        for (int i = 0; i < jointCount; i++)
        {
            adjacency[i] = new List<int>(4);
        }

        for (int b = 0; b < boneCount; b++)
        {
            var bone = template.Bones[b];
            // A bone with either end out of range is ignored completely, in both degree and
            // adjacency.
            if (bone.JointAIndex < jointCount && bone.JointBIndex < jointCount)
            {
                degree[bone.JointAIndex]++;
                degree[bone.JointBIndex]++;
                adjacency[bone.JointAIndex].Add(bone.JointBIndex);
                adjacency[bone.JointBIndex].Add(bone.JointAIndex);
            }
        }

        int maxDegree = 0;
        for (int i = 0; i < jointCount; i++)
        {
            if (degree[i] > maxDegree)
            {
                maxDegree = degree[i];
            }
        }

        // Without any joint of degree 3 or more there is no branch point for an appendage to hang
        // from.
        if (maxDegree <= 2)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        // Walk from a leaf joint until the first branch point to extract an appendage branch.
        var inBranch = new bool[jointCount];
        var branchJoints = new List<int>();
        int attachmentJoint = -1;

        // Leaves are tried in joint order and the loop stops at the first qualifying branch, so at
        // most one appendage is extracted.
        for (int start = 0; start < jointCount; start++)
        {
            if (degree[start] == 1 && !inBranch[start])
            {
                var path = new List<int>();
                int curr = start;
                int prev = -1;
                int terminus = -1;
                while (curr >= 0)
                {
                    path.Add(curr);
                    if (degree[curr] > 2)
                    {
                        terminus = curr;
                        break;
                    }

                    // At a degree-2 joint, the neighbor other than the previous joint is the next
                    // step; at a leaf whose only neighbor is prev, next stays -1 and the walk ends
                    // without a terminus.
                    int next = -1;
                    foreach (int neighbor in adjacency[curr])
                    {
                        if (neighbor != prev)
                        {
                            next = neighbor;
                            break;
                        }
                    }

                    prev = curr;
                    curr = next;
                }

                // The path includes the branch point, so three or more entries means at least two
                // appendage joints; the branch point stays out of inBranch and becomes the
                // attachment.
                if (path.Count >= 3 && terminus >= 0)
                {
                    for (int segment = 0; segment < path.Count - 1; segment++)
                    {
                        inBranch[path[segment]] = true;
                        branchJoints.Add(path[segment]);
                    }

                    attachmentJoint = terminus;
                    break;
                }
            }
        }

        if (branchJoints.Count < 2 || attachmentJoint < 0)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        // The attachment joint is added so muscles anchored on it count as appendage muscles.
        var branchSet = new HashSet<int>(branchJoints) { attachmentJoint };
        var branchMuscles = new List<int>();
        for (int m = 0; m < muscleCount; m++)
        {
            var mus = template.Muscles[m];
            if (branchSet.Contains(mus.JointAIndex) && branchSet.Contains(mus.JointBIndex))
            {
                branchMuscles.Add(m);
            }
        }

        if (branchMuscles.Count < 2)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        // The trunk is every joint outside the appendage, the attachment included, so the
        // attachment is one of the branch points counted below.
        var trunkJoints = new List<int>();
        for (int j = 0; j < jointCount; j++)
        {
            if (!inBranch[j])
            {
                trunkJoints.Add(j);
            }
        }

        double trunkMinY = double.MaxValue;
        double trunkMaxY = double.MinValue;
        int trunkBranchPoints = 0;
        for (int t = 0; t < trunkJoints.Count; t++)
        {
            int joint = trunkJoints[t];
            double y = template.Joints[joint].RelativePosition.Y;
            if (y < trunkMinY)
            {
                trunkMinY = y;
            }

            if (y > trunkMaxY)
            {
                trunkMaxY = y;
            }

            if (degree[joint] > 2)
            {
                trunkBranchPoints++;
            }
        }

        // Height uses Y only, whatever the constructor's dominant axis; e.g. a trunk spanning Y
        // from -10 to 12 (height 22) is rejected.
        double trunkHeight = trunkMaxY - trunkMinY;
        if (trunkBranchPoints < 2 || trunkHeight < 25.0)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        var trunkSet = new HashSet<int>(trunkJoints);
        var trunkMuscles = new List<int>();
        for (int m = 0; m < muscleCount; m++)
        {
            // Appendage muscles are skipped; a muscle with one end in the appendage and the other
            // beyond the attachment lands in neither list.
            if (!branchMuscles.Contains(m))
            {
                var mus = template.Muscles[m];
                if (trunkSet.Contains(mus.JointAIndex) && trunkSet.Contains(mus.JointBIndex))
                {
                    trunkMuscles.Add(m);
                }
            }
        }

        if (trunkMuscles.Count < 2)
        {
            return (false, Array.Empty<LocomotorModule>());
        }

        var oscillatory = new LocomotorModule(
            LocomotorModuleType.OscillatoryWing,
            trunkMuscles.ToArray(),
            attachmentJoint);

        var undulatory = new LocomotorModule(
            LocomotorModuleType.UndulatoryChain,
            branchMuscles.ToArray(),
            attachmentJoint);

        return (true, new LocomotorModule[] { oscillatory, undulatory });
    }
}

/*
 * Keeps a bounded log of births and, per body-plan bucket, a snapshot of the fittest living
 * creature seen. Recording, hall-of-fame updates and ancestry walks all lock the same object.
 * Ancestry is rebuilt from the log on each request by following first parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.NeuralMotor;
using Evolution.Template;
using Evolution.Config;

namespace Evolution.Ecosystem;

/// <summary>
/// 진화의 계보 기록 및 명예의 전당을 관리합니다.
/// 스레드 안전하게 탄생, 조상 역추적, 본체 종별 최고 기록을 보관합니다.
/// </summary>
public sealed class PhylogenyTracker
{
    private readonly object _lock = new();
    /// <summary>
    /// At least 100, whatever value is passed in.
    /// </summary>
    private readonly int _maxRecords;
    
    public readonly List<PhylogenyRecord> Records = new();
    public readonly Dictionary<string, HallOfFameEntry> HallOfFame = new();
    
    public PhylogenyTracker(int maxRecords = 5000)
    {
        _maxRecords = Math.Max(100, maxRecords);
    }
    
    /// <summary>
    /// 새로운 탄생 기록 등록.
    /// </summary>
    public void RecordSpawn(int creatureId, int parentAId, int parentBId, int lineageId, int generation, double fitness, string bodyPlan, double timeStamp)
    {
        lock (_lock)
        {
            Records.Add(new PhylogenyRecord
            {
                CreatureId = creatureId,
                ParentAId = parentAId,
                ParentBId = parentBId,
                LineageId = lineageId,
                Generation = generation,
                Fitness = fitness,
                BodyPlanBucket = bodyPlan,
                TimeStamp = timeStamp
            });
            
            // Trims only past 1.2 times the cap, back down to the cap; e.g. with a cap of 5000,
            // the 6001st record removes the 1001 oldest, leaving 5000.
            if (Records.Count > _maxRecords * 1.2)
            {
                int removeCount = Records.Count - _maxRecords;
                Records.RemoveRange(0, removeCount);
            }
        }
    }
    
    /// <summary>
    /// 진화된 생명체가 명예의 전당 본체 버킷의 최고 기록인지 점검하고 갱신.
    /// </summary>
    public bool CheckAndUpdateHallOfFame(CreatureAgent creature, int generation, CreatureRepository repository)
    {
        // Null or dead creatures never enter the hall of fame.
        if (creature == null || !creature.IsAlive) return false;
        
        string bucket = DetermineBucket(creature);
        double fitness = creature.Genome.Fitness;
        
        lock (_lock)
        {
            // Replaces the entry only on strictly higher fitness, so a tie keeps the earlier
            // holder.
            if (!HallOfFame.TryGetValue(bucket, out var entry) || fitness > entry.Fitness)
            {
                // The frozen copy gets the HallOfFame_ prefix, which the engine's fallback native
                // pool filters out by name.
                var frozenTemplate = creature.AnatomyTemplate.Clone();
                frozenTemplate.Name = $"HallOfFame_{bucket}";
                frozenTemplate.AddToNativePool = false; // 풀링에 얽히지 않도록 폐쇄 구성
                
                var hofEntry = new HallOfFameEntry
                {
                    BodyPlanBucket = bucket,
                    CreatureId = creature.Id,
                    LineageId = creature.Genome.LineageId,
                    Generation = generation,
                    Fitness = fitness,
                    Genome = creature.Genome.Clone(),
                    Template = frozenTemplate,
                    AchievedTimeStamp = creature.Metabolism.Age
                };
                
                HallOfFame[bucket] = hofEntry;
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// 생명체의 부모 계보를 시간 역추적하여 사슬 반환.
    /// </summary>
    public List<PhylogenyRecord> GetLineageChain(int creatureId)
    {
        var chain = new List<PhylogenyRecord>();
        lock (_lock)
        {
            // Rebuilt on every call from the current log; a repeated creature id keeps its latest
            // record.
            var map = new Dictionary<int, PhylogenyRecord>(Records.Count);
            foreach (var r in Records) map[r.CreatureId] = r;
            
            int current = creatureId;
            while (map.TryGetValue(current, out var rec))
            {
                chain.Add(rec);
                // Follows ParentA only and stops at a non-positive id or a self-reference. The
                // walk also ends when the parent's record has been trimmed, and the chain runs
                // from the creature back to its oldest known ancestor.
                if (rec.ParentAId <= 0 || rec.ParentAId == current) break;
                current = rec.ParentAId;
            }
        }
        return chain;
    }

    /// <summary>
    /// Uses the template name when it is not blank, otherwise a joint and muscle signature; e.g. 6
    /// joints and 5 muscles give "Plan_6J_5M".
    /// </summary>
    public static string DetermineBucket(CreatureAgent creature)
    {
        if (!string.IsNullOrWhiteSpace(creature.AnatomyTemplate?.Name))
            return creature.AnatomyTemplate.Name;
        return $"Plan_{creature.Joints.Count}J_{creature.Muscles.Count}M";
    }
}

/// <summary>
/// 개별 개체 탄생 계통 기록.
/// </summary>
public sealed class PhylogenyRecord
{
    public int CreatureId { get; init; }
    public int ParentAId { get; init; }
    public int ParentBId { get; init; }
    public int LineageId { get; init; }
    public int Generation { get; init; }
    public double Fitness { get; init; }
    public string BodyPlanBucket { get; init; } = "";
    /// <summary>
    /// Whatever time value the caller passes to RecordSpawn; it is stored unchanged.
    /// </summary>
    public double TimeStamp { get; init; }
}

/// <summary>
/// 명예의 전당 생명체 스냅샷 보관 구조.
/// </summary>
public sealed class HallOfFameEntry
{
    public string BodyPlanBucket { get; init; } = "";
    public int CreatureId { get; init; }
    public int LineageId { get; init; }
    public int Generation { get; init; }
    public double Fitness { get; set; }
    public NeatGenome Genome { get; set; }
    public CreatureTemplate Template { get; set; }
    /// <summary>
    /// Holds the creature's metabolic age at the moment the record was set.
    /// </summary>
    public double AchievedTimeStamp { get; set; }
}

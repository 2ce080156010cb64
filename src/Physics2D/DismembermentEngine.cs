/*
 * Handles bites on bones and their consequences. A bite damages the bone and the prey, transfers
 * energy to the predator and pushes the bone ends. When the bone breaks, it is severed, a meat
 * pellet is dropped, reusing a consumed pellet where possible, and a drifting debris particle is
 * added. Connectivity is then recomputed by a breadth-first search from the mouth joint, or from
 * joint 0 when there is no mouth joint. Unreached joints become isolated, their sensors and cilia
 * are disabled and muscles touching them are deactivated, and the creature dies if it is cut off
 * from its mouth. Search buffers are instance fields reused across calls, and joint Ids serve as
 * indices into them.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Organism;
using Raylib_cs;
using Rendering = Evolution.Rendering;

namespace Evolution.Physics2D;

/// <summary>
/// Simulates bites that damage and sever bones, spawning meat and debris and updating which body parts stay attached.
/// </summary>
public sealed class DismembermentEngine
{
    public readonly List<SeveredBiomassParticle> ActiveParticles = new();
    private readonly Queue<int> _bfsQueue = new(32);
    private readonly bool[] _visitedJoints = new bool[128];
    public int TotalAmputations;

    /// <summary>
    /// Applies bite damage at a bone contact, transfers energy to the predator and severs the bone when it breaks.
    /// </summary>
    public bool ExecuteSurgicalBite(CreatureAgent predator, CreatureAgent prey, VerletBone targetBone, BoneContactInfo contact, double biteDamage, double siphonRate, Rendering.ParticleSystem particleSystem, List<FoodPellet> foodPellets, SimulationConfig config, out bool boneAmputated)
    {
        // Returns false with no effect for an already severed bone, a dead prey or prey that is
        // still invulnerable.
        boneAmputated = false;
        if (targetBone.IsSevered || !prey.IsAlive || prey.SpawnInvulnerabilityTimer > 0.0)
        {
            return false;
        }

        bool isBroken = targetBone.ApplyStructuralDamage(biteDamage);
        // The bone takes the full damage while the prey's health takes half.
        prey.TakeDamage(biteDamage * 0.5);

        double energyCaptured = biteDamage * siphonRate;
        predator.Metabolism.GainEnergy(energyCaptured, isFromPrey: true);

        // The impact pushes along the negative contact normal, split between the ends by the
        // projection parameter. T = 0.25 puts 75% on JointA and 25% on JointB.
        Vector2D impactForce = contact.Normal * (-biteDamage * 80.0);
        targetBone.JointA.AddForce(impactForce * (1.0 - contact.SegmentProjectionT));
        targetBone.JointB.AddForce(impactForce * contact.SegmentProjectionT);

        particleSystem.EmitBurst(contact.ContactPoint, contact.Normal, 4, new Color(220, 40, 50, 255), 45.0);

        if (isBroken)
        {
            boneAmputated = true;
            ProcessBoneSeverance(prey, targetBone, contact.ContactPoint, contact.Normal, particleSystem, foodPellets, config);
        }
        return true;
    }

    /// <summary>
    /// Severs a bone, drops meat, emits a debris particle and recomputes which joints remain connected.
    /// </summary>
    public void ProcessBoneSeverance(CreatureAgent prey, VerletBone severedBone, Vector2D severancePoint, Vector2D burstNormal, Rendering.ParticleSystem particleSystem, List<FoodPellet> foodPellets, SimulationConfig config)
    {
        severedBone.IsSevered = true;
        TotalAmputations++;
        severedBone.JointA.MarkWound(4.0);
        severedBone.JointB.MarkWound(4.0);

        particleSystem.EmitBurst(severancePoint, burstNormal, 5, new Color(210, 25, 35, 230), 65.0);

        Vector2D midPoint = (severedBone.JointA.Position + severedBone.JointB.Position) * 0.5;
        int fragmentCount = 1;
        // Meat energy is 1.5 × rest length clamped to [15, 60]. A rest length of 8 gives 15 and a
        // rest length of 30 gives 45.
        double baseEnergy = System.Math.Clamp(severedBone.RestLength * 1.5, 15.0, 60.0);
        double fragmentEnergy = baseEnergy / fragmentCount;

        for (int f = 0; f < fragmentCount; f++)
        {
            // Only fragments after the first are jittered, so the first spawns at the bone's
            // midpoint.
            Vector2D offsetJitter = f == 0 ? Vector2D.Zero : new Vector2D(
                (System.Random.Shared.NextDouble() - 0.5) * 20.0,
                (System.Random.Shared.NextDouble() - 0.5) * 20.0);

            Vector2D spawnPos = midPoint + offsetJitter;

            // The first consumed pellet is reset in place. Otherwise a new pellet is appended only
            // while the list holds fewer than twice MaxFoodCount, and beyond that no meat is
            // dropped.
            bool reusedPooled = false;
            for (int i = 0; i < foodPellets.Count; i++)
            {
                FoodPellet p = foodPellets[i];
                if (p.IsConsumed)
                {
                    p.Reset(spawnPos, fragmentEnergy, FoodType.Meat, 45.0, prey.SpeciesId);
                    reusedPooled = true;
                    break;
                }
            }

            if (!reusedPooled && foodPellets.Count < (config.MaxFoodCount * 2))
            {
                foodPellets.Add(new FoodPellet(spawnPos, fragmentEnergy, FoodType.Meat, 45.0, prey.SpeciesId));
            }
        }

        // The debris inherits the bone's mean end velocity plus uniform jitter of up to ±25 on
        // each axis.
        Vector2D inheritedVelocity = new(
            ((severedBone.JointA.Velocity.X + severedBone.JointB.Velocity.X) * 0.5) + ((System.Random.Shared.NextDouble() - 0.5) * 50.0),
            ((severedBone.JointA.Velocity.Y + severedBone.JointB.Velocity.Y) * 0.5) + ((System.Random.Shared.NextDouble() - 0.5) * 50.0));

        ActiveParticles.Add(new SeveredBiomassParticle(severancePoint, inheritedVelocity, baseEnergy, 5.0, prey.SpeciesId));

        // Connectivity must be updated first, because muscle neutralization reads the IsIsolated
        // flags it sets.
        UpdateAnatomicalConnectivity(prey);
        NeutralizeSeveredMuscles(prey);
    }

    public void UpdateAnatomicalConnectivity(CreatureAgent creature)
    {
        int jCount = creature.Joints.Count;
        if (jCount == 0)
        {
            return;
        }

        // Only the first jCount entries are cleared, since later entries are never read for this
        // creature.
        Array.Clear(_visitedJoints, 0, System.Math.Min(_visitedJoints.Length, jCount));
        _bfsQueue.Clear();

        // If the root index is out of range nothing is enqueued, reachableCount stays 0 and every
        // joint becomes isolated.
        int rootIdx = (creature.Mouth != null && creature.Mouth.AttachedJoint != null)
            ? creature.Mouth.AttachedJoint.Id
            : 0;

        if (rootIdx >= 0 && rootIdx < jCount)
        {
            _visitedJoints[rootIdx] = true;
            _bfsQueue.Enqueue(rootIdx);
        }

        int reachableCount = 0;
        while (_bfsQueue.Count > 0)
        {
            int current = _bfsQueue.Dequeue();
            reachableCount++;

            // Each dequeued joint scans every bone, so the search costs joints × bones.
            foreach (VerletBone bone in creature.Bones)
            {
                if (bone.IsSevered)
                {
                    continue;
                }

                if (bone.JointA.Id == current && !_visitedJoints[bone.JointB.Id])
                {
                    _visitedJoints[bone.JointB.Id] = true;
                    _bfsQueue.Enqueue(bone.JointB.Id);
                }
                else if (bone.JointB.Id == current && !_visitedJoints[bone.JointA.Id])
                {
                    _visitedJoints[bone.JointA.Id] = true;
                    _bfsQueue.Enqueue(bone.JointA.Id);
                }
            }
        }

        // Newly isolated joints start a decay timer of 5, while already isolated joints keep their
        // running timer. Any reached joint is marked attached again.
        for (int i = 0; i < jCount; i++)
        {
            bool wasIsolated = creature.Joints[i].IsIsolated;
            creature.Joints[i].IsIsolated = !_visitedJoints[i];

            if (creature.Joints[i].IsIsolated && !wasIsolated)
            {
                creature.Joints[i].DecayTimer = 5.0;
            }
        }

        foreach (VerletBone bone in creature.Bones)
        {
            // Decay timers of severed or detached bones are capped at 5, and shorter timers are
            // left as they are.
            if ((bone.IsSevered || bone.JointA.IsIsolated || bone.JointB.IsIsolated) && bone.DecayTimer > 5.0)
            {
                bone.DecayTimer = 5.0;
            }
        }

        if (creature.Eyes != null)
        {
            for (int i = 0; i < creature.Eyes.Count; i++)
            {
                int jointIdx = creature.Eyes[i].JointIndex;
                // Sensors on isolated joints are switched off. Nothing here switches them back on.
                if (jointIdx >= 0 && jointIdx < jCount && creature.Joints[jointIdx].IsIsolated)
                {
                    creature.Eyes[i].IsOperational = false;
                }
            }
        }

        if (creature.Antennae != null)
        {
            for (int i = 0; i < creature.Antennae.Count; i++)
            {
                int jointIdx = creature.Antennae[i].JointIndex;
                if (jointIdx >= 0 && jointIdx < jCount && creature.Joints[jointIdx].IsIsolated)
                {
                    creature.Antennae[i].IsOperational = false;
                }
            }
        }

        if (creature.Cilia != null)
        {
            for (int i = 0; i < creature.Cilia.Count; i++)
            {
                int jointIdx = creature.Cilia[i].JointIndex;
                if (jointIdx >= 0 && jointIdx < jCount && creature.Joints[jointIdx].IsIsolated)
                {
                    creature.Cilia[i].IsOperational = false;
                }
            }
        }

        // Death needs more than one joint and either nothing reachable beyond the root or an
        // isolated mouth joint, so a single-joint creature never dies here.
        if (jCount > 1 && (reachableCount <= 1 || creature.Mouth?.AttachedJoint?.IsIsolated == true))
        {
            creature.IsAlive = false;
            creature.Metabolism.Energy = 0.0;
            creature.LastCauseOfDeath = CauseOfDeath.Predation;
        }
    }

    private static void NeutralizeSeveredMuscles(CreatureAgent creature)
    {
        foreach (ContractileMuscle muscle in creature.Muscles)
        {
            if (muscle.JointA.IsIsolated || muscle.JointB.IsIsolated)
            {
                muscle.IsActive = false;
            }
        }
    }

    /// <summary>
    /// Isolates joints that are not connected to the mouth joint and disables their muscles.
    /// </summary>
    public static void SanitizeAnatomyAtBirth(CreatureAgent creature)
    {
        // Runs the same search with freshly allocated buffers. Unlike the update path, it sets the
        // decay timer of unattached joints to 0.
        int jCount = creature.Joints.Count;
        if (jCount <= 1)
        {
            return;
        }

        bool[] attached = new bool[jCount];
        Queue<int> q = new(jCount);
        int rootIdx = (creature.Mouth != null && creature.Mouth.AttachedJoint != null)
            ? creature.Mouth.AttachedJoint.Id
            : 0;

        if (rootIdx >= 0 && rootIdx < jCount)
        {
            attached[rootIdx] = true;
            q.Enqueue(rootIdx);
        }

        while (q.Count > 0)
        {
            int current = q.Dequeue();
            foreach (VerletBone bone in creature.Bones)
            {
                if (bone.IsSevered)
                {
                    continue;
                }

                if (bone.JointA.Id == current && !attached[bone.JointB.Id])
                {
                    attached[bone.JointB.Id] = true;
                    q.Enqueue(bone.JointB.Id);
                }
                else if (bone.JointB.Id == current && !attached[bone.JointA.Id])
                {
                    attached[bone.JointA.Id] = true;
                    q.Enqueue(bone.JointA.Id);
                }
            }
        }

        for (int i = 0; i < jCount; i++)
        {
            if (!attached[i])
            {
                creature.Joints[i].IsIsolated = true;
                creature.Joints[i].DecayTimer = 0.0;
            }
        }

        NeutralizeSeveredMuscles(creature);
    }

    public void UpdateParticles(double dt, double fluidDamping)
    {
        // Iterating backward keeps RemoveAt from skipping the next particle.
        for (int i = ActiveParticles.Count - 1; i >= 0; i--)
        {
            SeveredBiomassParticle p = ActiveParticles[i];
            p.Update(dt, fluidDamping);
            if (p.IsConsumed)
            {
                ActiveParticles.RemoveAt(i);
            }
        }
    }
}

/// <summary>
/// Drifting debris from a severed bone that expires after a fixed lifetime.
/// </summary>
public sealed class SeveredBiomassParticle
{
    public Vector2D Position;
    public Vector2D Velocity;
    public double Energy;
    public double Radius;
    public double LifeTime;
    public bool IsConsumed;
    public int SpeciesSourceId;

    public SeveredBiomassParticle(Vector2D pos, Vector2D vel, double energy, double radius, int speciesId)
    {
        Position = pos;
        Velocity = vel;
        Energy = energy;
        Radius = radius;
        // Each particle expires 5.0 time units after creation, once Update has subtracted that
        // much dt.
        LifeTime = 5.0;
        IsConsumed = false;
        SpeciesSourceId = speciesId;
    }

    public void Update(double dt, double fluidDamping)
    {
        if (IsConsumed)
        {
            return;
        }

        Position += Velocity * dt;
        // Damping is applied once per call and does not scale with dt. A fluidDamping of 0.05
        // multiplies velocity by 0.9 on each update.
        Velocity *= 1.0 - (fluidDamping * 2.0);

        LifeTime -= dt;
        if (LifeTime <= 0.0)
        {
            IsConsumed = true;
        }
    }
}

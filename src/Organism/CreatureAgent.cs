/*
 * Builds and runs one simulated swimmer: a body of Verlet joints, bones and contractile muscles
 * with eyes, antennae, cilia and a mouth, driven by a central pattern generator and a NEAT
 * network. FromTemplate turns a template into world-space physics objects at the configured scale
 * and picks a genome, and the constructor adjusts that genome's CPG genes, sensor inputs and
 * outputs to the body before it builds the layered brain. Each tick UpdateNeuralMotor moves the
 * sensory organs, refreshes the sensor array and hands control to the neural and hunting helpers.
 * UpdateMetabolism then charges energy, adds to the thrust and reward sums through
 * StepDenseReward, writes the genome's fitness and marks death. ResetKinematics puts the same body
 * back at a new spawn point for another run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.Physics2D;
using Evolution.Template;
using Evolution.Config;
using Evolution.NeuralMotor;

namespace Evolution.Organism;

/// <summary>
/// One instance can be reused across runs: ResetKinematics clears the per-run counters and restores
/// bones, muscles, joints and sensors instead of building a new agent.
/// </summary>
public sealed class CreatureAgent
{
    public readonly int Id;
    /// <summary>
    /// Stays 1 unless the template-based constructor is given a species id.
    /// </summary>
    public int SpeciesId = 1;
    public string LineageName { get; set; }
    
    // Anatomy Modules
    public readonly List<VerletJoint> Joints;
    public readonly List<VerletBone> Bones;
    public readonly List<ContractileMuscle> Muscles;
    public readonly List<ArticulatedCilium> Cilia;
    public readonly MouthComponent Mouth;
    public readonly List<EyeSensor> Eyes;
    public readonly List<AntennaSensor> Antennae;
    /// <summary>
    /// Chosen once in the constructor from the eye list by stalk angle, and possibly the same
    /// object as PrimaryRightEye.
    /// </summary>
    public readonly EyeSensor? PrimaryLeftEye;
    public readonly EyeSensor? PrimaryRightEye;
    public readonly AntennaSensor? PrimaryLeftAntenna;
    public readonly AntennaSensor? PrimaryRightAntenna;
    
    // Neural Architecture
    public readonly CrippledLocomotionController LocomotionAdapter = new CrippledLocomotionController();

    /// <summary>
    /// One oscillator per muscle, each built in FromTemplate with a phase offset that grows with
    /// the muscle's distance from the mouth; ResetKinematics resets them all.
    /// </summary>
    public readonly CPGOscillator[] CPGOscillators;
    /// <summary>
    /// Built from genome.CPG only after that genome has been resized to the body's muscle count, so
    /// gene i and muscle i line up.
    /// </summary>
    public CentralPatternGenerator CPG { get; private set; }
    /// <summary>
    /// Taken from the precomputed detector when one is passed in; its ExpectedNeatOutputs sets how
    /// many outputs the genome is adjusted to.
    /// </summary>
    public LimbGroupDetector LimbDetector { get; private set; }
    public readonly LayeredBrain LayeredBrain;
    /// <summary>
    /// UpdateMetabolism overwrites Genome.Fitness on every tick, so the value always reflects the
    /// latest tick's totals.
    /// </summary>
    public NeatGenome Genome;
    /// <summary>
    /// Set in the constructor to LayeredBrain.Network, so it and LayeredBrain refer to one network
    /// object.
    /// </summary>
    public NeatNetwork Brain;
    public readonly AntiLoopingController AntiLooping;
    public readonly SensoryArray Sensors;
    /// <summary>
    /// Environmental and affective sensor inputs in front of the 2 CPG phase channels per muscle.
    /// </summary>
    public const int EnvironmentalSensorCount = SensoryArray.SensorCount;
    public readonly Metabolism Metabolism;
    public readonly NeuralMotorExploration Exploration;
    public readonly Evolution.Template.CreatureTemplate AnatomyTemplate;

    public readonly ArchetypeCPGController ArchetypeController = new ArchetypeCPGController();
    public readonly UniversalForagingBrain ForagingBrain = new UniversalForagingBrain();

    // Culture & Visual State
    public CauseOfDeath LastCauseOfDeath = CauseOfDeath.None;
    public int TotalSuccessfulEvasions = 0;
    public double LastDamageReceived = 0;
    public double TotalDamageTaken = 0;
    public double TotalForwardThrust = 0;
    public Vector2D SpawnPosition;
    public bool IsAlive = true;
    /// <summary>
    /// Seconds of protection after spawn: while positive, TakeDamage returns at once;
    /// UpdateMetabolism counts it down toward zero and ResetKinematics sets it back to 4.
    /// </summary>
    public double SpawnInvulnerabilityTimer = 4.0;
    
    // State Machine
    public AgentBehaviorState CurrentState = AgentBehaviorState.Foraging;
    public AgentBehaviorState PreviousState = AgentBehaviorState.Foraging;
    public double StateTimer = 0;
    
    // Alarm Pheromones
    public double AlarmPheromone = 0;
    
    // Scavenging/Cannibalism Trackers
    public int TotalMeatConsumed = 0;
    /// <summary>
    /// These counters and the mating fields below are left unchanged by ResetKinematics.
    /// </summary>
    public int TotalCarcassesScavenged = 0;
    
    // Threat Tracking
    public bool IsInThreatEncounter = false;
    public double ThreatEncounterTimer = 0;
    public bool WasBittenDuringEncounter = false;
    
    // Mating Ritual Tracking
    public int CurrentMatingPartnerId = -1;
    public double MatingProximityTimer = 0;
    public double MatingCooldownTimer = 0;
    public double RecentBondGlowTimer = 0.0;
    public bool HasFormedLiveBondThisEpoch = false;
    public int TotalLiveMatingBondsFormed = 0;

    // Richer Behavior Descriptor (6D BC)
    public BehaviorDescriptor Behavior;

    // General Foraging Competency (Pillar Tracking fields)
    public Evolution.Ecosystem.CreatureCompetencyPillars Competency;

    /// <summary>
    /// Any index other than 0 reads module 1, so index 5 returns the same as index 1.
    /// </summary>
    public double GetModuleThrust(int moduleIndex) => moduleIndex == 0 ? Module0ForwardThrust : Module1ForwardThrust;
    public double GetModuleWork(int moduleIndex) => moduleIndex == 0 ? Module0MechanicalWork : Module1MechanicalWork;
    /// <summary>
    /// True once the locomotion adapter has counted at least one severed bone since its last
    /// anatomical update.
    /// </summary>
    public bool HasAmputations => LocomotionAdapter.SeveredBonesCount > 0;

    // Biomechanical thrust attribution per locomotor module
    public double Module0ForwardThrust = 0;
    /// <summary>
    /// The thrust and work totals only grow while the limb detector reports a heterogeneous body
    /// with at least two modules; otherwise they stay at 0.
    /// </summary>
    public double Module1ForwardThrust = 0;
    public double Module0MechanicalWork = 0;
    public double Module1MechanicalWork = 0;
    public double Module0ActiveDuration = 0;
    public double Module1ActiveDuration = 0;
    /// <summary>
    /// Both entries start at 1.0; UpdateMetabolism counts a module as active for the tick while its
    /// entry is above 0.25.
    /// </summary>
    public readonly double[] SmoothedModuleGating = new double[] { 1.0, 1.0 };

    // Cumulative reward tracking
    public double CumulativeDenseReward = 0;
    /// <summary>
    /// These sums add one raw per-tick value, without multiplying by dt, so their size depends on
    /// the tick count; StepDenseReward divides forward velocity by TicksAlive to get a mean.
    /// </summary>
    public double AccumulatedForwardVelocity = 0;
    public double AccumulatedLateralVelocity = 0;
    public double AccumulatedEnergyCost = 0;
    public double AccumulatedJerk = 0;
    public double AccumulatedGaitSymmetry = 0;
    /// <summary>
    /// Increased once per StepDenseReward call; the looping check waits until it passes 180 and the
    /// coordination bonus until it passes 30.
    /// </summary>
    public int TicksAlive = 0;
    /// <summary>
    /// History for the jerk estimate: velocity and acceleration of each joint on the last call,
    /// reallocated whenever the joint count differs.
    /// </summary>
    private Evolution.Physics2D.Vector2D[] _prevJointVelocities;
    private Evolution.Physics2D.Vector2D[] _prevJointAccelerations;
    /// <summary>
    /// Unit heading of actual travel, eased toward the current velocity direction; it starts along
    /// +X and is not cleared by ResetKinematics.
    /// </summary>
    private Evolution.Physics2D.Vector2D _smoothedTravelDirection = Vector2D.UnitX;
    /// <summary>
    /// Seeded from the id (id 3 gives 3 × 1009 + 7 = 3034), so each agent id draws a repeatable
    /// stream in the neural step.
    /// </summary>
    private readonly Random _agentRng;

    // Epigenetic Plasticity Cache
    private Dictionary<int, double> _cachedEpigeneticDeltas;

    /// <summary>
    /// Returns per-connection weight changes of the live network against the genome, keyed by
    /// innovation number. The first call builds the dictionary; every later call returns that same
    /// object without recomputing.
    /// </summary>
    public Dictionary<int, double> GetEpigeneticDeltas()
    {
        if (_cachedEpigeneticDeltas != null)
            return _cachedEpigeneticDeltas;

        _cachedEpigeneticDeltas = new Dictionary<int, double>();
        var currentNet = LayeredBrain?.Network;
        // With no network or no genome the empty dictionary is cached and returned from then on.
        if (currentNet == null || Genome == null)
            return _cachedEpigeneticDeltas;

        // Index baseline genetic weights for O(1) lookup
        var baselineWeights = new Dictionary<int, double>(Genome.Connections.Count);
        // If two genome connections share an innovation number, the later one's weight is the
        // baseline.
        for (int i = 0; i < Genome.Connections.Count; i++)
        {
            var c = Genome.Connections[i];
            baselineWeights[c.InnovationNumber] = c.Weight;
        }

        // Compute deltas between current neural connection weights and baseline genetic weights
        int fastConnCount = currentNet.FastConnectionCount;
        for (int i = 0; i < fastConnCount; i++)
        {
            currentNet.GetFastConnectionInfo(i, out int innov, out double currentWeight);
            // Network connections whose innovation number is not in the genome are skipped.
            if (baselineWeights.TryGetValue(innov, out double baselineWeight))
            {
                double delta = currentWeight - baselineWeight;
                // Changes of 1e-6 or less count as no change, so a weight of 0.5000004 against 0.5
                // is left out.
                if (Math.Abs(delta) > 1e-6)
                {
                    _cachedEpigeneticDeltas[innov] = delta;
                }
            }
        }

        return _cachedEpigeneticDeltas;
    }

    /// <summary>
    /// The genome must not be null, because its CPG field is read and may be replaced; the genome
    /// object is changed in place by the CPG fix-up and both reconcile calls. A null template falls
    /// back to the fish template.
    /// </summary>
    public CreatureAgent(int id, string lineageName, List<VerletJoint> joints, List<VerletBone> bones, 
                         List<ContractileMuscle> muscles, List<ArticulatedCilium> cilia, MouthComponent mouth,
                         List<EyeSensor> eyes, List<AntennaSensor> antennae,
                         CPGOscillator[] cpgOscillators, NeatGenome genome, NeatNetwork brain,
                         Vector2D spawnPos, double initialEnergy,
                         Evolution.Template.CreatureTemplate template = null, SimulationConfig config = null, LimbGroupDetector precomputedDetector = null)
    {
        Id = id;
        LineageName = lineageName;
        Joints = joints;
        Bones = bones;
        Muscles = muscles;
        Cilia = cilia;
        Mouth = mouth;
        Eyes = eyes;
        Antennae = antennae;
        CPGOscillators = cpgOscillators;
        Genome = genome;
        AnatomyTemplate = template ?? Evolution.Template.CreatureTemplate.CreateFish();
        
        // The first eye with stalk angle ≤ 0 becomes left and the first with angle > 0 becomes
        // right. If none qualifies for left, eye 0 is used, so with angles 0.3 and 0.5 both
        // primaries end up as the 0.3 eye; a single eye leaves right as null.
        EyeSensor leftEye = null, rightEye = null;
        for (int i = 0; i < eyes.Count; i++)
        {
            var eye = eyes[i];
            if (eye.StalkAngle <= 0 && leftEye == null) leftEye = eye;
            else if (eye.StalkAngle > 0 && rightEye == null) rightEye = eye;
        }
        if (leftEye == null && eyes.Count > 0) leftEye = eyes[0];
        if (rightEye == null && eyes.Count > 1) rightEye = eyes[1];
        PrimaryLeftEye = leftEye;
        PrimaryRightEye = rightEye;

        // Same selection by BaseAngle as for the eyes, with antenna 0 and antenna 1 as fallbacks.
        AntennaSensor leftAnt = null, rightAnt = null;
        for (int i = 0; i < antennae.Count; i++)
        {
            var ant = antennae[i];
            if (ant.BaseAngle <= 0 && leftAnt == null) leftAnt = ant;
            else if (ant.BaseAngle > 0 && rightAnt == null) rightAnt = ant;
        }
        if (leftAnt == null && antennae.Count > 0) leftAnt = antennae[0];
        if (rightAnt == null && antennae.Count > 1) rightAnt = antennae[1];
        PrimaryLeftAntenna = leftAnt;
        PrimaryRightAntenna = rightAnt;
        
        // Ensure CPG genome has a gene for every muscle, and CPG is constructed
        // from the SAME muscle list it will drive. Older saved genomes may have
        // fewer muscles than the body — we resize, never assume count.
        double maxPhase = config?.CPG_PhaseGradient ?? 0.6;
        // A missing CPG genome gets defaults for every muscle: base frequency 1.5 and the
        // configured phase gradient, or 0.6 without a config.
        if (genome.CPG == null)
        {
            genome.CPG = CPGGenome.CreateDefault(muscles.Count, baseFrequency: 1.5, phaseGradient: maxPhase);
        }
        else if (genome.CPG.MuscleCount != muscles.Count)
        {
            // The mismatch is written to standard error before the genes are resized to the body's
            // muscle count.
            System.Console.Error.WriteLine($"[CPG RECONCILE] Creature {id}: genome.CPG.MuscleCount={genome.CPG.MuscleCount} " +
                $"!= body muscles.Count={muscles.Count}. Resizing.");
            genome.CPG = CPGGenome.ResizeToMatch(genome.CPG, muscles.Count, phaseGradient: maxPhase);
        }
        
        // Built from the fixed-up genome and the very muscle list it drives, so gene count and
        // muscle count match.
        CPG = new CentralPatternGenerator(genome.CPG, muscles);
        int subgroups = config != null ? config.AxialLimbSubgroups : 4;
        // Without a config the detector uses 4 axial subgroups.
        LimbDetector = precomputedDetector ?? new LimbGroupDetector(AnatomyTemplate, subgroups);
        
        // Compute static behavioral archetype descriptor from CPG gene (0.0 = Burst, 2.0 = Cruise)
        Behavior = new BehaviorDescriptor(0.0, genome.CPG.Genes.Length > 0 ? genome.CPG.Genes[0].Frequency : 1.5, 1.0);
        
        // Reconcile genome 41 input indices to match created structural muscle topology count
        NeatGenome.ReconcileGenomeSensors(genome, muscles.Count);
        
        // Reconcile genome output topology count to match anatomical LimbGroupDetector topology (exactly N outputs)
        NeatGenome.ReconcileGenomeOutputs(genome, LimbDetector.ExpectedNeatOutputs);
        
        // Without a config the Hebbian learning rate is 0.045.
        double hebbianEta = config != null ? config.HebbianLearningRate : 0.045;
        LayeredBrain = new LayeredBrain(genome, hebbianEta);
        Brain = LayeredBrain.Network;
        
        AntiLooping = new AntiLoopingController();
        AntiLooping.Reset(spawnPos);
        Sensors = new SensoryArray();
        Metabolism = new Metabolism(initialEnergy, 450.0);
        Exploration = new NeuralMotorExploration(muscles.Count);
        
        SpawnPosition = spawnPos;
        ArchetypeController.Initialize(this);
        ForagingBrain.Reset(spawnPos);
        
        // Same seed formula as in the other constructor, so an id gives the same stream either
        // way.
        _agentRng = new Random(id * 1009 + 7);
    }

    /// <summary>
    /// Builds a complete agent with FromTemplate and copies its references, so this agent shares
    /// joints, muscles, genome, brain and metabolism with that temporary object. The locomotion
    /// adapter, archetype controller and foraging brain are this object's own fresh instances,
    /// which is why the controller is initialized again with this. Because config.InitialEnergy is
    /// passed, FromTemplate swaps it for the complexity-scaled energy.
    /// </summary>
    public CreatureAgent(int id, CreatureTemplate template, Vector2D spawnPos, NeatGenome genome, 
                         int speciesId, string lineageName, SimulationConfig config)
    {
        var agent = FromTemplate(id, template, genome, spawnPos, config.InitialEnergy, config);
        
        Id = agent.Id;
        LineageName = lineageName;
        Joints = agent.Joints;
        Bones = agent.Bones;
        Muscles = agent.Muscles;
        Cilia = agent.Cilia;
        Mouth = agent.Mouth;
        Eyes = agent.Eyes;
        Antennae = agent.Antennae;
        PrimaryLeftEye = agent.PrimaryLeftEye;
        PrimaryRightEye = agent.PrimaryRightEye;
        PrimaryLeftAntenna = agent.PrimaryLeftAntenna;
        PrimaryRightAntenna = agent.PrimaryRightAntenna;
        CPGOscillators = agent.CPGOscillators;
        Genome = agent.Genome;
        CPG = agent.CPG;
        LimbDetector = agent.LimbDetector;
        Behavior = agent.Behavior;
        LayeredBrain = agent.LayeredBrain;
        Brain = agent.Brain;
        AntiLooping = agent.AntiLooping;
        Sensors = agent.Sensors;
        Metabolism = agent.Metabolism;
        Exploration = agent.Exploration;
        SpawnPosition = agent.SpawnPosition;
        
        // The only place SpeciesId is set from outside its default.
        SpeciesId = speciesId;
        AnatomyTemplate = template;
        _agentRng = new Random(id * 1009 + 7);
        ArchetypeController.Initialize(this);
        ForagingBrain.Reset(spawnPos);
    }

    /// <summary>
    /// Gives bodies with more muscles than the reference count more starting energy, with the bonus
    /// capped at +150 %. Example: reference 10, 16 muscles, scale factor 0.5 gives ratio 0.6, bonus
    /// 0.3 and 1.3 × InitialEnergy; 10 or fewer muscles get exactly InitialEnergy.
    /// </summary>
    public static double CalculateEffectiveInitialEnergy(CreatureTemplate template, SimulationConfig config)
    {
        int muscleCount = template.Muscles?.Count ?? 0;
        double multiplier = 1.0;
        if (muscleCount > config.ReferenceMuscleCount)
        {
            double complexityRatio = (double)(muscleCount - config.ReferenceMuscleCount) / config.ReferenceMuscleCount;
            multiplier += Math.Min(1.5, complexityRatio * config.ComplexityEnergyScaleFactor);
        }
        return config.InitialEnergy * multiplier;
    }

    /// <summary>
    /// Radius is the largest distance from the live-joint centroid to any joint, isolated joints
    /// included, and never below 30; with no joints it is 30.
    /// </summary>
    public double ComputeBodyRadius()
    {
        if (Joints.Count == 0) return 30.0;
        Vector2D centroid = GetCentroid();
        double maxDistSq = 30.0 * 30.0;
        for (int i = 0; i < Joints.Count; i++)
        {
            double distSq = Vector2D.DistanceSquared(centroid, Joints[i].Position);
            if (distSq > maxDistSq) maxDistSq = distSq;
        }
        return Math.Sqrt(maxDistSq);
    }

    /// <summary>
    /// Builds joints, then bones and muscles between them, then sensors, the mouth, the oscillator
    /// bank, the limb detector and the genome in that order, because each later step reads the ones
    /// before it. The template must have at least one joint, since joints[0] is read for the mouth.
    /// </summary>
    public static CreatureAgent FromTemplate(int id, CreatureTemplate template, NeatGenome genome, 
                                              Vector2D spawnPos, double initialEnergy, SimulationConfig config = null)
    {
        config ??= new SimulationConfig();
        var joints = new List<VerletJoint>();
        var bones = new List<VerletBone>();
        var muscles = new List<ContractileMuscle>();
        var eyes = new List<EyeSensor>();
        var antennae = new List<AntennaSensor>();
        var cilia = new List<ArticulatedCilium>();
        
        // Every template length (positions, bone widths, stalks, eyeballs, feed radius) is
        // multiplied by this scale.
        double scale = config.CreatureScale;
        
        for (int i = 0; i < template.Joints.Count; i++)
        {
            var tJoint = template.Joints[i];
            var worldPos = spawnPos + tJoint.RelativePosition * scale;
            // Joint drag coefficient: lower values allow passive flexion to reach structural stretch equilibrium faster under load,
            // driving structural force inside bone PID loop toward saturation for peak predatory and forage attack bursts.
            joints.Add(new VerletJoint(i, worldPos, tJoint.Mass, dragCoefficient: 5.0));
        }
        
        for (int i = 0; i < template.Bones.Count; i++)
        {
            var tBone = template.Bones[i];
            // Bones that name a joint index past the end are skipped, but kept bones still use the
            // template index as their id, so ids may have gaps.
            if (tBone.JointAIndex < joints.Count && tBone.JointBIndex < joints.Count)
            {
                // Contractible body structural bones scaled at 28.0 to provide a powerful Hookean reaction
                bones.Add(new VerletBone(i, joints[tBone.JointAIndex], joints[tBone.JointBIndex], Math.Max(0.18, tBone.Width * scale), 28.0));
            }
        }
        
        for (int i = 0; i < template.Muscles.Count; i++)
        {
            var tMuscle = template.Muscles[i];
            if (tMuscle.JointAIndex < joints.Count && tMuscle.JointBIndex < joints.Count)
            {
                double stiffness = tMuscle.Stiffness;
                double damping = tMuscle.Damping;
                // Gene i of the genome's CPG scales the template's muscle i; without a CPG genome
                // or past the gene count, the template stiffness and damping are used unchanged.
                if (genome?.CPG != null && i < genome.CPG.Genes.Length)
                {
                    stiffness *= genome.CPG.Genes[i].StiffnessMultiplier;
                    damping *= genome.CPG.Genes[i].DampingMultiplier;
                }
                muscles.Add(new ContractileMuscle(i, joints[tMuscle.JointAIndex], joints[tMuscle.JointBIndex], stiffness, damping, tMuscle.Amplitude));
            }
        }
        
        for (int i = 0; i < template.Sensors.Count; i++)
        {
            var tSensor = template.Sensors[i];
            // The joint index is clamped into range; with no joints at all every sensor is
            // skipped.
            int jIdx = Math.Clamp(tSensor.AttachedJointIndex, 0, Math.Max(0, joints.Count - 1));
            if (joints.Count == 0) continue;
            
            Vector2D jWorldPos = joints[jIdx].Position;
            
            switch (tSensor.Type)
            {
                case SensorOrganType.Eye:
                    // Eyeball radius has a floor of 2 world units after scaling.
                    eyes.Add(new EyeSensor(jIdx, tSensor.LocalSocketOffset * scale, tSensor.BaseAngle, tSensor.StalkLength * scale, tSensor.FOV, tSensor.Range, tSensor.PupilOffsetAngle, Math.Max(2.0, tSensor.EyeballRadius * scale)));
                    break;
                case SensorOrganType.Antenna:
                    var ant = new AntennaSensor(jIdx, tSensor.LocalSocketOffset * scale, tSensor.BaseAngle, tSensor.StalkLength * scale, tSensor.SegmentCount, config.AntennaSpringStiffness);
                    ant.InitPositions(jWorldPos, 0.0);
                    antennae.Add(ant);
                    break;
                case SensorOrganType.Cilium:
                    // The centroid of all joints is recomputed for each cilium and used to set its
                    // starting pose.
                    Vector2D centroid = Vector2D.Zero;
                    for (int j = 0; j < joints.Count; j++) centroid += joints[j].Position;
                    if (joints.Count > 0) centroid /= joints.Count;
                    
                    var cil = new ArticulatedCilium(jIdx, tSensor.LocalSocketOffset * scale, tSensor.BaseAngle, tSensor.StalkLength * scale, tSensor.SegmentCount, tSensor.Amplitude, tSensor.Frequency, tSensor.PhaseOffset, tSensor.FlexuralStiffness);
                    cil.InitPositions(jWorldPos, 0.0, centroid);
                    cilia.Add(cil);
                    break;
            }
        }
        
        // The mouth goes on the first joint flagged for a mouth that some bone touches, taking
        // that joint's mouth type. If none qualifies it stays herbivore and sits on the first
        // bone's JointA, or on joint 0 when there are no bones.
        var mouthType = MouthType.Herbivore;
        VerletJoint mouthAttachJoint = joints[0];
        bool jointHasMouth = false;
        for (int i = 0; i < template.Joints.Count; i++)
        {
            if (template.Joints[i].HasMouth && i < joints.Count)
            {
                var candidateJoint = joints[i];
                if (bones.Exists(b => b.JointA == candidateJoint || b.JointB == candidateJoint))
                {
                    mouthType = template.Joints[i].MouthType;
                    mouthAttachJoint = candidateJoint;
                    jointHasMouth = true;
                    break;
                }
            }
        }
        if (!jointHasMouth && bones.Count > 0)
        {
            mouthAttachJoint = bones[0].JointA;
        }
        
        // Larger bodies get a wider feed radius: 10 joints give (10 − 4) × 0.05 = 0.3, so 1.3 ×
        // FeedRadius × scale; the bonus stops at 0.8 from 20 joints on, and under 4 joints
        // Math.Max keeps the plain radius.
        double feedRadius = Math.Max(config.FeedRadius, config.FeedRadius * (1.0 + Math.Min(0.8, (joints.Count - 4) * 0.05))) * scale;
        MouthComponent mouth = new MouthComponent(mouthType, mouthAttachJoint, feedRadius, config.BiteDamage, config.SiphonRate);
        
        // Instantiate CPGOscillator banks with spatial phase gradient proportional to joint distance from mouth
        var cpgOscillatorBank = new CPGOscillator[muscles.Count];
        double baseUnitLength = config.BodyBoneLength * scale;
        for (int i = 0; i < muscles.Count; i++)
        {
            var muscle = muscles[i];
            double distA = Vector2D.Distance(muscle.JointA.Position, mouthAttachJoint.Position);
            double distB = Vector2D.Distance(muscle.JointB.Position, mouthAttachJoint.Position);
            double avgDist = (distA + distB) * 0.5;
            // The body bone length is the distance unit, floored at 1 so the division below cannot
            // blow up.
            double normalizedDist = Math.Max(1.0, baseUnitLength);
            
            // Example: bone length 10 at scale 1, a muscle averaging 25 from the mouth and
            // gradient 0.6 give 25 / 10 × 0.6 = 1.5.
            double spatialGrad = (avgDist / normalizedDist) * config.CPG_PhaseGradient;
            cpgOscillatorBank[i] = new CPGOscillator(config.CPG_TonicDrive, config.CPG_InhibitionWeight, config.CPG_TimeConstant, spatialGrad);
        }
        
        // The detector is cached on the template object, so all agents built from one template
        // share a single instance.
        var limbDetector = template.CachedLimbDetector as LimbGroupDetector;
        if (limbDetector == null)
        {
            limbDetector = new LimbGroupDetector(template, axialSubgroups: config.AxialLimbSubgroups);
            template.CachedLimbDetector = limbDetector;
        }
        
        int expectedOutputs = limbDetector.ExpectedNeatOutputs;
        // A missing genome gets a minimal one with the environmental sensors plus two CPG phase
        // inputs per muscle and the detector's output count, seeded by the id so it can be
        // repeated.
        NeatGenome actualGenome = genome ?? NeatGenome.CreateMinimal(EnvironmentalSensorCount + (muscles.Count * 2), expectedOutputs, new Random(id), new InnovationTracker(0), config);
        
        // Inherit/Assign lineage family name from parent genome's lineage ID if not explicitly assigned
        if (actualGenome.LineageId == -1)
        {
            // A lineage id of −1 marks an unassigned lineage, which then takes this agent's id.
            actualGenome.LineageId = id;
        }
        
        // Reconcile genome 41 input indices to match created structural muscle topology count
        NeatGenome.ReconcileGenomeSensors(actualGenome, muscles.Count);

        // Reconcile genome output topology count to match anatomical LimbGroupDetector topology (exactly N outputs)
        NeatGenome.ReconcileGenomeOutputs(actualGenome, expectedOutputs);

        // The network is built from the already reconciled genome; the constructor then reconciles
        // it again and builds its own layered brain from it.
        var brain = new NeatNetwork(actualGenome);
        
        double effectiveEnergy = initialEnergy;
        // An energy that is zero or below, or equal to the config default, is replaced by the
        // muscle-scaled value, so a caller that passes any other amount keeps it exactly.
        if (initialEnergy <= 0 || Math.Abs(initialEnergy - config.InitialEnergy) < 0.0001)
        {
            effectiveEnergy = CalculateEffectiveInitialEnergy(template, config);
        }
        
        var agent = new CreatureAgent(id, template.Name, joints, bones, muscles, cilia, mouth, eyes, antennae, cpgOscillatorBank, 
                                      actualGenome, brain, spawnPos, effectiveEnergy, template, config, limbDetector);
        
        // Max energy is at least twice the starting energy, so a scaled start of 130 allows at
        // least 260.
        agent.Metabolism.MaxEnergy = Math.Max(config.MaxEnergy, effectiveEnergy * 2.0);
        // Runs after the agent exists, so it sees the finished bones, joints and mouth.
        Physics2D.DismembermentEngine.SanitizeAnatomyAtBirth(agent);
        
        return agent;
    }

    /// <summary>
    /// Per-tick order: decay the pheromone, refresh the anatomy counts, take the heading, move
    /// antennae, eyes and cilia, then read the sensor array, run the foraging evaluation, the
    /// neural step and, for carnivores, hunting. Organs on isolated or out-of-range joints are
    /// marked not operational here, and only ResetKinematics turns them back on.
    /// </summary>
    public void UpdateNeuralMotor(List<Evolution.Ecosystem.FoodPellet> foodList, List<CreatureAgent> creatures,
                                   List<Evolution.Ecosystem.TrophicZone> upwellings, List<OceanObstacle> obstacles,
                                   Vector2D localFluidVelocity, double dt, SimulationConfig config,
                                   SpatialHashGrid foodGrid = null, SpatialHashGrid creatureGrid = null,
                                   double ambientLight = 1.0)
    {
        if (!IsAlive) return;
        
        // Exponential decay with a 0.8 s time constant: after 0.8 s a level of 1.0 falls to about
        // 0.37, and once it is 0.0001 or below it is set to exactly zero.
        if (AlarmPheromone > 0.0001)
        {
            AlarmPheromone = Math.Max(0.0, AlarmPheromone * Math.Exp(-dt / 0.8));
        }
        else
        {
            AlarmPheromone = 0.0;
        }
        
        // Update log counts and track which axes have active muscles for gating
        LocomotionAdapter.UpdateAnatomicalState(Joints, Bones, Muscles);
        
        var forward = GetForwardDirection();
        var normal = forward.Perpendicular;
        // Heading in radians from +X, shared by every organ update in this call.
        double bodyHeading = System.Math.Atan2(forward.Y, forward.X);
        
        // 1. Update Antennae (running at full physics rate dt to minimize lag and trace latency)
        for (int i = 0; i < Antennae.Count; i++)
        {
            var ant = Antennae[i];
            if (ant.JointIndex < Joints.Count && !Joints[ant.JointIndex].IsIsolated)
            {
                ant.StepPhysics(Joints[ant.JointIndex].Position, Joints[ant.JointIndex].Velocity, bodyHeading, dt, config.LinearDamping, localFluidVelocity);
                // Contacts are checked after the antenna has moved, so they use this tick's tip
                // positions.
                ant.CheckContact(foodList, creatures, obstacles, upwellings, this, foodGrid, creatureGrid);
            }
            else
            {
                ant.IsOperational = false;
            }
        }
        
        // 2. Update Eyes
        for (int i = 0; i < Eyes.Count; i++)
        {
            var eye = Eyes[i];
            if (eye.JointIndex < Joints.Count && !Joints[eye.JointIndex].IsIsolated)
            {
                eye.Update(Joints[eye.JointIndex].Position, bodyHeading, foodList, creatures, this, config, foodGrid, creatureGrid);
            }
            else
            {
                eye.IsOperational = false;
            }
        }
        
        // 3. Update Cilia (running at full physics rate)
        var centroid = GetCentroid();
        for (int i = 0; i < Cilia.Count; i++)
        {
            var cilium = Cilia[i];
            if (cilium.JointIndex < Joints.Count && !Joints[cilium.JointIndex].IsIsolated)
            {
                cilium.StepPhysics(
                    Joints[cilium.JointIndex].Position, 
                    Joints[cilium.JointIndex].Velocity, 
                    bodyHeading, 
                    normal, 
                    Metabolism.Age, 
                    dt, 
                    config, 
                    localFluidVelocity, 
                    centroid
                );
            }
            else
            {
                cilium.IsOperational = false;
            }
        }

        // Update sensory receptors (running at brain rate)
        Sensors.UpdateSensors(this, foodList, creatures, upwellings, obstacles, localFluidVelocity, config, foodGrid, creatureGrid, ambientLight);

        // Compute universal foraging brain proximity gain and directional circuit
        ForagingBrain.EvaluateForaging(this, null, null, dt);

        // 4. Neural Integration Step (delegated to CreatureAgentNeuralIntegration) - strictly isolated at brain rate
        CreatureAgentNeuralIntegration.ExecuteNeuralStep(this, dt, config, _agentRng);
        
        // 5. Carnivore Hunting Logic (delegated to CreatureAgentHuntingIntegration)
        if (Mouth.Type == MouthType.Carnivore)
        {
            // Only carnivore mouths run the hunting step; the out result is discarded.
            CreatureAgentHuntingIntegration.UpdateCarnivoreHunting(this, creatures, creatureGrid, foodList, foodGrid, dt, config, out _);
        }
    }
    
    /// <summary>
    /// Charges the tick's energy cost, splits forward progress between locomotor modules, adds
    /// travel distance, steps the dense reward and then writes a fitness score into the genome.
    /// Joint and bone decay timers and death are handled last.
    /// </summary>
    public void UpdateMetabolism(double dt, SimulationConfig config, double thermalMultiplier = 1.0)
    {
        if (!IsAlive) return;
        
        // Only live joints count toward mass, which has a floor of 0.1.
        double mass = GetTotalMass();
        double activeCost = 0.0;
        foreach (var m in Muscles)
        {
            if (m.IsActive)
                activeCost += m.GetActivationCost();
        }
        
        // Apply Grace Period: reduces basal metabolism for juvenile creatures,
        // allowing them to survive the initial high-energy demand of growth/locomotion.
        double displayMult = (Genome.CPG != null) ? Genome.CPG.DisplayIntensity : 0.0;
        
        double gracePeriodMetabolicScale = 1.0;
        // Basal cost rises linearly from the juvenile multiplier to 1 over the grace period.
        // Example: multiplier 0.4, period 20 s, age 5 s gives t = 0.25 and 0.4 + 0.6 × 0.25 =
        // 0.55.
        if (Metabolism.Age < config.JuvenileGracePeriodSeconds)
        {
            double t = Math.Clamp(Metabolism.Age / config.JuvenileGracePeriodSeconds, 0.0, 1.0);
            gracePeriodMetabolicScale = config.JuvenileGraceBasalMultiplier +
                                        (1.0 - config.JuvenileGraceBasalMultiplier) * t;
        }

        Metabolism.ConsumeMetabolism(mass, activeCost, dt, config, thermalMultiplier * gracePeriodMetabolicScale, displayMult);

        var travelVel = GetCentroidVelocity();
        var forward = GetForwardDirection();
        
        // Only forward progress along the head direction is counted; backward motion adds nothing.
        double thrustComponent = Vector2D.Dot(travelVel, forward);
        if (thrustComponent > 0) TotalForwardThrust += thrustComponent * dt;

        // --- Biomechanical Thrust Attribution per locomotor module ---
        if (LimbDetector?.IsHeterogeneousMorphology == true && LimbDetector.Modules.Length >= 2)
        {
            double mod0Work = 0;
            var m0 = LimbDetector.Modules[0];
            for (int i = 0; i < m0.MuscleIndices.Length; i++)
            {
                int mIdx = m0.MuscleIndices[i];
                if (mIdx < Muscles.Count && Muscles[mIdx].IsActive)
                    mod0Work += Muscles[mIdx].GetActivationCost();
            }
            Module0MechanicalWork += mod0Work * dt;

            double mod1Work = 0;
            var m1 = LimbDetector.Modules[1];
            for (int i = 0; i < m1.MuscleIndices.Length; i++)
            {
                int mIdx = m1.MuscleIndices[i];
                if (mIdx < Muscles.Count && Muscles[mIdx].IsActive)
                    mod1Work += Muscles[mIdx].GetActivationCost();
            }
            Module1MechanicalWork += mod1Work * dt;

            if (thrustComponent > 0)
            {
                double denom = mod0Work + mod1Work + 1e-6;
                Module0ForwardThrust += thrustComponent * dt * (mod0Work / denom);
                Module1ForwardThrust += thrustComponent * dt * (mod1Work / denom);
            }

            // Active time counts only while a module's smoothed gating is above 0.25; the synergy
            // bonus in StepDenseReward reads these durations.
            if (SmoothedModuleGating[0] > 0.25) Module0ActiveDuration += dt;
            if (SmoothedModuleGating[1] > 0.25) Module1ActiveDuration += dt;
        }
        
        // Accumulate cumulative dense metrics for structural fitness model
        double instantSpeed = travelVel.Length;
        // Distance is added before StepDenseReward, which uses it for the looping check and
        // tortuosity.
        Metabolism.TotalDistanceTraveled += instantSpeed * dt;
        Metabolism.ApplyIdlePenalty(instantSpeed, dt, config);
        StepDenseReward(dt, config, activeCost);
        
        // Structural Fitness Calculation
        // Compute displacement and structural radius for loop detector
        double displacementTotal = Vector2D.Distance(SpawnPosition, GetCentroid());
        // Path length over displacement. Example: 400 travelled with 20 net displacement gives 401
        // / 21 ≈ 19, above 5, so after 180 ticks and under the radius threshold the agent counts
        // as looping.
        double efficiencyHealthRatio = (Metabolism.TotalDistanceTraveled + 1.0) / (displacementTotal + 1.0);
        double bodyRadius = ComputeBodyRadius();
        double warmupDistanceThreshold = Math.Max(35.0, bodyRadius * 1.2);
        bool loopedInPlace = TicksAlive > 180 && displacementTotal < warmupDistanceThreshold && efficiencyHealthRatio > 5.0;
        
        double biomassFitness = Metabolism.TotalBiomassGained * 5.0;
        double carnivoryFitness = (Mouth.Type == MouthType.Carnivore) 
            ? Metabolism.TotalPredatoryEnergyGained * 4.0 + Metabolism.TotalPreyBitten * 80.0 
            : 0.0;
            
        double evasionFitness = (Mouth.Type == MouthType.Herbivore) ? (TotalSuccessfulEvasions * 60.0) : 0.0;
        
        // Fitness adds the dense reward, scaled biomass, carnivore hunting terms, herbivore
        // evasions, displacement, age and remaining energy, with a floor of 0.1. This check reads
        // TicksAlive after StepDenseReward has already increased it.
        double fitness = Math.Max(0.1, CumulativeDenseReward * 1.0 + biomassFitness + carnivoryFitness + evasionFitness +
                                       displacementTotal * 0.2 + Metabolism.Age * 0.5 + Metabolism.Energy * 0.5);
        
        // Loop-detector penalty: loopers get 0.1x multiplier
        if (loopedInPlace) fitness *= 0.1;
        
        // Recomputed from running totals each tick rather than added to.
        Genome.Fitness = fitness;
        
        // Cooldowns
        if (SpawnInvulnerabilityTimer > 0) SpawnInvulnerabilityTimer = Math.Max(0, SpawnInvulnerabilityTimer - dt);
        
        // Decay joints and bones
        for (int i = 0; i < Joints.Count; i++)
        {
            // Only isolated joints, and bones that are severed or touch an isolated joint, count
            // their decay timers down, stopping at 0.
            if (Joints[i].IsIsolated) Joints[i].DecayTimer = Math.Max(0, Joints[i].DecayTimer - dt);
        }
        for (int i = 0; i < Bones.Count; i++)
        {
            if (Bones[i].IsSevered || Bones[i].JointA.IsIsolated || Bones[i].JointB.IsIsolated)
                Bones[i].DecayTimer = Math.Max(0, Bones[i].DecayTimer - dt);
        }
        
        // Metabolic death
        if (!Metabolism.IsAlive)
        {
            // A cause already set, such as predation from TakeDamage, is kept; otherwise reaching
            // 90 % of the max lifespan counts as old age and anything earlier as starvation.
            IsAlive = false;
            if (LastCauseOfDeath == CauseOfDeath.None)
            {
                // Age cap / Senescence death
                LastCauseOfDeath = Metabolism.Age >= config.MaxLifespanSeconds * 0.9 ? CauseOfDeath.OldAge : CauseOfDeath.Starvation;
            }
        }
    }
    
    // Update cumulative dense metrics for structural fitness model
    public void StepDenseReward(double dt, SimulationConfig config, double energyExpended)
    {
        // Dead or jointless agents return before TicksAlive increases, so the tick count covers
        // only live steps.
        if (!IsAlive || Joints.Count == 0) return;
        
        Vector2D travelVel = GetCentroidVelocity();
        
        // Smooth travel direction vector with time constant TravelDirectionSmoothingTau
        if (travelVel.Length > 1.0)
        {
            // Smoothing runs only when speed is above 1. Example: dt = 1/60 and tau 0.5 give alpha
            // ≈ 0.033, so the heading moves about 3 % toward the current direction each tick; tau
            // has a floor of 0.05.
            double alpha = Math.Clamp(dt / Math.Max(0.05, config.TravelDirectionSmoothingTau), 0.0, 1.0);
            _smoothedTravelDirection = _smoothedTravelDirection * (1.0 - alpha) + travelVel.Normalized * alpha;
            if (_smoothedTravelDirection.LengthSquared > 1e-6) _smoothedTravelDirection = _smoothedTravelDirection.Normalized;
        }
        
        Vector2D travelDir = _smoothedTravelDirection;
        Vector2D travelSide = travelDir.Perpendicular;
        
        // Progress is measured along the smoothed travel direction, not the head direction, so a
        // body swimming tail-first still counts.
        double forwardProjection = Vector2D.Dot(travelVel, travelDir);
        double displacementTotal = Vector2D.Distance(SpawnPosition, GetCentroid());
        double efficiencyHealthRatio = (Metabolism.TotalDistanceTraveled + 1.0) / (displacementTotal + 1.0);
        double bodyRadius = ComputeBodyRadius();
        double warmupDistanceThreshold = Math.Max(35.0, bodyRadius * 1.2);
        bool loopedInPlace = TicksAlive > 180 && displacementTotal < warmupDistanceThreshold && efficiencyHealthRatio > 5.0;
        
        // While looping, forward speed is cut to 5 % here and the whole instant reward is cut a
        // further tenfold below.
        if (loopedInPlace) forwardProjection *= 0.05; // Suppress dense reward while looping
        
        // Only positive forward speed adds to its sum, while lateral speed adds as a magnitude
        // either way.
        if (forwardProjection > 0) AccumulatedForwardVelocity += forwardProjection;
        
        double lateralProjection = Math.Abs(Vector2D.Dot(travelVel, travelSide));
        AccumulatedLateralVelocity += lateralProjection;
        
        AccumulatedEnergyCost += energyExpended;
        
        // Compute limb acceleration jerk
        double jerkMag = 0.0;
        // On the first call, or after the joint count changes, history is filled and jerk is 0 for
        // that tick.
        if (_prevJointVelocities == null || _prevJointVelocities.Length != Joints.Count)
        {
            _prevJointVelocities = new Vector2D[Joints.Count];
            _prevJointAccelerations = new Vector2D[Joints.Count];
            for (int i = 0; i < Joints.Count; i++)
            {
                _prevJointVelocities[i] = Joints[i].Velocity;
                _prevJointAccelerations[i] = Vector2D.Zero;
            }
        }
        else
        {
            // A dt near zero uses 60 as its inverse instead of dividing by it.
            double dtInv = dt > 1e-6 ? (1.0 / dt) : 60.0;
            for (int i = 0; i < Joints.Count; i++)
            {
                Vector2D currAccel = (Joints[i].Velocity - _prevJointVelocities[i]) * dtInv;
                // Jerk is the change in finite-difference acceleration, itself the change in
                // velocity, each divided by dt.
                Vector2D jerk = (_prevJointAccelerations != null) ? (currAccel - _prevJointAccelerations[i]) * dtInv : Vector2D.Zero;
                jerkMag += jerk.Length;
                if (_prevJointAccelerations != null) _prevJointAccelerations[i] = currAccel;
                _prevJointVelocities[i] = Joints[i].Velocity;
            }
            // Averaged over joints so bodies of different sizes score on one scale.
            jerkMag /= Joints.Count;
        }
        AccumulatedJerk += jerkMag;
        
        // Compute antiphase symmetry
        double gaitSymmetryMag = 0.0;
        if (CPG != null && CPG.MuscleCount >= 2)
        {
            double symmetrySum = 0.0;
            int pairs = 0;
            // Muscles are paired (0,1), (2,3) and so on, and an odd last muscle is left out.
            // cos(p1 − p2 − π) is 1 for exact antiphase, and the mapping gives 1 for antiphase and
            // 0 for in-phase pairs.
            for (int i = 0; i < CPG.MuscleCount - 1; i += 2)
            {
                double p1 = CPG.GetPhase(i);
                double p2 = CPG.GetPhase(i + 1);
                symmetrySum += Math.Cos(p1 - p2 - Math.PI);
                pairs++;
            }
            if (pairs > 0) gaitSymmetryMag = (symmetrySum / pairs + 1.0) * 0.5;
        }
        AccumulatedGaitSymmetry += gaitSymmetryMag;
        
        // Compute instantaneous dense reward and step cumulative sum
        double instantaneousForagingReward = config.DenseW_ForagingReward * Metabolism.BiomassGainedThisTick * 2.0;
        
        // Radial exploration bonus: rewards total displacement radius from spawn location
        double displacementFromSpawn = Vector2D.Distance(SpawnPosition, GetCentroid());
        // The exploration term reaches its cap of 5 × weight at 1000 units from spawn.
        double explorationRadiusBonus = config.DenseW_ExplorationRadiusBonus * Math.Min(5.0, displacementFromSpawn * 0.005);
        
        // The jerk term stops growing at 30, reached when mean jerk is 6000.
        double instantDenseReward = config.DenseW_ForwardVelocity * Math.Max(0.0, forwardProjection) -
                                     config.DenseW_LateralPenalty * lateralProjection -
                                     config.DenseW_EnergyCost * energyExpended * 0.01 -
                                     config.DenseW_JerkPenalty * Math.Min(30.0, jerkMag * 0.005) + // Suppress unintended jerk
                                     config.DenseW_GaitSymmetryBonus * gaitSymmetryMag * 5.0 + // Boost gait synchronicity
                                     explorationRadiusBonus;
                                     
        if (loopedInPlace) instantDenseReward *= 0.1;
        
        // Rate terms are multiplied by dt so their total does not depend on tick length.
        CumulativeDenseReward += instantDenseReward * dt + instantaneousForagingReward;

        // --- Morphological Coordination Synergy Reward (Cooperation Incentive) ---
        if ((LimbDetector?.IsHeterogeneousMorphology ?? false) && TicksAlive > 30)
        {
            double runDuration = TicksAlive * dt;
            double activeRatio0 = Module0ActiveDuration / (runDuration + 1e-4);
            double activeRatio1 = Module1ActiveDuration / (runDuration + 1e-4);
            
            if (activeRatio0 > 0.15 && activeRatio1 > 0.15)
            {
                // Both modules cooperatively active. Apply geometric synergy multiplier to base thrust reward.
                double coordinationSynergy = 2.0 * Math.Sqrt(activeRatio0 * activeRatio1);
                double currentDenseScore = Math.Max(0, CumulativeDenseReward * 0.1);
                double synergyReward = Math.Min(currentDenseScore, 120.0 * coordinationSynergy * dt);
                CumulativeDenseReward += synergyReward;
            }
        }
        // Increased before the descriptor update, so the mean below divides by the count including
        // this tick.
        TicksAlive++;
        
        // Update BehaviorDescriptor
        double forwardVelMean = AccumulatedForwardVelocity / Math.Max(1, TicksAlive);
        
        // Map Attribute 1: Cycle Freq (from CPG muscle 0 gene frequency)
        double cycleFreq = (CPG != null && CPG.MuscleCount > 0 && CPG.Genome.Genes.Length > 0)
                           ? CPG.Genome.Genes[0].Frequency
                           : 1.5;
                           
        // Map Attribute 3: Path Tortuosity (Travel Distance / Displacement Distance)
        // Clamped to 10.0 max to bound ratio range
        double tortuosity = Math.Clamp(Metabolism.TotalDistanceTraveled / (displacementFromSpawn + 1.0), 1.0, 10.0);
        
        Behavior = new BehaviorDescriptor(forwardVelMean, cycleFreq, tortuosity);
    }
    
    /// <summary>
    /// Damage is ignored during spawn protection. LastDamageReceived is set to 1.0 whatever the
    /// amount, and energy that reaches zero is clamped there and the death is marked as predation.
    /// </summary>
    public void TakeDamage(double damage)
    {
        if (SpawnInvulnerabilityTimer > 0) return;
        Metabolism.Energy -= damage;
        LastDamageReceived = 1.0;
        TotalDamageTaken += damage;
        if (Metabolism.Energy <= 0)
        {
            Metabolism.Energy = 0;
            IsAlive = false;
            LastCauseOfDeath = CauseOfDeath.Predation;
        }
    }
    
    /// <summary>
    /// Returns the existing body to a fresh run at a new spawn point: clears the run counters,
    /// restores metabolism, brain state, controllers and oscillators, heals every bone, turns on
    /// all muscles and repositions joints and sensor organs. The module thrust and work totals,
    /// alarm pheromone, smoothed travel direction and jerk history keep their values.
    /// </summary>
    public void ResetKinematics(Vector2D newSpawnPos, double initialEnergy, CreatureTemplate template, SimulationConfig config)
    {
        SpawnPosition = newSpawnPos;
        IsAlive = true;
        LastCauseOfDeath = CauseOfDeath.None;
        TotalSuccessfulEvasions = 0;
        TicksAlive = 0;
        LastDamageReceived = 0; TotalDamageTaken = 0; TotalForwardThrust = 0;
        CumulativeDenseReward = 0; AccumulatedForwardVelocity = 0; AccumulatedLateralVelocity = 0; AccumulatedEnergyCost = 0; AccumulatedJerk = 0; AccumulatedGaitSymmetry = 0;
        Module0ActiveDuration = 0; Module1ActiveDuration = 0;
        CurrentState = AgentBehaviorState.Foraging;
        SpawnInvulnerabilityTimer = 4.0;
        Metabolism.Reset(initialEnergy);
        Brain.ResetState();
        Exploration.Reset(newSpawnPos);
        ForagingBrain.Reset(newSpawnPos);
        ArchetypeController.Initialize(this);
        ArchetypeController.Reset();
        for (int i = 0; i < CPGOscillators.Length; i++) CPGOscillators[i].Reset();
        
        foreach (var bone in Bones)
        {
            // Every bone is healed to full HP and reattached.
            bone.CurrentHP = bone.MaxHP;
            bone.IsSevered = false;
        }
        // All muscles are turned back on, including any that were inactive at the end of the last
        // run.
        foreach (var m in Muscles) m.IsActive = true;
        
        // Joints are placed at the template positions scaled by CreatureScale, as FromTemplate
        // places them, so the bones' rest lengths still fit.
        for (int i = 0; i < Joints.Count && i < template.Joints.Count; i++)
        {
            // PrevPosition matches Position, so the Verlet step starts the joint with no
            // carried-over motion.
            Vector2D worldPos = newSpawnPos + template.Joints[i].RelativePosition * config.CreatureScale;
            Joints[i].Position = worldPos;
            Joints[i].PrevPosition = worldPos;
            Joints[i].IsWounded = false;
            Joints[i].IsIsolated = false;
            Joints[i].ClearForces();
        }
        
        // The heading is taken after the joints move, so antennae and cilia are laid out along the
        // new body axis.
        var forward = GetForwardDirection();
        double bodyHeading = System.Math.Atan2(forward.Y, forward.X);
        
        foreach (var e in Eyes)
        {
            e.IsOperational = true;
            e.Reset();
        }
        foreach (var a in Antennae)
        {
            a.IsOperational = true;
            // Organs whose joint index is out of range are turned on but not repositioned.
            if (a.JointIndex < Joints.Count) a.InitPositions(Joints[a.JointIndex].Position, bodyHeading);
        }
        var centroid = GetCentroid();
        foreach (var c in Cilia)
        {
            c.IsOperational = true;
            if (c.JointIndex < Joints.Count) c.InitPositions(Joints[c.JointIndex].Position, bodyHeading, centroid);
        }
    }
    
    /// <summary>
    /// Averages only non-isolated joints; if every joint is isolated it returns joint 0's position,
    /// and with no joints it returns the origin.
    /// </summary>
    public Vector2D GetCentroid()
    {
        if (Joints.Count == 0) return Vector2D.Zero;
        
        double sumX = 0, sumY = 0;
        int count = 0;
        foreach (var j in Joints)
        {
            if (!j.IsIsolated)
            {
                sumX += j.Position.X;
                sumY += j.Position.Y;
                count++;
            }
        }
        if (count == 0) return Joints[0].Position;
        return new Vector2D(sumX / count, sumY / count);
    }
    
    /// <summary>
    /// The mouth's joint when there is a mouth, otherwise joint 0, or null with no joints.
    /// </summary>
    public VerletJoint HeadJoint => Mouth?.AttachedJoint ?? (Joints.Count > 0 ? Joints[0] : null);
    
    public Vector2D GetHeadPosition()
    {
        // The fallbacks match HeadJoint's, with the origin when there are no joints.
        return HeadJoint?.Position ?? (Joints.Count > 0 ? Joints[0].Position : Vector2D.Zero);
    }
    
    public Vector2D GetHeadVelocity()
    {
        // Zero velocity when there are no joints.
        return HeadJoint?.Velocity ?? (Joints.Count > 0 ? Joints[0].Velocity : Vector2D.Zero);
    }
    
    /// <summary>Forward direction vector: from centroid to head, or alternative left-right structural axis if head is isolated.</summary>
    public Vector2D GetForwardDirection()
    {
        // Tries three sources in turn: head minus centroid if longer than 0.01, then the summed
        // direction away from live neighbours along unsevered bones, then head velocity if faster
        // than about 0.22. Otherwise it returns +X, as it also does with fewer than two joints.
        var head = HeadJoint;
        if (head == null || Joints.Count < 2) 
            return Vector2D.UnitX;
        
        var centroid = GetCentroid();
        
        // Preferred: head points from centroid
        var fromCentroid = head.Position - centroid;
        if (fromCentroid.LengthSquared > 1e-4)
            return fromCentroid.Normalized;
            
        // Alternative: average outward tangent of connected bones (body tangent when head is cut off)
        var outward = Vector2D.Zero;
        int bonesCount = 0;
        // Each unsevered bone touching the head adds the vector from its other, live joint to the
        // head.
        foreach (var bone in Bones)
        {
            if (!bone.IsSevered)
            {
                if (bone.JointA == head && !bone.JointB.IsIsolated)
                {
                    outward += head.Position - bone.JointB.Position;
                    bonesCount++;
                }
                else if (bone.JointB == head && !bone.JointA.IsIsolated)
                {
                    outward += head.Position - bone.JointA.Position;
                    bonesCount++;
                }
            }
        }
        
        if (bonesCount > 0 && outward.LengthSquared > 1e-4)
            return outward.Normalized;
            
        // Fallback: use head velocity direction
        if (head.Velocity.LengthSquared > 0.05)
            return head.Velocity.Normalized;
            
        return Vector2D.UnitX;
    }
    
    public Vector2D GetCentroidVelocity()
    {
        if (Joints.Count == 0) return Vector2D.Zero;
        double sumX = 0, sumY = 0;
        int count = 0;
        foreach (var j in Joints)
        {
            if (!j.IsIsolated)
            {
                sumX += j.Velocity.X;
                sumY += j.Velocity.Y;
                count++;
            }
        }
        // If every joint is isolated, joint 0's velocity stands in.
        if (count == 0) return Joints[0].Velocity;
        return new Vector2D(sumX / count, sumY / count);
    }
    
    public double GetTotalMass()
    {
        double mass = 0;
        foreach (var j in Joints)
        {
            if (!j.IsIsolated)
                mass += j.Mass;
        }
        // The 0.1 floor keeps mass positive even when every joint is isolated.
        return Math.Max(0.1, mass);
    }
    
    /// <summary>
    /// Normalized angular velocity (yaw rate) based on relative velocity of structural tail and center joints.
    /// </summary>
    public double GetAngularVelocity()
    {
        // Uses the first and last joints in the list as the body axis. Example: axis (10, 0) and
        // relative velocity (0, 4) give cross 40 over 100 = 0.4 rad/s, which returns 0.4 / 8 =
        // 0.05.
        if (Joints.Count < 2) return 0.0;
        Vector2D rPos = Joints[0].Position - Joints[Joints.Count - 1].Position;
        Vector2D rVel = Joints[0].Velocity - Joints[Joints.Count - 1].Velocity;
        
        double rSq = rPos.LengthSquared;
        // Joints nearly on top of each other give 0 rather than a huge rate.
        if (rSq < 1e-6) return 0.0;
        
        // Cross(r, v) / |r|^2 gives angular velocity in rad/s
        double rawW = Vector2D.Cross(rPos, rVel) / rSq;
        
        // Normalize to [-1, 1] assuming a max yaw turn rate of ~8 rad/s
        return System.Math.Clamp(rawW / 8.0, -1.0, 1.0);
    }
}

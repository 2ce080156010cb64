/*
 * Tests novelty scoring, per-module central pattern generator phases, signal flow through a hidden
 * NEAT node, and lineage mutation damping. Each test builds its own objects. The lineage test
 * reads its result back through static methods keyed by a lineage name, so that state outlives the
 * test's own objects.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class NeuralMotorTests
{
    [Fact]
    public void EvaluateNovelty_OutlierScoresHigherThanCrowdedBehaviour()
    {
        // Four descriptors cluster near (10, 1, 1); the fifth, at (80, 4, 5), is far from all of
        // them.
        BehaviorDescriptor[] population =
        [
            new(10.0, 1.0, 1.0), new(10.5, 1.0, 1.0), new(11.0, 1.05, 1.0), new(10.0, 1.0, 1.1), new(80.0, 4.0, 5.0)
        ];
        var archive = new NoveltyArchive(new Random(1));

        // Each scored descriptor is also a member of the population it is measured against, with
        // the same third argument of 3.
        double crowded = archive.EvaluateNovelty(in population[0], population, 3);
        double outlier = archive.EvaluateNovelty(in population[4], population, 3);

        Assert.True(outlier > crowded, $"outlier {outlier} should exceed crowded {crowded}");
    }

    [Fact]
    public void HeterogeneousCpg_AdvancesEveryModulePhaseAtItsOwnFrequency()
    {
        var config = new SimulationConfig();
        var eco = new EcosystemManager(config, new Random(42), StressTestBenchmark.CreateSyntheticWingTailTemplate());
        eco.Initialize();
        // The synthetic wing-tail template is used to obtain an agent with heterogeneous
        // morphology; First throws if none exists.
        var agent = eco.Creatures.First(c => c.LimbDetector.IsHeterogeneousMorphology);
        var controller = agent.ArchetypeController;
        Assert.True(controller.ModuleMasterPhases.Length >= 2);

        const int steps = 10;
        for (int s = 0; s < steps; s++) controller.UpdateCPG(agent, 0.0, 1.0, config.DeltaTime);

        // Both modules start in phase, so the coupling adds nothing and each phase is its own
        // frequency integrated over the steps.
        for (int i = 0; i < controller.ModuleMasterPhases.Length; i++)
        {
            // For example, a 1 Hz module with a DeltaTime of 1/60 reaches 2π·(1/60)·10 ≈ 1.047 rad
            // after ten steps.
            double expected = controller.ModuleParams[i].BaseFrequency * Math.PI * 2.0 * config.DeltaTime * steps;
            Assert.Equal(expected, controller.ModuleMasterPhases[i], 9);
        }
        // At least one muscle must carry a non-zero signal, so the pattern generator's output
        // reaches the body.
        Assert.Contains(agent.Muscles, m => m.NeuralSignal != 0.0);
    }

    [Fact]
    public void HiddenNodeFeedsItsActivationForwardWhateverTheConnectionOrder()
    {
        var genome = new NeatGenome();
        genome.Nodes.Add(new NeatNodeGene(0, NodeType.Input, 0.0));
        genome.Nodes.Add(new NeatNodeGene(1, NodeType.Hidden, 0.5, ActivationType.Tanh));
        genome.Nodes.Add(new NeatNodeGene(2, NodeType.Output, 1.0, ActivationType.Tanh));
        // The hidden-to-output link stands before the input-to-hidden link in the genome.
        genome.Connections.Add(new NeatConnectionGene(2, 1, 2, 1.0));
        genome.Connections.Add(new NeatConnectionGene(1, 0, 1, 1.0));
        var network = new NeatNetwork(genome);

        // A single Activate call must carry the input through both links.
        network.SetInputs([1.0]);
        network.Activate();

        // From rest, a node keeps 0.65 of its new activation.
        double hidden = 0.65 * Math.Tanh(1.0);
        // Traced: the hidden value is 0.65·tanh(1) ≈ 0.4950, and the output is 0.65·tanh(0.4950) ≈
        // 0.2978. This holds only if the hidden node is evaluated before the output node, despite
        // the connection order.
        Assert.Equal(0.65 * Math.Tanh(hidden), network.GetOutputs()[0], 9);
    }

    [Fact]
    public void GaitProtectionDampsALineageOnlyOnceAChildHasLivedAndFallenFarBelowItsParent()
    {
        var config = new SimulationConfig();
        var template = CreatureTemplate.CreateFish();
        // A unique lineage name keeps this test's scale separate from any other lineage held in
        // the static store.
        const string lineage = "GaitProtectionTestLineage";
        var parent = CreatureAgent.FromTemplate(1, template, null, new Vector2D(500, 500), 100.0, config);
        parent.Genome.Fitness = 1000.0;

        // A newborn crossover child has scored nothing yet.
        var childGenome = DeepGenomicCrossover.RecombineConnectome(parent.Genome, parent.Genome, new Random(1), config);
        CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(childGenome, parent, null, lineage, config);
        // A scale of 1.0 means no damping while the child has no score.
        Assert.Equal(1.0, CreatureAgentEvoIntegration.GetLineageMutationScale(lineage));

        // Having lived, the child scores a tenth of its parent and breeds in turn.
        var child = CreatureAgent.FromTemplate(2, template, childGenome, new Vector2D(600, 500), 100.0, config);
        child.Genome.Fitness = 100.0;
        // Here the child is passed as the parent, scoring 100 against its own parent's 1000, a
        // tenth; after this the lineage scale drops to the annealed factor.
        CreatureAgentEvoIntegration.ApplyEpigeneticAndGaitProtection(child.Genome.Clone(), child, null, lineage, config);
        Assert.Equal(AdaptiveGaitProtection.AnnealedMutationFactor, CreatureAgentEvoIntegration.GetLineageMutationScale(lineage));
    }
}

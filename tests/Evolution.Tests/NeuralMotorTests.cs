using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Xunit;

namespace Evolution.Tests;

public class NeuralMotorTests
{
    [Fact]
    public void EvaluateNovelty_OutlierScoresHigherThanCrowdedBehaviour()
    {
        BehaviorDescriptor[] population =
        [
            new(10.0, 1.0, 1.0), new(10.5, 1.0, 1.0), new(11.0, 1.05, 1.0), new(10.0, 1.0, 1.1), new(80.0, 4.0, 5.0)
        ];
        var archive = new NoveltyArchive(new Random(1));

        // The novelty score uses the 3 nearest behaviours. The outlier's neighbours are all far
        // away, so its score must be higher.
        double crowded = archive.EvaluateNovelty(in population[0], population, 3);
        double outlier = archive.EvaluateNovelty(in population[4], population, 3);

        Assert.True(outlier > crowded, $"outlier {outlier} should exceed crowded {crowded}");
    }

    [Fact]
    public void HeterogeneousCpg_AdvancesEveryModulePhaseAtItsOwnFrequency()
    {
        var config = new SimulationConfig();
        // The synthetic template gives a creature with at least two limb modules.
        var eco = new EcosystemManager(config, new Random(42), StressTestBenchmark.CreateSyntheticWingTailTemplate());
        eco.Initialize();
        var agent = eco.Creatures.First(c => c.LimbDetector.IsHeterogeneousMorphology);
        var controller = agent.ArchetypeController;
        Assert.True(controller.ModuleMasterPhases.Length >= 2);

        const int steps = 10;
        for (int s = 0; s < steps; s++) controller.UpdateCPG(agent, 0.0, 1.0, config.DeltaTime);

        // Both modules start in phase, so the coupling adds nothing and each phase is its own
        // frequency integrated over the steps.
        for (int i = 0; i < controller.ModuleMasterPhases.Length; i++)
        {
            // For example, 1 Hz at a step of 1/60 s gives 2π·10/60 ≈ 1.047 rad after 10 steps.
            double expected = controller.ModuleParams[i].BaseFrequency * Math.PI * 2.0 * config.DeltaTime * steps;
            Assert.Equal(expected, controller.ModuleMasterPhases[i], 9);
        }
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

        network.SetInputs([1.0]);
        network.Activate();

        // From rest, a node keeps 0.65 of its new activation.
        double hidden = 0.65 * Math.Tanh(1.0);
        // Worked numbers: hidden = 0.65·tanh(1) ≈ 0.4950 and output ≈ 0.65·0.4582 ≈ 0.2978. If the
        // hidden value were read before it was updated, the output would be 0.
        Assert.Equal(0.65 * Math.Tanh(hidden), network.GetOutputs()[0], 9);
    }
}

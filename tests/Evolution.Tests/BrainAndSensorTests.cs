/*
 * Tests that a snake's layered brain changes course and state when a predator is sensed, that an
 * antenna tip reports contact only once an edible pellet sits on it, and that predator target
 * acquisition records the prey's body radius. The first two build a seeded ecosystem and take a
 * snake with antennae from it; the third places a hunter and a prey by hand, with no ecosystem.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.NeuralMotor;
using Evolution.Organism;
using Evolution.Physics2D;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class BrainAndSensorTests
{
    /// <summary>
    /// Seed 42 gives the same population, and so the same snake, on every run; First throws if no
    /// creature has antennae.
    /// </summary>
    private static (SimulationConfig Config, CreatureAgent Snake) NewSnake()
    {
        var config = new SimulationConfig();
        var eco = new EcosystemManager(config, new Random(42), CreatureTemplate.CreateSnake());
        eco.Initialize();
        return (config, eco.Creatures.First(c => c.Antennae.Count > 0));
    }

    [Fact]
    public void ProcessSteersDifferentlyAndEvadesWhenAPredatorIsSensed()
    {
        var (config, agent) = NewSnake();
        // Two brains from the same genome start identical, so only the sensors differ.
        var calmBrain = new LayeredBrain(agent.Genome);
        var alarmedBrain = new LayeredBrain(agent.Genome);
        var calm = new double[SensoryArray.SensorCount];
        var threat = new double[SensoryArray.SensorCount];
        threat[11] = 0.8; // predator ahead
        threat[12] = -0.4; // and to the left

        var calmCommand = calmBrain.Process(agent, calm, 0.0, 1.0 / 60.0, config);
        var threatCommand = alarmedBrain.Process(agent, threat, 0.0, 1.0 / 60.0, config);

        Assert.Equal(AgentBehaviorState.Foraging, calmCommand.SuggestedState);
        Assert.Equal(AgentBehaviorState.Evading, threatCommand.SuggestedState);
        // The steering must differ as well, so the threat changes the motor output and not only
        // the state label.
        Assert.NotEqual(calmCommand.Steering, threatCommand.Steering);
    }

    [Fact]
    public void AntennaTipTouchingAnEdiblePelletReportsContact()
    {
        var (config, agent) = NewSnake();
        var antenna = agent.Antennae[0];
        var tip = antenna.Nodes[^1].Position;
        // The pellet type follows the mouth: a carnivore gets meat, any other mouth gets
        // phytoplankton.
        var type = agent.Mouth.Type == MouthType.Carnivore ? FoodType.Meat : FoodType.Phytoplankton;
        // The pellet starts 200 units to the right of the tip, so the first check, made with no
        // grid, must report no contact.
        var food = new List<FoodPellet> { new FoodPellet(tip + new Vector2D(200, 0), 10.0, type) };
        var creatures = new List<CreatureAgent> { agent };

        antenna.CheckContact(food, creatures, new List<OceanObstacle>(), new List<TrophicZone>(), agent, null, null);
        Assert.Equal(0.0, antenna.ContactSignal);

        food[0].Position = tip;
        // The grid covers the whole world with pellet index 0 at the tip, and it is passed to the
        // second check.
        var grid = new SpatialHashGrid(config.WorldWidth, config.WorldHeight, config.SpatialGridCellSize, 16);
        grid.Insert(0, tip);
        antenna.CheckContact(food, creatures, new List<OceanObstacle>(), new List<TrophicZone>(), agent, grid, null);
        Assert.Equal(1.0, antenna.ContactSignal);
    }

    [Fact]
    public void AcquiredPreyCarriesItsBodyRadius()
    {
        var config = new SimulationConfig();
        var hunter = CreatureAgent.FromTemplate(1, CreatureTemplate.CreateSnake(), null, new Vector2D(2000, 1000), 100.0, config);
        hunter.SpeciesId = 14;
        var prey = CreatureAgent.FromTemplate(2, CreatureTemplate.CreateFish(), null, new Vector2D(2100, 1000), 100.0, config);
        prey.SpeciesId = 1;
        // Zeroing the timer leaves the prey no spawn invulnerability when the hunter searches.
        prey.SpawnInvulnerabilityTimer = 0.0;

        PredatorHuntingSensors.AcquireTarget(hunter, new List<CreatureAgent> { prey }, null, config, out var target);

        Assert.True(target.HasTarget);
        // The comparison uses 9 decimal places, so the radius must match ComputeBodyRadius
        // exactly, not merely be close.
        Assert.Equal(prey.ComputeBodyRadius(), target.TargetRadius, 9);
    }
}

using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class SimulationActionTests
{
    [Fact]
    public void AFewAddedPlayersAreNotAllPlacedInTheLeftOfTheWorld()
    {
        var eco = new EcosystemManager(new SimulationConfig(), new Random(42), CreatureTemplate.CreateFish());
        eco.Initialize();
        int before = eco.Creatures.Count;

        eco.SpawnPlayerCreatures(4);

        // Seeding fills a 5-column grid, so four seeds in column order would all stand left of 0.4.
        Assert.Contains(eco.Creatures.Skip(before), c => c.SpawnPosition.X > eco.Config.WorldWidth * 0.4);
    }
}

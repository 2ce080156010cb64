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

        // Seeding fills a 5-column grid, so four seeds in column order would all stand left of 0.4.
        // Three batches keep a chance placement of one batch from deciding the test.
        var batches = Enumerable.Range(0, 3).Select(_ =>
        {
            int before = eco.Creatures.Count;
            eco.SpawnPlayerCreatures(4);
            return eco.Creatures.Skip(before).ToList();
        }).ToList();

        Assert.Contains(batches, batch => batch.Any(c => c.SpawnPosition.X > eco.Config.WorldWidth * 0.4));
    }
}

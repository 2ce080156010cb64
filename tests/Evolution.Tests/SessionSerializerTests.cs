/*
 * Saves a stepped ecosystem that has been through one epoch transition and loads it into a fresh
 * one, checking that creatures, generation, tick count, pellets, Hall of Fame and filled niches
 * all match. A second test feeds a QD grid three creatures that differ only in fitness and checks
 * that the cell keeps the best.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Organism;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class SessionSerializerTests
{
    private static EcosystemManager NewEcosystem(int seed)
    {
        var eco = new EcosystemManager(new SimulationConfig(), new Random(seed), CreatureTemplate.CreateFish());
        eco.Initialize();
        return eco;
    }

    [Fact]
    public void SaveThenLoad_RestoresWorldIntoFreshEcosystem()
    {
        var eco = NewEcosystem(42);
        for (int i = 0; i < 30; i++) eco.Step(eco.Config.DeltaTime);
        eco.ExecuteEpochTransition(); // fills Hall of Fame and QD grid, advances the generation
        for (int i = 0; i < 10; i++) eco.Step(eco.Config.DeltaTime);

        string path = Path.Combine(Path.GetTempPath(), $"evolution_session_{Guid.NewGuid():N}.json");
        try
        {
            Assert.True(SessionSerializer.SaveSession(eco, path));

            var config = new SimulationConfig();
            // A different seed, 7, makes matching ids and counts come from the file rather than
            // from Initialize.
            var loaded = new EcosystemManager(config, new Random(7), CreatureTemplate.CreateFish());
            loaded.Initialize();
            Assert.True(SessionSerializer.LoadSession(loaded, path, config));

            var aliveIds = eco.Creatures.Where(c => c.IsAlive).Select(c => c.Id).ToList();
            Assert.NotEmpty(aliveIds);
            // The loaded world holds the creatures that were alive at save time, in the same
            // order.
            Assert.Equal(aliveIds, loaded.Creatures.Select(c => c.Id).ToList());
            Assert.Equal(eco.PhaseManager.CurrentGeneration, loaded.PhaseManager.CurrentGeneration);
            Assert.Equal(eco.TickCount, loaded.TickCount);
            Assert.Equal(eco.Spawner.Pellets.Count, loaded.Spawner.Pellets.Count);
            Assert.NotEmpty(eco.Phylogeny.HallOfFame);
            // Hall of Fame entries are sorted by key before comparing, so their stored order does
            // not matter.
            Assert.Equal(
                eco.Phylogeny.HallOfFame.OrderBy(k => k.Key).Select(k => (k.Key, k.Value.CreatureId, k.Value.Fitness)),
                loaded.Phylogeny.HallOfFame.OrderBy(k => k.Key).Select(k => (k.Key, k.Value.CreatureId, k.Value.Fitness)));
            Assert.Equal(eco.NoveltyEngine.QDGrid.FilledNichesCount, loaded.NoveltyEngine.QDGrid.FilledNichesCount);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void QDNicheGrid_BetterCreatureReplacesElite_WorseDoesNot()
    {
        var eco = NewEcosystem(42);
        var source = eco.Creatures[0];
        // Same body and genome: all three land in the same cell and differ only in fitness.
        CreatureAgent Make(int id, double fitness)
        {
            var genome = source.Genome.Clone();
            genome.Fitness = fitness;
            return CreatureAgent.FromTemplate(id, source.AnatomyTemplate, genome, source.SpawnPosition, 100.0, eco.Config);
        }

        var grid = new QDNicheGrid();
        // Worked case: fitness 10 fills the cell, 20 replaces it and 5 leaves it, so the cell ends
        // with id 2 and fitness 20.
        grid.UpdateNiche(Make(1, 10.0), 1);
        grid.UpdateNiche(Make(2, 20.0), 2);
        grid.UpdateNiche(Make(3, 5.0), 3);

        var cell = Assert.Single(grid.Cells).Value;
        Assert.Equal(2, cell.CreatureId);
        Assert.Equal(20.0, cell.Fitness);
        // With an empty population, sampling for that template's name returns the very same cell
        // object.
        Assert.Same(cell, grid.SampleEliteForInjection(new List<CreatureAgent>(), source.AnatomyTemplate.Name, new Random(1)));
    }
}

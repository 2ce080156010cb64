/*
 * Builds a seeded fish ecosystem, fills in the state that a reset should clear, and checks that
 * ResetPopulation clears it. A second test checks that stepping the world moves the first phase of
 * a creature's CPG.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class EcosystemResetTests
{
    [Fact]
    public void ResetStartsTheTreeTheEventLogTheCountersTheEliteGridAndTheSeasonFromTheNewRun()
    {
        var eco = new EcosystemManager(new SimulationConfig(), new Random(42), CreatureTemplate.CreateFish());
        eco.Initialize();
        eco.EventLog.LogEvent("velho", "old", EventSeverity.Info, 1.0);
        eco.MatingEventsThisGeneration = 7;
        eco.NoveltyEngine.QDGrid.UpdateNiche(eco.Creatures[0], 1);
        // Stepping 0.8 of the seasonal period lands in Winter, as the next assert confirms, so the
        // return to Spring after the reset shows a real change.
        eco.EnvironmentCycles.Step(eco.Config.SeasonalPeriodSeconds * 0.8, eco.Config);
        Assert.Equal(Season.Winter, eco.EnvironmentCycles.CurrentSeason);

        eco.ResetPopulation();

        // Ids restart at 1: one record per new creature, none left from the old run.
        Assert.Equal(eco.Creatures.Select(c => c.Id).Order(), eco.Phylogeny.Records.Select(r => r.CreatureId).Order());
        Assert.DoesNotContain(eco.EventLog.Entries, e => e.MessageEn == "old");
        Assert.Equal(0, eco.MatingEventsThisGeneration);
        // No old elite can be injected into the new run, which starts in Spring.
        Assert.Equal(0, eco.NoveltyEngine.QDGrid.FilledNichesCount);
        Assert.Equal(Season.Spring, eco.EnvironmentCycles.CurrentSeason);
    }

    [Fact]
    public void StepsOfTheWorldAdvanceALivingCreaturesKuramotoPhases()
    {
        var config = new SimulationConfig();
        var eco = new EcosystemManager(config, new Random(42), CreatureTemplate.CreateFish());
        eco.Initialize();
        // A creature with at least one muscle is picked so that phase 0 exists.
        var agent = eco.Creatures.First(c => c.CPG.MuscleCount > 0);
        double before = agent.CPG.GetPhase(0);

        // Twenty steps of DeltaTime each give the phase time to move.
        for (int s = 0; s < 20; s++) eco.Step(config.DeltaTime);

        Assert.NotEqual(before, agent.CPG.GetPhase(0));
    }
}

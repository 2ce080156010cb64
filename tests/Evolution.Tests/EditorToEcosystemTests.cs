/*
 * Checks three routes between the creature editor, the repository and the ecosystem. Proportions
 * taken from the editor and raised for one species change how many natives spawn. A template saved
 * through a new repository shows up in an editor's catalog. Two duplicates of one template both
 * survive being read back by a fresh repository.
 */
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Template;
using Xunit;

namespace Evolution.Tests;

public class EditorToEcosystemTests
{
    [Fact]
    public void ProportionsSetUnderTheEditorsNamesChangeHowManyNativesOfEachSpeciesSpawn()
    {
        var editor = new CreatureEditor();
        var proportions = editor.GetActiveProportions();
        // Single fails the test unless exactly one active name starts with "Serpente".
        string snake = proportions.Keys.Single(k => k.StartsWith("Serpente"));
        proportions[snake] = 5.0;

        var config = new SimulationConfig { NativeSpeciesProportions = proportions };
        var eco = new EcosystemManager(config, new Random(42), CreatureTemplate.CreateFish());
        eco.Initialize();

        int Natives(string name) => eco.Creatures.Count(c => c.SpeciesId != 3 && c.AnatomyTemplate.Name == name);
        // With its weight set to 5.0, Serpente Marinha must spawn more than twice as many natives
        // as Medusa Abissal.
        Assert.True(Natives("Serpente Marinha") > 2 * Natives("Medusa Abissal"));
    }

    [Fact]
    public void ATemplateSavedByTheInspectorsPathAppearsInTheEditorsCatalog()
    {
        var editor = new CreatureEditor();
        var template = CreatureTemplate.CreateEel();
        // The Guid keeps the name from clashing with templates already stored.
        template.Name = $"[HOF] Test #{Guid.NewGuid():N}";
        template.IsHallOfFame = true;

        new CreatureRepository().Save(template);
        // The MODELO button loads the active template when going back to the editor.
        editor.LoadTemplate(CreatureTemplate.CreateFish());

        Assert.Contains(editor.Repository.GetAll(), t => t.Name == template.Name);
        editor.Repository.Delete(template.Name);
    }

    [Fact]
    public void DuplicatingATemplateTwiceKeepsBothCopiesAfterAReload()
    {
        var repository = new CreatureRepository();
        var template = CreatureTemplate.CreateEel();
        template.Name = $"Dup {Guid.NewGuid():N}";
        repository.Save(template);
        try
        {
            Assert.True(repository.Duplicate(template.Name));
            Assert.True(repository.Duplicate(template.Name));

            var copies = new CreatureRepository().GetAll().Select(t => t.Name).Where(n => n.StartsWith(template.Name + " (Cópia)"));
            // Two distinct names show that the second duplicate did not overwrite the first.
            Assert.Equal(2, copies.Distinct().Count());
        }
        finally
        {
            foreach (var t in repository.GetAll().Where(t => t.Name.StartsWith(template.Name))) repository.Delete(t.Name);
        }
    }
}

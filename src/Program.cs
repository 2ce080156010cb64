/*
 * Starts the desktop app. A known first argument runs one headless benchmark or report with a new
 * config and the fish template, then returns. Otherwise it builds a seeded ecosystem, starts audio
 * and the renderer in intro mode, and loops until the window closes. Each frame updates audio,
 * handles input, advances the ecosystem in sub-steps only in simulation mode while unpaused,
 * toasts a started generation, and renders. Renderer and audio are shut down after the loop.
 */
using System;
using System.Text;
using Evolution.Config;
using Evolution.Ecosystem;
using Evolution.Localization;
using Evolution.Rendering;
using Evolution.Template;

namespace Evolution;

/// <summary>
/// Desktop start: opens the window and runs the frame loop, as MainActivity.RunGameLoop does on
/// Android. A flag runs one of the headless benchmarks or reports in the console instead.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The headless runs print accents and symbols.
        Console.OutputEncoding = Encoding.UTF8;

        // With no arguments, or an unrecognised one, no case matches and the interactive window
        // starts.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "--stress-test": StressTestBenchmark.Run(new SimulationConfig(), CreatureTemplate.CreateFish()); return;
            case "--biome-report": StressTestBenchmark.RunBiomeCompositionReport(new SimulationConfig(), CreatureTemplate.CreateFish()); return;
            case "--alarm-test": StressTestBenchmark.RunAlarmAndCompatibilityTest(new SimulationConfig(), CreatureTemplate.CreateFish()); return;
            case "--growth-benchmark": PopulationGrowthBenchmark.RunAllTemplates(new SimulationConfig()); return;
            case "--worm-benchmark": PopulationGrowthBenchmark.RunWormExtensiveBenchmark(new SimulationConfig()); return;
            case "--spring-benchmark": PopulationGrowthBenchmark.RunSpringExtensiveBenchmark(new SimulationConfig()); return;
        }

        SimulationConfig config = new SimulationConfig();
        // The fixed seed gives the ecosystem the same random sequence on every launch.
        Random rng = new Random(42);
        CreatureTemplate template = CreatureTemplate.CreateFish();

        var ecosystem = new EcosystemManager(config, rng, template);
        ecosystem.Initialize();

        var renderer = new Renderer();
        AudioManager.Initialize(config);
        renderer.Mode = AppMode.Intro;
        // The editor track plays from the intro onward.
        AudioManager.SwitchTrack(BackgroundMusicTrack.Editor, config);
        renderer.Initialize(config);

        while (!renderer.ShouldClose())
        {
            AudioManager.Update(renderer.Mode, config);
            renderer.HandleInput(ecosystem, config);

            if (renderer.Mode == AppMode.Simulation && !ecosystem.IsPaused)
            {
                // Sub-stepping stops at a completed epoch, so the toast below sees every turnover.
                ecosystem.TimeStepManager.ExecuteSubSteps(dt => ecosystem.Step(dt), renderer.GetStepsPerFrame(), () => ecosystem.JustCompletedEpoch);

                if (ecosystem.JustCompletedEpoch)
                {
                    // Clearing the flag makes the toast appear once per epoch; the stop condition
                    // passed to ExecuteSubSteps reads this same flag.
                    ecosystem.JustCompletedEpoch = false;
                    renderer.ShowToast(Loc.T($"Geração #{ecosystem.PhaseManager.CurrentGeneration} iniciada ({ecosystem.AliveCount()} organismos)",
                        $"Generation #{ecosystem.PhaseManager.CurrentGeneration} started ({ecosystem.AliveCount()} organisms)"), 2.0f);
                }
            }

            renderer.Render(ecosystem, config);
        }

        renderer.Shutdown();
        AudioManager.Shutdown();
    }
}

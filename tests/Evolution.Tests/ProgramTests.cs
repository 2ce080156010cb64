/*
 * Runs the program's entry point with --biome-report while capturing console output, then checks
 * that the report's heading and a biome section appear.
 */
using Xunit;

namespace Evolution.Tests;

public class ProgramTests
{
    [Fact]
    public void BiomeReportFlagRunsHeadlessAndPrintsTheReport()
    {
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            Program.Main(new[] { "--biome-report" });
        }
        finally
        {
            Console.SetOut(original);
        }

        Assert.Contains("RELATÓRIO DE RADIAÇÃO ADAPTATIVA POR BIOMA", output.ToString());
        Assert.Contains("--- BIOMA:", output.ToString());
    }
}

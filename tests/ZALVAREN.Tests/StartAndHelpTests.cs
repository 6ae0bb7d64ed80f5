/*
 * Checks what the plug-in prints when it loads and what ZALVARENHelp prints. A bare Exit session
 * shows the about text, the command count and the built-in Air dielectric. The help test checks
 * that the listed commands are sorted and that each one's help link reaches an existing section of
 * the local page.
 */
using Xunit;

namespace ZALVAREN.Tests;

public class StartAndHelpTests
{
    [Fact]
    public void PlugInStartsWithAboutTextAndDefaultAir()
    {
        var s = new HostSession("Exit");

        Assert.Contains("ZALVAREN v1.0.0.0\n\nExample Engineering GmbH", s.Output);
        Assert.Contains("Type 'ZALVARENHelp' for assistance", s.Output);
        Assert.Contains("Loaded plug-in ZALVAREN 1.0.0.0 with 49 commands.", s.Output);
        var air = Assert.Single(s.Data.Dielectrics);
        Assert.Equal(("Air", 0, 1.0), (air.name, air.id, air.epsR));
    }

    [Fact]
    public void HelpInfoPrintsAboutTextAndCommandsListsAllSortedEachWithItsHelpSection()
    {
        var s = new HostSession("ZALVARENHelp Info", "ZALVARENHelp Commands", "ZALVARENHelp Documentation", "Exit");

        var afterInfo = s.Output[s.Output.IndexOf("): Info\n")..];
        Assert.StartsWith("): Info\nZALVAREN v1.0.0.0\n", afterInfo);
        // The list is the run of two-space-indented lines after the heading, trimmed to the
        // command names.
        var listed = s.Output.Split('\n').SkipWhile(l => l != "ZALVAREN commands:").Skip(1)
            .TakeWhile(l => l.StartsWith("  ")).Select(l => l.Trim()).ToList();
        Assert.Equal(49, listed.Count);
        Assert.Equal(listed.OrderBy(n => n, StringComparer.CurrentCulture), listed);
        Assert.Contains("ZALVARENSettingsAnalysisBEM", listed);
        // Each command's help link: the page beside the plug-in, at the section of its lower-cased name.
        foreach (var url in listed.Select(n => new Uri(Help.LocalHTML(n))))
            Assert.Contains($"id=\"{url.Fragment[1..]}\"", File.ReadAllText(url.LocalPath));
        // Index 2 picks the third help run, Documentation.
        Assert.Equal("Success", s.ResultOf("ZALVARENHelp", 2));
    }
}

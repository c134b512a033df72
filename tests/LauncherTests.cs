/*
 * Tests the launcher end to end against a local feed of built packages. Each test clears the
 * deployed feed and the ProjectTemplates folder, writes .nupkg files that hold a test assembly,
 * then calls LauncherUtils.LaunchUiExplorer while a trace listener captures output. Success is
 * read from the status callbacks, the install folder and the trace line written by the stub entry
 * point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using NuGet.Packaging;
using NuGet.Versioning;
using UiPath.Activities.Contracts;
using UiPath.Explorer.Launcher;
using UiPath.Explorer.Launcher.Properties;
using UiPath.NuGet;
using UiPath.Shared.Configuration;
using UiPath.UIAutomation.Activities;
using Xunit;

namespace Tests;

// One class: the tests share the deployed feed and the ProjectTemplates folder beside the test host.
public class LauncherTests
{
    private const string PackageId = "UiPath.UIAutomation.Activities";
    private static readonly string Templates = Path.Combine(AppContext.BaseDirectory, "ProjectTemplates");

    [Theory]
    [InlineData(true, "2.0.0-beta")]
    [InlineData(false, "1.0.0")]
    public async Task LaunchesTheHighestAllowedVersion(bool allowPrerelease, string expected)
    {
        ResetFeed();
        AddPackage("1.0.0", typeof(EntryPoint).Assembly.Location);
        AddPackage("2.0.0-beta", typeof(EntryPoint).Assembly.Location);

        // With 1.0.0 and 2.0.0-beta in the feed, prerelease true picks 2.0.0-beta and false picks
        // 1.0.0, the expected values of the two cases.
        var (statuses, log) = await Launch(allowPrerelease);

        Assert.Equal([Resources.InstallingPackages_Text, Resources.LaunchingUiExplorer_Text], statuses);
        Assert.True(File.Exists(Path.Combine(InstallPackageCommand.GetPackageFolder(PackageId, expected), "lib", "net10.0", "Explorer.dll")));
        Assert.Contains("The explorer was launched.", log);
    }

    [Fact]
    public async Task FallsBackToTheVersionOfTheProjectTemplates()
    {
        ResetFeed();
        AddPackage("3.0.0-beta", typeof(EntryPoint).Assembly.Location);
        Directory.CreateDirectory(Path.Combine(Templates, "Process"));
        // The feed's only version is a prerelease and prerelease is off, so the version can only
        // come from this template's dependency range.
        File.WriteAllText(Path.Combine(Templates, "Process", "template.json"), $"{{ \"dependencies\": {{ \"{PackageId}\": \"[3.0.0-beta]\" }} }}");

        var (_, log) = await Launch(allowPrerelease: false);

        Assert.True(Directory.Exists(InstallPackageCommand.GetPackageFolder(PackageId, "3.0.0-beta")));
        Assert.Contains("The explorer was launched.", log);
    }

    [Fact]
    public async Task FailsWithoutVersionOrEntryPoint()
    {
        ResetFeed();
        // An empty feed and no templates leave no version to install.
        await Assert.ThrowsAsync<FileNotFoundException>(() => Launch(allowPrerelease: true));

        AddPackage("4.0.0", typeof(AutomationTools).Assembly.Location);
        // xUnit's ThrowsAsync matches the exact type, so this expects a plain Exception. The
        // package holds the contracts assembly, which is expected to lack the AutomationTools
        // attribute.
        var exception = await Assert.ThrowsAsync<Exception>(() => Launch(allowPrerelease: true));
        Assert.Contains("'AutomationTools' attribute", exception.Message);
    }

    private static async Task<(List<string> Statuses, string Log)> Launch(bool allowPrerelease)
    {
        var statuses = new List<string>();
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            await LauncherUtils.LaunchUiExplorer(statuses.Add, allowPrerelease);
        }
        finally
        {
            // Trace listeners are process-wide, so this runs in finally: a failing launch then
            // leaves nothing capturing later tests. The flush comes before the text is read.
            Trace.Listeners.Remove(listener);
            listener.Flush();
        }

        return (statuses, log.ToString());
    }

    private static void ResetFeed()
    {
        // Templates from an earlier test would otherwise give later tests a fallback version.
        foreach (var folder in new[] { UserConfiguration.DeployedLocalActivityFeed, Templates })
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }

        // Recreated so that the feed exists but is empty.
        Directory.CreateDirectory(UserConfiguration.DeployedLocalActivityFeed);
    }

    private static void AddPackage(string version, string assembly)
    {
        // Removing a previous install keeps the File.Exists check from passing on files left by an
        // earlier run.
        var installed = InstallPackageCommand.GetPackageFolder(PackageId, version);
        if (Directory.Exists(installed))
        {
            Directory.Delete(installed, recursive: true);
        }

        var builder = new PackageBuilder { Id = PackageId, Version = NuGetVersion.Parse(version), Description = "Test package" };
        builder.Authors.Add("Tests");
        // The DLL goes under lib/net10.0, the path the first test looks for after extraction.
        builder.Files.Add(new PhysicalPackageFile { SourcePath = assembly, TargetPath = $"lib/net10.0/{Path.GetFileName(assembly)}" });
        using var stream = File.Create(Path.Combine(UserConfiguration.DeployedLocalActivityFeed, $"{PackageId}.{version}.nupkg"));
        builder.Save(stream);
    }
}

/*
 * Picks a version of the UI automation activities package, installs it for .NET Core and starts
 * the UI explorer from the installed assemblies. LaunchUiExplorer asks GetVersion first, which
 * prefers the latest package on the deployed local feed and falls back to template.json files
 * under ProjectTemplates. It then installs the package, reports progress through statusAction and
 * looks for an entry point marked by AutomationToolsAttribute. Errors while scanning templates or
 * loading assemblies are traced and skipped, but a missing version or entry point throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UiPath.Activities.Contracts;
using UiPath.NuGet;
using UiPath.NuGet.UiPathUtils;
using UiPath.Shared.Configuration;
using NuGet.Versioning;
using UiPath.Explorer.Launcher.Properties;
using UiPath.Shared;

namespace UiPath.Explorer.Launcher;

internal static class LauncherUtils
{
    private const string PackageId = "UiPath.UIAutomation.Activities";
    /// <summary>
    /// statusAction is only called after the version lookup, so no status is shown while the feed
    /// is queried.
    /// </summary>
    internal static async Task LaunchUiExplorer(Action<string> statusAction, bool allowPrereleasePackages)
    {
        const string targetLanguage = "UiAutomationActivities";

        var version = await GetVersion(PackageId, allowPrereleasePackages);

        statusAction(Resources.InstallingPackages_Text);

        var installPath = InstallPackageCommand.GetPackageFolder(PackageId, version);

        var configurationInstallCommand = new ConfigurationInstallPackageCommand(
            TargetFramework.NetCore,
            targetLanguage,
            installPath,
            Array.Empty<string>(),
            new[] { new Package(PackageId, version) });

        var assemblies = await new PackageManager().Install(configurationInstallCommand);

        statusAction(Resources.LaunchingUiExplorer_Text);

        var automationTools = GetAutomationTools(assemblies) ?? throw new Exception("Couldn't find any assembly having the 'AutomationTools' attribute.");
        // The cast throws if EntryPoint does not derive from AutomationTools, and CreateInstance
        // needs a public parameterless constructor.
        var instance = (AutomationTools)Activator.CreateInstance(automationTools.EntryPoint);

        instance.LaunchUiExplorer();
    }

    private static async Task<string> GetVersion(string id, bool allowPrerelease)
    {
        var packages = (await Utils.GetLatestPackages(UserConfiguration.DeployedLocalActivityFeed, allowPrerelease)).ToList();
        // Ids match case-insensitively, and Find gives null when nothing matches, which sends
        // control to the template fallback.
        var package = packages.Find(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
        if (package != default)
        {
            return package.Version;
        }
        else if (await TryGetUIAVersionFromProjectTemplates() is {} version)
        {
            return version;
        }
        else
        {
            throw new global::System.IO.FileNotFoundException("Unable to determine the version of the UiPath.UIAutomation.Activities package to use.");
        }
    }

    /// <summary>
    /// Returns null instead of throwing: the outer catch covers a missing folder, and the inner
    /// catch lets one bad file not stop the search.
    /// </summary>
    private static async Task<string> TryGetUIAVersionFromProjectTemplates()
    {
        try
        {
            var fixedDependenciesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "ProjectTemplates");
            foreach (var filePath in System.IO.Directory.EnumerateFiles(fixedDependenciesFolder, "template.json", System.IO.SearchOption.AllDirectories))
            {
                try
                {
                    var fileContent = await System.IO.File.ReadAllTextAsync(filePath);
                    // "UiPath.UIAutomation.Activities": "[24.10.3]"
                    var match = System.Text.RegularExpressions.Regex.Match(fileContent, "\"UiPath.UIAutomation.Activities\":\\s*\"\\[(.*?)\\]\"", System.Text.RegularExpressions.RegexOptions.Compiled);
                    if (match is not null && match.Success)
                    {
                        // ^1 picks the last group, which is the single capture group, so "[1.2.3]"
                        // yields 1.2.3.
                        var versionString = match.Groups[^1].Value;
                        // Unparseable text is skipped so the next file is tried, and the first
                        // valid version found wins.
                        if (NuGetVersion.TryParse(versionString, out var _))
                        {
                            return versionString;
                        }
                    }

                }
                catch (Exception e)
                {
                    e.Trace();
                }
            }
        }
        catch (Exception e)
        {
            e.Trace();
        }
        return null;
    }

    /// <summary>
    /// Later matches overwrite earlier ones, so the last assembly with the attribute is used, and
    /// null comes back if none has it.
    /// </summary>
    private static AutomationToolsAttribute GetAutomationTools(IEnumerable<string> assemblies)
    {
        AutomationToolsAttribute automationTools = null;
        foreach (var assembly in assemblies)
        {
            try
            {
                var customAttribute = Assembly.LoadFrom(assembly).GetCustomAttribute<AutomationToolsAttribute>();

                if (customAttribute != null)
                {
                    automationTools = customAttribute;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceInformation(e.ToString());
            }
        }

        return automationTools;
    }
}

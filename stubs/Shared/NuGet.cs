// Stand-in for the maker's NuGet libraries: reads the packages of a local feed and installs one from the deployed feed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using UiPath.NuGet.UiPathUtils;
using UiPath.Shared.Configuration;

namespace UiPath.NuGet
{
    public record Package(string Id, string Version);

    public enum TargetFramework
    {
        NetCore
    }

    public static class InstallPackageCommand
    {
        public static string GetPackageFolder(string id, string version) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", id, version);
    }

    public class ConfigurationInstallPackageCommand
    {
        public ConfigurationInstallPackageCommand(TargetFramework framework, string targetLanguage, string installPath, string[] sources, IEnumerable<Package> packages)
        {
            InstallPath = installPath;
            Packages = packages;
        }

        public string InstallPath { get; }
        public IEnumerable<Package> Packages { get; }
    }

    public class PackageManager
    {
        public Task<IEnumerable<string>> Install(ConfigurationInstallPackageCommand command) => Task.Run<IEnumerable<string>>(() =>
        {
            var framework = new NuGetFramework(FrameworkConstants.FrameworkIdentifiers.NetCoreApp, new Version(Environment.Version.Major, Environment.Version.Minor));
            var assemblies = new List<string>();
            foreach (var package in command.Packages)
            {
                var identity = new PackageIdentity(package.Id, NuGetVersion.Parse(package.Version));
                var path = Utils.ReadFeed(UserConfiguration.DeployedLocalActivityFeed).FirstOrDefault(x => x.Identity.Equals(identity)).Path
                    ?? throw new FileNotFoundException($"The package {identity} is not in the deployed feed.");
                ZipFile.ExtractToDirectory(path, command.InstallPath, overwriteFiles: true);

                using var reader = new PackageArchiveReader(path);
                var lib = NuGetFrameworkUtility.GetNearest(reader.GetLibItems(), framework, x => x.TargetFramework);
                assemblies.AddRange((lib?.Items ?? [])
                    .Where(x => x.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    .Select(x => Path.GetFullPath(Path.Combine(command.InstallPath, x))));
            }

            return assemblies;
        });
    }
}

namespace UiPath.NuGet.UiPathUtils
{
    public static class Utils
    {
        public static Task<IEnumerable<Package>> GetLatestPackages(string feed, bool allowPrerelease) => Task.Run<IEnumerable<Package>>(() =>
            ReadFeed(feed)
                .Select(x => x.Identity)
                .Where(x => allowPrerelease || !x.Version.IsPrerelease)
                .GroupBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
                .Select(x => new Package(x.Key, x.Max(p => p.Version).ToNormalizedString()))
                .ToList());

        internal static IEnumerable<(string Path, PackageIdentity Identity)> ReadFeed(string feed)
        {
            foreach (var path in Directory.EnumerateFiles(feed, "*.nupkg", SearchOption.AllDirectories))
            {
                using var reader = new PackageArchiveReader(path);
                yield return (path, reader.GetIdentity());
            }
        }
    }
}

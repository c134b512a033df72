// Stand-in for the maker's shared libraries: extension methods, configuration, logging and the UI language.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UiPath.Shared
{
    public static class Extensions
    {
        public static void Trace(this Exception exception) => System.Diagnostics.Trace.TraceError(exception.ToString());

        public static string Copyright(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;

        public static Version GetVersion(this Assembly assembly) => assembly.GetName().Version;
    }
}

namespace UiPath.Shared.Configuration
{
    public static class UserConfiguration
    {
        public static string DeployedLocalActivityFeed => Path.Combine(AppContext.BaseDirectory, "Packages");
    }
}

namespace UiPath.Studio.App.Logging
{
    public static class StudioLogManager
    {
        public static void Initialize(string name)
        {
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(Path.GetTempPath(), name + ".log")));
            Trace.AutoFlush = true;
        }
    }
}

namespace UiPath.UI.Shared.Utilities
{
    public static class UiPathLanguage
    {
        public static bool ApplyLanguage(string language)
        {
            try
            {
                Apply(CultureInfo.GetCultureInfo(language, predefinedOnly: true));
                return true;
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }

        public static void ApplyLanguage() => Apply(CultureInfo.InstalledUICulture);

        private static void Apply(CultureInfo culture) => CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}

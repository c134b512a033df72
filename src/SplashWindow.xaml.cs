/*
 * Runs the UI explorer launch behind a splash window. The constructor lets only one launcher run,
 * through a named mutex, and reads the language and prerelease choice from command-line pairs
 * before it loads the XAML. Once the window has loaded, LauncherUtils.LaunchUiExplorer gets
 * SetStatus as its progress callback, and the window closes on success or failure, with an error
 * box after a failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using UiPath.Shared;
using UiPath.Studio.App.Logging;
using UiPath.UI.Shared.Utilities;

namespace UiPath.Explorer.Launcher;

public partial class SplashWindow : Window
{
    private const string MutexName = "UiPath.Explorer.Launcher";
    /// <summary>
    /// Static, so the mutex stays referenced for the whole process and its name stays held.
    /// </summary>
    private static Mutex _singleInstanceMutex;
    private bool _allowPrereleasePackages = true;

    public SplashWindow()
    {
        Copyright = $"{typeof(SplashWindow).Assembly.Copyright()} {DateTime.UtcNow.Year}";
        Version = typeof(SplashWindow).Assembly.GetVersion()?.ToString(3) ?? string.Empty;

        try { StudioLogManager.Initialize(typeof(SplashWindow).Assembly.GetName().Name); } catch (Exception e) { e.Trace(); }

        bool mutexCreated;
        // If the mutex cannot be created, the launch goes ahead as if this were the only instance.
        try { _singleInstanceMutex = new Mutex(false, MutexName, out mutexCreated); } catch (Exception e) { e.Trace(); mutexCreated = true; }
        if (!mutexCreated)
        {
            Environment.Exit(0);
            return;
        }

        var arguments = GetArguments();
        // Falls back to the installed UI culture when -language is missing or ApplyLanguage
        // rejects it.
        if (!arguments.TryGetValue("-language", out var lang) || !UiPathLanguage.ApplyLanguage(lang))
        {
            UiPathLanguage.ApplyLanguage();
        }
        if (arguments.TryGetValue("-prerelease", out var allowPrereleasePackages) && bool.TryParse(allowPrereleasePackages, out var result))
        {
            _allowPrereleasePackages = result;
        }


        DataContext = this;
        InitializeComponent();
        Loaded += SplashWindow_Loaded;
    }

    /// <summary>
    /// Version holds major.minor.build, so 23.10.0 shows as Version 2023.10.0.
    /// </summary>
    public string CopyrightVersion => $"{Copyright} • Version 20{Version}";
    public string Copyright { get; }
    public string Version { get; }

    private async void SplashWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await LauncherUtils.LaunchUiExplorer(SetStatus, _allowPrereleasePackages);
            Close();
        }
        catch (Exception exception)
        {
            exception.Trace();
            Close();
            MessageBox.Show(Properties.Resources.UiExplorer_Launcher_Failed, Properties.Resources.Error_MessageBox_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// The launch may report from other threads, so the text is set on the window's dispatcher.
    /// </summary>
    public void SetStatus(string status) => Dispatcher.Invoke(() => StatusText.Text = status);

    private static Dictionary<string, string> GetArguments()
    {
        var dictionary = new Dictionary<string, string>();
        var arguments = Environment.GetCommandLineArgs();
        // Reads the arguments after the executable path as key/value pairs. For example, app.exe
        // -language de -prerelease gives -language=de and -prerelease with an empty value, which
        // bool.TryParse rejects, so prerelease stays allowed. A repeated key keeps its last value.
        for (var index = 1; index < arguments.Length; index += 2)
        {
            dictionary[arguments[index]] = arguments.Length > index + 1 ? arguments[index + 1] : string.Empty;
        }

        return dictionary;
    }

    private void CloseButtonOnClick(object sender, RoutedEventArgs e) => Close();
}

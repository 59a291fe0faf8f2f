using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using R1Manager.Models;
using R1Manager.Services;
using R1Manager.ViewModels;
using R1Manager.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;

namespace R1Manager;

public partial class App : Application
{
    private MainWindowViewModel _mainWindowViewModel;

    // Global, instantly-applied variable unit
    private string _currentUnit = "m";
    public string CurrentUnit
    {
        get => _currentUnit;
        set
        {
            // Setting the same unit again raises no event.
            if (_currentUnit == value) return;
            _currentUnit = value;
            UnitChanged?.Invoke(_currentUnit);
        }
    }
    // Fires when user changes the unit anywhere in the app
    public event Action<string> UnitChanged;

    // localized language
    public string CurrentLanguage { get; set; } = "en-UK";
    public event Action<string> LanguageChanged;

    // Config
    public AppConfig ConfigurationFile { get; set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        // Load previous configuration
        ConfigurationFile = ConfigService.Load();
        // Sets the field, not the property, so restoring the saved unit raises no UnitChanged
        // during startup.
        _currentUnit = ConfigurationFile.InputUnit;
        CurrentLanguage = ConfigurationFile.Language;

        // Load the default language resource
        LoadDefaultLanguageResource();
    }

    /// <summary>
    /// Forces the loading of a default language resource.
    /// </summary>
    private void LoadDefaultLanguageResource()
    {
        // Current is null when no application is running; then no language dictionary is merged.
        if (Current != null)
        {
            // Only "is-IS" is matched here; any other saved value loads the en-UK resources.
            if (ConfigurationFile.Language == "is-IS")
            {
                Current.Resources.MergedDictionaries.Add(new Avalonia.Markup.Xaml.Styling.ResourceInclude(new Uri("avares://R1Manager/Lang/is-IS.axaml")) { Source = new Uri("avares://R1Manager/Lang/is-IS.axaml") });
            }
            else
            {
                Current.Resources.MergedDictionaries.Add(new Avalonia.Markup.Xaml.Styling.ResourceInclude(new Uri("avares://R1Manager/Lang/en-UK.axaml")) { Source = new Uri("avares://R1Manager/Lang/en-UK.axaml") });
            }
        }
    }

    public void ChangeLanguage(string languageCode)
    {
        // A null or blank code leaves the current resources and language unchanged.
        if (Current == null || string.IsNullOrWhiteSpace(languageCode))
            return;

        var merged = Current.Resources.MergedDictionaries;

        // Remove old language resources
        var old = merged
            .Where(d => d is Avalonia.Markup.Xaml.Styling.ResourceInclude ri && ri.Source?.OriginalString?.Contains("/Lang/") == true)
            .ToList();

        foreach (var dict in old)
        {
            merged.Remove(dict);
        }

        // Add new one
        var uriString = $"avares://R1Manager/Lang/{languageCode}.axaml";
        merged.Add(new Avalonia.Markup.Xaml.Styling.ResourceInclude(new Uri(uriString)) { Source = new Uri(uriString) });

        // Set before the event fires so handlers reading CurrentLanguage see the new value.
        CurrentLanguage = languageCode;

        // notify UI
        LanguageChanged?.Invoke(languageCode);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainWindowViewModel(),
                Title = $"R1Manager v{GetVersionString()}"
            };

            // Kept so OnQuit can disconnect the devices.
            _mainWindowViewModel = desktop.MainWindow.DataContext as MainWindowViewModel;

            desktop.MainWindow.Width = ConfigurationFile.WindowWidth;
            desktop.MainWindow.Height = ConfigurationFile.WindowHeight;

            // Manual placement makes the window use the saved Position below.
            desktop.MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            // Saved coordinates are truncated to whole pixels.
            desktop.MainWindow.Position = new PixelPoint((int)ConfigurationFile.WindowPositionX, (int)ConfigurationFile.WindowPositionY);

            // Settings are saved only under the desktop lifetime, where this handler is attached.
            // Closing comes before MainWindow's Closed handler ends the process.
            desktop.MainWindow.Closing += OnExit;
        }

        base.OnFrameworkInitializationCompleted();
    }

    private void OnExit(object sender, EventArgs e)
    {
        OnQuit();
    }

    private void OnQuit()
    {
        // Settings are written before the devices are disconnected.
        ConfigurationFile.InputUnit = CurrentUnit;
        ConfigurationFile.Language = CurrentLanguage;
        // The 800x600 size and 100,100 position are used only when the lifetime is not desktop.
        ConfigurationFile.WindowWidth = (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.Width ?? 800;
        ConfigurationFile.WindowHeight = (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.Height ?? 600;
        ConfigurationFile.WindowPositionX = (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.Position.X ?? 100;
        ConfigurationFile.WindowPositionY = (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow.Position.Y ?? 100;

        ConfigService.Save(ConfigurationFile);

        _mainWindowViewModel.DisconnectAllVinda();
    }

    /// <summary>
    /// Retrieves the version information for the application, ensuring a valid
    /// version string is returned.
    /// </summary>
    /// <remarks>This method attempts to retrieve the version information from the executing assembly. If the
    /// version information is not available or invalid, it falls back to a default version of "0.0.0". The version
    /// string is extracted from the assembly's metadata and validated using a regular expression.</remarks>
    /// <returns>A string representing the version of the application in the format "x.y.z", where 'x', 'y', and 'z' are
    /// non-negative integers. Returns "0.0.0" if the version information is missing or invalid.</returns>
    private static string GetVersionString()
    {
        try
        {
            var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            string raw = null;

            // Location can be empty; then the assembly version is used instead.
            if (!string.IsNullOrEmpty(asm.Location))
            {
                var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
                if (!string.IsNullOrWhiteSpace(fvi.ProductVersion))
                    raw = fvi.ProductVersion;
            }

            if (string.IsNullOrWhiteSpace(raw))
                raw = asm.GetName().Version?.ToString() ?? "0.0.0";

            var m = System.Text.RegularExpressions.Regex.Match(raw, @"^\s*(\d+)(?:\.(\d+))?(?:\.(\d+))?");
            if (m.Success)
            {
                var major = m.Groups[1].Value;
                var minor = m.Groups[2].Success ? m.Groups[2].Value : "0";
                var patch = m.Groups[3].Success ? m.Groups[3].Value : "0";
                return $"{major}.{minor}.{patch}";
            }

            return "0.0.0";
        }
        catch
        {
            // Any failure while reading version data gives "0.0.0" instead of stopping window
            // creation.
            return "0.0.0";
        }
    }
}

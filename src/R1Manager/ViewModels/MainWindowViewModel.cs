using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using R1_Setup;
using R1Manager.Connection;

namespace R1Manager.ViewModels;

/// <summary>
/// One language the user can pick; DisplayName is the language code App.ChangeLanguage takes.
/// </summary>
public record LanguageOption(string DisplayName);

/// <summary>
/// The main window's list of machines, language, unit and menu commands.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    // Kept equal to UdpBroadcastService.vinduList, in the same order, on the UI thread.
    public ObservableCollection<Vinda> VinduList { get; } = new();

    public ObservableCollection<LanguageOption> Languages { get; } = new() { new("en-UK"), new("is-IS") };

    [ObservableProperty]
    private LanguageOption? _selectedLanguage;

    public MainWindowViewModel()
    {
        UdpBroadcastService.VinduListChanged += (s, e) => Dispatcher.UIThread.Post(SyncVinduList);
        SyncVinduList();

        if (Application.Current is App app)
        {
            // The field is set, not the property, so the saved language is not loaded a second time.
            _selectedLanguage = Languages.FirstOrDefault(l => l.DisplayName == app.CurrentLanguage) ?? Languages[0];
            app.UnitChanged += _ => NotifyAllVariables();
            app.LanguageChanged += _ => NotifyAllVariables();
        }
    }

    private void SyncVinduList()
    {
        // ToArray copies without enumerating, so a change on a network thread cannot break it.
        var source = UdpBroadcastService.vinduList.ToArray();
        for (int i = VinduList.Count - 1; i >= 0; i--)
        {
            if (!source.Contains(VinduList[i])) VinduList.RemoveAt(i);
        }
        for (int i = 0; i < source.Length; i++)
        {
            int at = VinduList.IndexOf(source[i]);
            if (at == -1) VinduList.Insert(i, source[i]);
            else if (at != i) VinduList.Move(at, i);
        }
    }

    // Makes the panels read their values, units and tooltips again.
    private void NotifyAllVariables()
    {
        foreach (var vinda in VinduList)
        {
            foreach (var variable in vinda.ControlVariables!.Values)
            {
                variable?.NotifyValueChanged();
            }
        }
    }

    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        if (value != null) (Application.Current as App)?.ChangeLanguage(value.DisplayName);
    }

    [RelayCommand]
    private void Translate()
    {
        SelectedLanguage = Languages.First(l => l != SelectedLanguage);
    }

    [RelayCommand]
    private void ChangeToM() => SetUnit("m");

    [RelayCommand]
    private void ChangeToFt() => SetUnit("ft");

    [RelayCommand]
    private void ChangeToFa() => SetUnit("fa");

    private static void SetUnit(string unit)
    {
        if (Application.Current is App app) app.CurrentUnit = unit;
    }

    private static Window? MainWindow => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    // Closing the main window saves the settings and disconnects the machines (App.OnQuit).
    [RelayCommand]
    private void Exit()
    {
        MainWindow?.Close();
    }

    public void DisconnectAllVinda()
    {
        foreach (var vinda in UdpBroadcastService.vinduList.ToArray())
        {
            if (vinda.VindaConnected) UdpBroadcastService.DisconnectVinda(vinda);
        }
    }

    /// <summary>
    /// Loads the firmware file the user picks and sends its update summary to every connected
    /// machine; the machines then ask for the packets (UdpBroadcastService.ProcessOTA).
    /// </summary>
    [RelayCommand]
    private async Task UpdateAllConnectedVindas()
    {
        var window = MainWindow;
        if (window is null) return;
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = false });
        var path = files.FirstOrDefault()?.TryGetLocalPath();
        if (path is null) return;

        try
        {
            OTAMessageHelper.InitializeLocalFileForUpdate(path);
        }
        catch (Exception)
        {
            // The helper has shown the invalid version box.
            return;
        }

        // A name with no "-" or "." is left unloaded by the helper, which then shows no box.
        var program = OTAMessageHelper.programList.FirstOrDefault();
        if (program is null || program.Filename != Path.GetFileName(path))
        {
            await OTAMessageHelper.ShowInvalidVersionBox(window, Path.GetFileName(path));
            return;
        }

        foreach (var vinda in UdpBroadcastService.vinduList.ToArray())
        {
            if (!vinda.VindaConnected || vinda.vinduSocket is null) continue;
            vinda.OtaUpdateInProgress = true;
            vinda.OtaTotalPackets = program.TotalPacketCount1024;
            vinda.OtaResult = 0;
            TcpService.SendMasterByteMessage(OTAMessageHelper.PrepareOTAMessageBinary(program.ProgramVersion, 0, true, 1024), vinda.IpAddress, vinda.vinduSocket);
        }
    }
}

/*
 * Drives the main window as a user would, through the headless Avalonia harness. It covers the
 * startup size and title, machines found by broadcast, the language and unit commands, Exit, and
 * the saved order of machines, including a drag and drop. Machines are fed in either as real UDP
 * datagrams or directly through UdpBroadcastService.MessageInputProcessing. The view model's list
 * is compared with UdpBroadcastService.vinduList after Harness.RunUntil lets the posted sync run
 * on the UI thread.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using R1_Setup;
using R1Manager.Connection;
using R1Manager.Coverters;
using Xunit;

namespace R1Manager.Tests;

public class MainWindowJobTests
{
    [AvaloniaFact]
    public void Start_opens_the_main_window_with_the_saved_size_and_the_version_in_its_title()
    {
        var window = Harness.MainWindow;

        // 1234 by 567 is the saved window size the harness starts with.
        Assert.Equal(1234, window.Width);
        Assert.Equal(567, window.Height);
        // For example "R1Manager v1.4.2": three numbers separated by dots, with nothing after
        // them.
        Assert.Matches(new Regex(@"^R1Manager v\d+\.\d+\.\d+$"), window.Title);
        // English strings are loaded at start.
        Assert.Equal("File", Application.Current!.FindResource("My.Strings.File"));
    }

    [AvaloniaFact]
    public void A_broadcast_status_puts_the_machine_into_the_list()
    {
        // Makes sure the main window, and with it the view model that follows the list, exists
        // before the machine is heard.
        _ = Harness.MainWindow;
        using var udp = new UdpClient();
        var status = Encoding.ASCII.GetBytes("<DNG><BST>DISC-1,0,12000,0,50000,0,150</BST></DNG>");
        // A real datagram, so the status goes through the UDP listener rather than directly into
        // MessageInputProcessing.
        udp.Send(status, status.Length, "127.0.0.1", 8086);

        // VinduList is synced by a post to the UI thread, so the test pumps until it shows the
        // machine.
        Harness.RunUntil(() => Harness.ViewModel.VinduList.Any(v => v.SerialNumber == "DISC-1"));

        var vinda = Harness.ViewModel.VinduList.Single(v => v.SerialNumber == "DISC-1");
        Assert.Equal("127.0.0.1", vinda.IpAddress);
        Assert.Equal(12000, vinda.DepthInMM);
        // With no name given, the name is the serial number.
        Assert.Equal("DISC-1", vinda.Name);
        Assert.Equal(UdpBroadcastService.vinduList.ToArray(), Harness.ViewModel.VinduList.ToArray());

        // A machine with a program before version 130 reports depth and bottom scaled by 509.
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>OLD-1,0,50900,0,50900,0,120</BST></DNG>", "127.0.0.2");
        // 50900 / 509 = 100 for both depth and bottom, because the last field, 120, is below 130.
        var old = UdpBroadcastService.vinduList[UdpBroadcastService.FindVindaBySerial("OLD-1")];
        Assert.Equal(100, old.DepthInMM);
        Assert.Equal(100, old.Bottom);
    }

    [AvaloniaFact]
    public void The_language_box_and_Options_Language_switch_the_resources()
    {
        var viewModel = Harness.ViewModel;
        var app = (App)Application.Current!;

        // Setting the property runs OnSelectedLanguageChanged, which calls App.ChangeLanguage.
        viewModel.SelectedLanguage = viewModel.Languages.Single(l => l.DisplayName == "is-IS");
        Assert.Equal("is-IS", app.CurrentLanguage);
        Assert.Equal("Skrá", app.FindResource("My.Strings.File"));
        // A Vinda created after the switch also gets its tooltip in the new language.
        Assert.Equal("Fisknæmi", new Vinda().GetControlVariable(10101).ToolTipText);

        // Translate picks the first language that is not selected; with two languages, this goes
        // back to en-UK.
        viewModel.TranslateCommand.Execute(null);
        Assert.Equal("en-UK", viewModel.SelectedLanguage!.DisplayName);
        Assert.Equal("File", app.FindResource("My.Strings.File"));
    }

    [AvaloniaFact]
    public void The_unit_commands_set_the_unit_and_refresh_the_listed_machines()
    {
        var viewModel = Harness.ViewModel;
        var app = (App)Application.Current!;
        var (vinda, _) = Harness.ConnectedVinda("UNIT-1", "127.0.0.21");
        // The view model gets the machine only after the posted sync has run.
        Harness.RunUntil(() => viewModel.VinduList.Contains(vinda));
        int refreshed = 0;
        // Counts Value notifications on setting 10104; one unit change should raise exactly one.
        vinda.ControlVariables![10104].PropertyChanged += (s, e) => { if (e.PropertyName == "Value") refreshed++; };
        var converter = new MillimetersToMetersConverter();
        try
        {
            viewModel.ChangeToFtCommand.Execute(null);
            Assert.Equal("ft", app.CurrentUnit);
            Assert.Equal(1, refreshed);
            // 3050 mm is 10.006 ft at 0.3048 m per foot, shown as 10 ft; 200 mm is 0.656 ft, shown
            // as 0.7 ft.
            Assert.Equal("10 ft", converter.Convert(3050, typeof(string), null, null!));
            Assert.Equal("0.7 ft", converter.Convert(200, typeof(string), null, null!));

            viewModel.ChangeToFaCommand.Execute(null);
            // 3658 mm divided by 1828.8 mm per fathom is 2.0002 fa.
            Assert.Equal("2 fa", converter.Convert(3658.0, typeof(string), null, null!));
        }
        finally
        {
            // Goes back to metres even when an assert fails, so later tests read values in m.
            viewModel.ChangeToMCommand.Execute(null);
        }
        Assert.Equal("m", app.CurrentUnit);
        // 3050 mm is 3.05 m, shown as 3 m, while 1500 mm is shown as 1.5 m.
        Assert.Equal("3 m", converter.Convert(3050, typeof(string), null, null!));
        Assert.Equal("1.5 m", converter.Convert(1500, typeof(string), null, null!));
    }

    [AvaloniaFact]
    public void Exit_saves_the_settings_and_tells_each_connected_machine()
    {
        var window = Harness.MainWindow;
        var (vinda, machine) = Harness.ConnectedVinda("EXIT-1", "127.0.0.22");
        vinda.Name = "Starboard";
        // Puts the new name into the configuration that the exit save writes out.
        vinda.SaveNewNameToConfig();
        ((App)Application.Current!).CurrentUnit = "fa";
        // The test process must go on: the close is cancelled after App's handler has run.
        void KeepOpen(object? s, WindowClosingEventArgs e) => e.Cancel = true;
        window.Closing += KeepOpen;
        try
        {
            // With the old file deleted, the contents read below can only come from the exit save.
            File.Delete("appconfig.json");
            Harness.ViewModel.ExitCommand.Execute(null);
        }
        finally
        {
            window.Closing -= KeepOpen;
            ((App)Application.Current!).CurrentUnit = "m";
        }

        // Each connected machine is sent this message and marked disconnected.
        Assert.Equal("<DNG><MCL></DNG>", Harness.Read(machine, "<DNG><MCL></DNG>"));
        Assert.False(vinda.VindaConnected);
        var saved = File.ReadAllText("appconfig.json");
        Assert.Contains("\"InputUnit\": \"fa\"", saved);
        Assert.Contains("\"Language\": \"en-UK\"", saved);
        // 1234 is the window width, saved together with the unit and the language.
        Assert.Contains("\"WindowWidth\": 1234", saved);
        Assert.Contains("\"Name\": \"Starboard\"", saved);
    }

    [AvaloniaFact]
    public void A_machine_with_a_saved_order_takes_its_place_when_discovered()
    {
        _ = Harness.MainWindow;
        // The saved config lists ORD-B at 0 and ORD-A at 1; A is heard first.
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>ORD-A,0,0,0,0,0,150</BST></DNG>", "127.0.0.31");
        // B, heard second, goes in before A because its saved order is lower.
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>ORD-B,0,0,0,0,0,150</BST></DNG>", "127.0.0.32");
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>ORD-NONE,0,0,0,0,0,150</BST></DNG>", "127.0.0.33");

        int a = UdpBroadcastService.FindVindaBySerial("ORD-A");
        int b = UdpBroadcastService.FindVindaBySerial("ORD-B");
        // B sits directly before A, as saved, even though A was heard first.
        Assert.Equal(a - 1, b);
        // A machine with no saved order goes to the end.
        Assert.Equal(UdpBroadcastService.vinduList.Count - 1, UdpBroadcastService.FindVindaBySerial("ORD-NONE"));
        Harness.RunUntil(() => Harness.ViewModel.VinduList.Count == UdpBroadcastService.vinduList.Count);
        Assert.Equal(UdpBroadcastService.vinduList.ToArray(), Harness.ViewModel.VinduList.ToArray());

        // Dropped below the last machine, the first one moves to the end, and its place is saved.
        var list = Harness.MainWindow.FindControl<ListBox>("VinduListBox")!;
        // Waits until the ListBox has a container for its last item, since the drop point is taken
        // from it.
        Harness.RunUntil(() => list.ContainerFromIndex(list.ItemCount - 1) is not null);
        var last = list.ContainerFromIndex(list.ItemCount - 1)!;
        // 10 pixels below the bottom of the last item, in the list's coordinates.
        var below = last.TranslatePoint(new Point(1, last.Bounds.Height + 10), list)!.Value;
        var first = UdpBroadcastService.vinduList[0];
        var data = new DataObject();
        // The data is stored under the key "vinda", where the drop handler takes the machine from.
        data.Set("vinda", first);
        list.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, list, below, KeyModifiers.None));
        Assert.Same(first, UdpBroadcastService.vinduList[^1]);
        var saved = ((App)Application.Current!).ConfigurationFile.Vindas.Single(v => v.SerialNumber == first.SerialNumber);
        // The saved Order is the moved machine's new index.
        Assert.Equal(UdpBroadcastService.vinduList.Count - 1, saved.Order);
    }
}

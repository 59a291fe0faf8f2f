/*
 * Checks one machine's panel and its connection. It covers a management status joining a socket,
 * the TCP listener accepting each connection once, settings messages filling values and the panel
 * layout, the PCC answers, the panel's commands and setting templates sending their messages, and
 * renaming. Messages from machines are handed to UdpBroadcastService.MessageInputProcessing with a
 * sender address. What the program sends is read from the far end of a Harness socket pair.
 * SharedResources.vinduSockets is shared static state, and tests add sockets to it by hand where
 * the listener would.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using R1_Setup;
using R1Manager.Connection;
using R1Manager.Shared;
using R1Manager.Views;
using Xunit;

namespace R1Manager.Tests;

public class PanelJobTests
{
    [AvaloniaFact]
    public void Management_status_marks_the_machine_connected_and_joins_its_socket()
    {
        _ = Harness.MainWindow;
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>CONN-1,0,0,0,0,0,150</BST></DNG>", "127.0.0.41");
        // TcpService.HandleDevice registers each accepted connection by the machine's address.
        var (socket, _) = Harness.Loopback("127.0.0.41");
        // Added by hand, as the listener would for a connection from 127.0.0.41.
        SharedResources.vinduSockets.Add(socket);
        // Another machine's socket, registered later, is not this machine's.
        var (other, _) = Harness.Loopback("127.0.0.49");
        SharedResources.vinduSockets.Add(other);
        var vinda = UdpBroadcastService.vinduList[UdpBroadcastService.FindVindaBySerial("CONN-1")];
        bool reconnectNotified = false;
        // |= keeps the flag true once ReconnectAvailable has been raised.
        vinda.PropertyChanged += (s, e) => reconnectNotified |= e.PropertyName == nameof(Vinda.ReconnectAvailable);

        // An MST status from the same address as the broadcast above.
        UdpBroadcastService.MessageInputProcessing("<DNG><MST>CONN-1,4,15000,1,60000,245,200,63</MST></DNG>", "127.0.0.41");

        Assert.True(vinda.VindaConnected);
        // The other socket, from another address, keeps its NEW serial number.
        Assert.Equal("NEW", other.SerialNumber);
        Assert.Same(socket, vinda.vinduSocket);
        Assert.Equal("CONN-1", socket.SerialNumber);
        // The third field, 15000, is the depth in mm.
        Assert.Equal(15000, vinda.DepthInMM);
        // 245 and 63 arrive as tenths, giving 24.5 and 6.3.
        Assert.Equal(24.5, vinda.Volt);
        Assert.Equal(6.3, vinda.Amper);
        Assert.True(vinda.Pseudobottom);
        Assert.True(reconnectNotified);
    }

    [AvaloniaFact]
    public void A_machine_connecting_to_the_listener_is_accepted_once_and_joined()
    {
        _ = Harness.MainWindow;
        UdpBroadcastService.MessageInputProcessing("<DNG><BST>TCP-1,0,0,0,0,0,150</BST></DNG>", "127.0.0.1");
        var vinda = UdpBroadcastService.vinduList[UdpBroadcastService.FindVindaBySerial("TCP-1")];
        // No Ethernet interface shares 127.0.0.0/24, so the listener takes the address FindIP stores.
        SharedResources.masterIPAddress = "127.0.0.1";
        // The listener runs on a background thread, so it does not keep the test process alive.
        var service = new TcpService();
        new Thread(() => service.StartTcpService("127.0.0.1")) { IsBackground = true }.Start();
        TcpClient? machine = null;
        // Each connection is accepted once: no thread is left waiting in accept after it.
        for (int i = 0; i < 10; i++)
        {
            // Each round closes the previous connection before opening the next one.
            machine?.Close();
            // Waits until the closed connection's socket has left the list, so the next check sees
            // only the new one.
            Harness.RunUntil(() => Sockets().All(s => s.UnitIPaddress != "127.0.0.1"));
            // Retries until the listener accepts, since it may not be listening on controlPort
            // yet.
            Harness.RunUntil(() => { try { machine = new TcpClient("127.0.0.1", TcpService.controlPort); return true; } catch (SocketException) { return false; } });
            Harness.RunUntil(() => Sockets().Any(s => s.UnitIPaddress == "127.0.0.1"));
            // Lists every thread of this process and fails if any of them is sleeping in the
            // kernel's accept.
            Assert.DoesNotContain(Directory.GetDirectories("/proc/self/task"), WaitsInAccept);
        }

        // A status sent over the real connection, which its connection thread reads.
        machine!.GetStream().Write(Encoding.ASCII.GetBytes("<DNG><MST>TCP-1,0,0,0,0,251,0,3</MST></DNG>"));
        // The status marks the machine connected first and joins its socket after.
        Harness.RunUntil(() => vinda.vinduSocket != null);
        Assert.True(vinda.VindaConnected);
        Assert.Contains(vinda.vinduSocket, Sockets());
        // The socket takes its serial number from the status.
        Assert.Equal("TCP-1", vinda.vinduSocket.SerialNumber);
    }

    // The connection threads change the list under this lock.
    private static VinduSocket[] Sockets()
    {
        // The copy is taken under the same lock that the connection threads hold while they change
        // the list.
        lock (UdpBroadcastService.vinduList) return SharedResources.vinduSockets.ToArray();
    }

    private static bool WaitsInAccept(string thread)
    {
        // On Linux, wchan holds the name of the kernel function a thread is waiting in;
        // inet_csk_accept is the wait inside accept.
        try { return File.ReadAllText(thread + "/wchan") == "inet_csk_accept"; }
        catch (IOException) { return false; }   // the thread has ended
    }

    [AvaloniaFact]
    public void Settings_set_the_values_and_the_panel_follows_the_fishing_system()
    {
        var (vinda, _) = Harness.ConnectedVinda("SET-1", "127.0.0.42");

        // <4826> carries the fishing system, 6 here, and the other tags set settings by their ids.
        UdpBroadcastService.MessageInputProcessing("<DNG><MSE><1>SET-1,<4826>6,<10111>42,<10114>900</MSE></DNG>", "127.0.0.42");
        Assert.Equal(6, vinda.CurrentFishingSystem);
        Assert.Equal(42, vinda.ControlVariables![10111].Value);
        Assert.Equal(500, vinda.ControlVariables[10114].Value);   // held to the setting's maximum
        // With system 6, the first panel row starts with 10111 and has 10210 in fifth place.
        Assert.Same(vinda.ControlVariables[10111], vinda.Panel[0][0]);
        Assert.Same(vinda.ControlVariables[10210], vinda.Panel[0][4]);

        // System 1, with 10208 and 10705 set to 1, fills Panel[1][8] and starts a third row with
        // 10301.
        UdpBroadcastService.MessageInputProcessing("<DNG><MSE><1>SET-1,<4826>1,<10208>1,<10705>1</MSE></DNG>", "127.0.0.42");
        Assert.Same(vinda.ControlVariables[10101], vinda.Panel[0][0]);
        Assert.Same(vinda.ControlVariables[10291], vinda.Panel[1][8]);
        Assert.Same(vinda.ControlVariables[10301], vinda.Panel[2][0]);

        // Squid leaves the default layout's last control out.
        UdpBroadcastService.MessageInputProcessing("<DNG><MSE><1>SET-1,<4826>5</MSE></DNG>", "127.0.0.42");
        Assert.Same(vinda.ControlVariables[10210], vinda.Panel[1][2]);
        Assert.Null(vinda.Panel[1][9]);
    }

    [AvaloniaFact]
    public void Settings_start_and_bootloader_status_are_answered_with_PCC()
    {
        var (vinda, machine) = Harness.ConnectedVinda("PCC-1", "127.0.0.46");
        // Added to the shared list, as the listener does for each connection.
        SharedResources.vinduSockets.Add(vinda.vinduSocket);

        UdpBroadcastService.MessageInputProcessing("<DNG><MSE><INIT>PCC-1</MSE></DNG>", "127.0.0.46");
        Assert.Equal("<DNG><PCC></DNG>", Harness.Read(machine, "<DNG><PCC></DNG>"));
        // The settings start is answered with PCC and marks a connection as in progress.
        Assert.True(vinda.ConnectionInProgress);

        // A BLMST status with the serial number gets the same PCC answer.
        UdpBroadcastService.MessageInputProcessing("<DNG><BLMST>PCC-1</BLMST></DNG>", "127.0.0.46");
        Assert.Equal("<DNG><PCC></DNG>", Harness.Read(machine, "<DNG><PCC></DNG>"));
    }

    [AvaloniaFact]
    public void The_panel_buttons_send_their_messages_to_the_machine()
    {
        var (vinda, machine) = Harness.ConnectedVinda("CMD-1", "127.0.0.43");
        // 10208 is set to 1 first, so the toggle below sends 0.
        vinda.ControlVariables![10208].SetValue(1, true);
        var panel = new VinduWindow(vinda, Harness.MainWindow);

        // RaiseValue sends INC for the id given as its parameter, and LowerValue sends DEC.
        panel.RaiseValue.Execute(10101);
        Assert.Equal("<ZALREREN><MWR><10101><INC></MWR></ZALREREN>", Harness.Read(machine, "<ZALREREN><MWR><10101><INC></MWR></ZALREREN>"));
        panel.LowerValue.Execute(10105);
        Assert.Equal("<ZALREREN><MWR><10105><DEC></MWR></ZALREREN>", Harness.Read(machine, "<ZALREREN><MWR><10105><DEC></MWR></ZALREREN>"));
        panel.ToggleValue.Execute(10208);
        Assert.Equal("<ZALREREN><MWR><10208>0</MWR></ZALREREN>", Harness.Read(machine, "<ZALREREN><MWR><10208>0</MWR></ZALREREN>"));
        // A value goes out with a dot on a machine whose locale writes a comma.
        var culture = CultureInfo.CurrentCulture;
        // is-IS writes 2.5 as 2,5, yet the message must carry a dot.
        CultureInfo.CurrentCulture = new CultureInfo("is-IS");
        try { TcpService.ChangeVindaVariable(vinda.IpAddress!, vinda.vinduSocket, "10104", 2.5); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal("<ZALREREN><MWR><10104>2.5</MWR></ZALREREN>", Harness.Read(machine, "<ZALREREN><MWR><10104>2.5</MWR></ZALREREN>"));
        // The pseudobottom command also sets the Vinda's Pseudobottom.
        panel.Pseudobottom.Execute(null);
        Assert.Equal("<ZALREREN><MKY><GERVIBOTN>1</MKY></ZALREREN>", Harness.Read(machine, "<ZALREREN><MKY><GERVIBOTN>1</MKY></ZALREREN>"));
        Assert.True(vinda.Pseudobottom);
        panel.MainSwitch.Execute(null);
        Assert.Equal("<ZALREREN><MKY><ADALROFI></MKY></ZALREREN>", Harness.Read(machine, "<ZALREREN><MKY><ADALROFI></MKY></ZALREREN>"));
    }

    [AvaloniaFact]
    public void The_setting_templates_reach_the_panel_commands()
    {
        var (vinda, machine) = Harness.ConnectedVinda("TPL-1", "127.0.0.44");
        var panel = new VinduWindow(vinda, Harness.MainWindow);
        // The panel is placed in a shown window so the templates in App.axaml build its controls.
        var window = new Window { Content = panel };
        window.Show();
        // Waits until the templates have made a "+" button.
        Harness.RunUntil(() => panel.GetVisualDescendants().OfType<Button>().Any(b => (b.Content as string) == "+"));

        var raise = panel.GetVisualDescendants().OfType<Button>().First(b => (b.Content as string) == "+");
        // The template's button is bound to the panel's own command, which it reaches through
        // DataContext = this.
        Assert.Same(panel.RaiseValue, raise.Command);
        // The first "+" button carries 10101 as its parameter.
        raise.Command!.Execute(raise.CommandParameter);
        Assert.Equal("<ZALREREN><MWR><10101><INC></MWR></ZALREREN>", Harness.Read(machine, "<ZALREREN><MWR><10101><INC></MWR></ZALREREN>"));
        window.Close();
    }

    [AvaloniaFact]
    public void Rename_shows_the_new_name_and_an_empty_one_keeps_the_old()
    {
        var (vinda, _) = Harness.ConnectedVinda("REN-1", "127.0.0.45");

        Rename(vinda, "Bow reel");
        Assert.Equal("Bow reel", vinda.Name);
        var app = (App)Avalonia.Application.Current!;
        // The new name is also saved in the configuration under the serial number.
        Assert.Equal("Bow reel", app.ConfigurationFile.Vindas.Single(v => v.SerialNumber == "REN-1").Name);

        // A name of only spaces counts as empty, and the old name stays.
        Rename(vinda, "  ");
        Assert.Equal("Bow reel", vinda.Name);
    }

    private static void Rename(Vinda vinda, string name)
    {
        var dialog = new RenameVindaDialog(vinda);
        // The dialog is shown as a plain window so the test can work its controls directly.
        dialog.Show();
        dialog.FindControl<TextBox>("NewNameBox")!.Text = name;
        var ok = dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "OK");
        // Raising Click runs the dialog's OK handler as a press would.
        ok.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // OK closes the dialog in both cases.
        Assert.False(dialog.IsVisible);
    }
}

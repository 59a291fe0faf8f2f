/*
 * Sets up the headless Avalonia test app and offers helpers for the tests. Before App starts, the
 * builder writes the saved settings file and hands in the shared desktop lifetime. MainWindow and
 * ViewModel give access to that single running window. RunUntil pumps the UI dispatcher, so posted
 * work such as list syncs gets done. ConnectedVinda and Loopback list a machine and join it to a
 * local TCP stream that stands in for the machine's side. ReadBytes and Read take what the program
 * sent from that stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using R1_Setup;
using R1Manager.Connection;
using R1Manager.Tests;
using R1Manager.ViewModels;
using R1Manager.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace R1Manager.Tests;

public class TestAppBuilder
{
    // The saved settings the start test expects; written before App.Initialize reads them.
    public const string SavedConfig = """
        { "InputUnit": "m", "Language": "en-UK", "WindowWidth": 1234, "WindowHeight": 567,
          "WindowPositionX": 40, "WindowPositionY": 50,
          "Vindas": [ { "SerialNumber": "ORD-B", "Name": "Second", "Order": 0 },
                      { "SerialNumber": "ORD-A", "Name": "First", "Order": 1 } ] }
        """;

    public static AppBuilder BuildAvaloniaApp()
    {
        File.WriteAllText("appconfig.json", SavedConfig);
        // The headless session sets the app up itself; the lifetime is handed in as
        // SetupWithClassicDesktopLifetime does, so App opens its main window as in the program.
        var builder = AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true });
        // If the private field is not found, the null-forgiving operator makes this throw at
        // startup.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(builder, Harness.Desktop);
        return builder;
    }
}

/// <summary>
/// Starts the program once per process, as the desktop lifetime does: MainWindow binds UDP 8086,
/// which a second main window could not.
/// </summary>
public static class Harness
{
    public static readonly ClassicDesktopStyleApplicationLifetime Desktop = new();

    public static MainWindow MainWindow
    {
        get
        {
            var window = (MainWindow)Desktop.MainWindow!;
            // A hidden window is shown first, so MessageBox.Show, which checks owner.IsVisible,
            // opens modal boxes over it.
            if (!window.IsVisible) window.Show();
            return window;
        }
    }

    public static MainWindowViewModel ViewModel => (MainWindowViewModel)MainWindow.DataContext!;

    public static void RunUntil(Func<bool> condition)
    {
        // After 10 seconds the loop gives up without failing, so callers must check the condition
        // again themselves.
        var end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
    }

    /// <summary>A machine listed under serial and ip, connected through a loopback TCP pair.</summary>
    public static (Vinda vinda, NetworkStream machine) ConnectedVinda(string serial, string ip)
    {
        // Reading the property makes sure the main window exists and is showing before the machine
        // is listed.
        _ = MainWindow;
        // The broadcast text is handled as if it came from ip, which lists the machine so
        // FindVindaBySerial can find its index.
        UdpBroadcastService.MessageInputProcessing($"<DNG><BST>{serial},0,0,0,0,0,150</BST></DNG>", ip);
        var vinda = UdpBroadcastService.vinduList[UdpBroadcastService.FindVindaBySerial(serial)];
        var (socket, machine) = Loopback(ip);
        vinda.vinduSocket = socket;
        vinda.VindaConnected = true;
        return (vinda, machine);
    }

    public static (VinduSocket socket, NetworkStream machine) Loopback(string ip)
    {
        // Port 0 lets the system pick a free port, which LocalEndpoint then reports.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        var machine = listener.AcceptTcpClient().GetStream();
        listener.Stop();
        // A read that waits for a message that never arrives throws after 5 seconds instead of
        // hanging the test.
        machine.ReadTimeout = 5000;
        var socket = new VinduSocket { MasterClient = client, MasterStream = client.GetStream(), UnitIPaddress = ip, SerialNumber = "NEW", Active = true };
        return (socket, machine);
    }

    public static byte[] ReadBytes(NetworkStream stream, int count)
    {
        var buffer = new byte[count];
        int read = 0;
        // Read may return fewer bytes than asked for. If the peer sends 4 of 10 bytes and closes,
        // the result holds only those 4.
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) break;
            read += n;
        }
        return buffer[..read];
    }

    public static string Read(NetworkStream stream, string expected) => Encoding.ASCII.GetString(ReadBytes(stream, expected.Length));
}

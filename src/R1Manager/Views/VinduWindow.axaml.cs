using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using R1_Setup;
using R1Manager.Connection;

namespace R1Manager.Views;

/// <summary>
/// One machine's panel in the main window: its name, Tab01Content and the update progress. It is
/// its own DataContext, so Tab01Content and App.axaml's setting templates reach the commands.
/// </summary>
public partial class VinduWindow : UserControl
{
    private readonly Window _mainWindow;

    public Vinda vinda { get; }

    // Raised when the panel is taken out of the main window, by its close button or otherwise.
    public event Action? VinduWindowRemoved;

    public IRelayCommand Pseudobottom { get; }
    public IRelayCommand MainSwitch { get; }
    public IRelayCommand<object?> RaiseValue { get; }
    public IRelayCommand<object?> LowerValue { get; }
    public IRelayCommand<object?> ToggleValue { get; }

    // The XAML compiler needs a parameterless constructor; the program uses the one below.
    public VinduWindow() : this(new Vinda(), null!)
    {
    }

    public VinduWindow(Vinda vinda, Window mainWindow)
    {
        this.vinda = vinda;
        _mainWindow = mainWindow;

        Pseudobottom = new RelayCommand(() => TcpService.PseudobottomClicked(vinda.IpAddress!, vinda.vinduSocket));
        MainSwitch = new RelayCommand(() => TcpService.MainSwitchClicked(vinda.IpAddress!, vinda.vinduSocket));
        RaiseValue = new RelayCommand<object?>(id => TcpService.IncrementAndDecrement(vinda.IpAddress!, vinda.vinduSocket, id!.ToString()!, true));
        LowerValue = new RelayCommand<object?>(id => TcpService.IncrementAndDecrement(vinda.IpAddress!, vinda.vinduSocket, id!.ToString()!, false));
        // A toggle sends the other of its two values.
        ToggleValue = new RelayCommand<object?>(id =>
        {
            var variable = vinda.GetControlVariable(Convert.ToInt32(id));
            TcpService.ChangeVindaVariable(vinda.IpAddress!, vinda.vinduSocket, variable.Id.ToString(), variable.Value > 0 ? 0 : 1);
        });

        InitializeComponent();
        DataContext = this;
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        VinduWindowRemoved?.Invoke();
    }

    private async void Rename_Click(object? sender, RoutedEventArgs e)
    {
        await new RenameVindaDialog(vinda).ShowDialog<bool>(_mainWindow);
    }

    private void Close_Click(object? sender, RoutedEventArgs e)
    {
        (Parent as Panel)?.Children.Remove(this);
    }

    // UdpBroadcastService.ProcessOTA sends the cancel at the machine's next update message.
    private void OtaCancel_Click(object? sender, RoutedEventArgs e)
    {
        vinda.OtaCancel = true;
    }
}

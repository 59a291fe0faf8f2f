/*
 * Code-behind for the main Avalonia window. The constructor looks up local IP addresses, starts
 * the UDP broadcast service on its own thread, and sets up drag-and-drop reordering on
 * VinduListBox. Dragging a Vinda button carries it under the key "vinda" while a borderless
 * preview window follows the pointer. A drop reorders the shared UdpBroadcastService.vinduList and
 * writes that order into the app configuration. Clicking a Vinda starts the TCP listener once,
 * sends a BOP message by UDP, adds a VinduWindow, and polls until the Vinda reports connected or
 * times out.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using R1_Setup;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using R1Manager.Connection;
using R1Manager.Models;
using R1Manager.Services;
using R1Manager.Shared;

namespace R1Manager.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the floating preview only between ShowDragPreview and HideDragPreview, and is null
        /// otherwise.
        /// </summary>
        Window? _dragPreviewWindow = null;
        /// <summary>
        /// Kept so HideDragPreview can unsubscribe the same delegate instance, because a new lambda
        /// would not match the subscribed one.
        /// </summary>
        EventHandler<PointerEventArgs>? _dragPointerMovedHandler = null;
        /// <summary>
        /// Static, so once it is set true, later selections in any MainWindow skip starting another
        /// TCP thread.
        /// </summary>
        static bool tcpThreadIsRunning = false;

        public MainWindow()
        {
            InitializeComponent();
            Closed += OnMainWindowClosed;

            //Find IP
            SharedResources.FindIP(NetworkInterfaceType.Wireless80211);
            SharedResources.FindIP(NetworkInterfaceType.Ethernet);

            //broadocasting my wifi interface ip
            UdpBroadcastService udpBroadcastService = new UdpBroadcastService();
            Thread udpBroadcastThread = new Thread(() => udpBroadcastService.StartUdpBroadcastService());
            udpBroadcastThread.Start();

            // Enable drag-and-drop on the VinduListBox if present
            try
            {
                var lb = this.FindControl<ListBox>("VinduListBox");
                if (lb is not null)
                {
                    // Disable list selection bar drawn by ListBox
                    lb.Focusable = false;
                    // Clearing the selection on every change keeps no item highlighted. The reset
                    // raises the event once more, but by then the index is already -1.
                    lb.SelectionChanged += (s, ev) => { lb.SelectedIndex = -1; };

                    DragDrop.SetAllowDrop(lb, true);
                    // Drops are handled by VindaDrop, which reads the item stored under "vinda" by
                    // VindaPointerPressed.
                    lb.AddHandler(DragDrop.DropEvent, VindaDrop);
                }
            }
            catch { }
        }



        /// <summary>
        /// The preview is shown before DoDragDrop because the await only completes when the drag
        /// ends. The finally block then removes the preview whether the drag was dropped, cancelled
        /// or threw.
        /// </summary>
        async void VindaPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is R1_Setup.Vinda vinda)
            {
                // Show floating preview while dragging
                ShowDragPreview(vinda, e.GetPosition(this));

                try
                {
                    var data = new DataObject();
                    data.Set("vinda", vinda);
                    await DragDrop.DoDragDrop(e, data, DragDropEffects.Move);
                }
                catch (Exception)
                {
                    // Prevent throwing exceptions on the UI thread (Avalonia can crash)
                }
                finally
                {
                    HideDragPreview();
                }
            }
        }

        void ShowDragPreview(R1_Setup.Vinda vinda, Point initial)
        {
            try
            {
                HideDragPreview();

                // Shows the name, falls back to the serial number when the name is null, and shows
                // an empty label when both are null.
                var txt = new TextBlock { Text = vinda?.Name ?? vinda?.SerialNumber ?? "", Foreground = Brushes.White, FontWeight = Avalonia.Media.FontWeight.Bold };
                var border = new Border { Background = Brush.Parse("#19a4b3"), CornerRadius = new Avalonia.CornerRadius(6), Padding = new Thickness(8), Child = txt };
                _dragPreviewWindow = new Window
                {
                    SystemDecorations = SystemDecorations.None,
                    ShowInTaskbar = false,
                    CanResize = false,
                    Width = 180,
                    Height = 36,
                    Content = border
                };

                _dragPreviewWindow.Topmost = true;
                // position it near the pointer
                var screenPt = this.PointToScreen(initial);
                // Converts the window-relative point to screen pixels and offsets it 12 px so the
                // preview sits beside the pointer. For example, a pointer at screen (400,300)
                // places the preview at (412,312).
                _dragPreviewWindow.Position = new PixelPoint(screenPt.X + 12, screenPt.Y + 12);
                _dragPreviewWindow.Show();

                // update position as pointer moves
                _dragPointerMovedHandler = (s, e) =>
                {
                    var p = this.PointToScreen(e.GetPosition(this));
                    if (_dragPreviewWindow is not null)
                    {
                        _dragPreviewWindow.Position = new PixelPoint(p.X + 12, p.Y + 12);
                    }
                };
                this.PointerMoved += _dragPointerMovedHandler;
            }
            catch { }
        }

        /// <summary>
        /// Can be called when no preview exists. ShowDragPreview calls it first so a leftover
        /// preview or handler never stays alive.
        /// </summary>
        void HideDragPreview()
        {
            try
            {
                if (_dragPointerMovedHandler is not null)
                {
                    this.PointerMoved -= _dragPointerMovedHandler;
                    _dragPointerMovedHandler = null;
                }
                if (_dragPreviewWindow is not null)
                {
                    try { _dragPreviewWindow.Close(); } catch { }
                    _dragPreviewWindow = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds which item container the drop point falls in and moves the dragged Vinda to that
        /// index. The new order is then saved to the configuration.
        /// </summary>
        void VindaDrop(object? sender, DragEventArgs e)
        {
            try
            {
                if (e.Data is null) return;
                if (!e.Data.Contains("vinda")) return;
                var item = e.Data.Get("vinda") as R1_Setup.Vinda;
                if (item is null) return;

                // find drop target
                var lb = this.FindControl<ListBox>("VinduListBox");
                if (lb is null) return;

                int newIndex = -1;
                for (int i = 0; i < lb.ItemCount; i++)
                {
                    // Items with no realized container are skipped and cannot be a drop target.
                    var cont = lb.ItemContainerGenerator.ContainerFromIndex(i);
                    if (cont is null) continue;
                    var pp = e.GetPosition(cont);
                    // The point is relative to the container, so it is inside when it lies between
                    // 0 and the container's width and height. The edges are inclusive, so a point
                    // on a shared border picks the earlier item.
                    if (pp.X >= 0 && pp.Y >= 0 && pp.X <= cont.Bounds.Width && pp.Y <= cont.Bounds.Height)
                    {
                        newIndex = i;
                        break;
                    }
                }

                // A drop outside every item falls back to the index after the last, which the
                // decrement below turns into the last place. With an empty list the dragged item
                // is not found and the drop is rejected by the check below.
                if (newIndex == -1)
                    newIndex = UdpBroadcastService.vinduList.Count;

                // persist into vinduList
                var collection = UdpBroadcastService.vinduList;
                // Returns -1 when the dragged item is no longer in the list, and then nothing is
                // changed.
                var oldIndex = collection.IndexOf(item);
                if (oldIndex != -1 && newIndex != -1)
                {
                    if (oldIndex != newIndex)
                    {
                        collection.RemoveAt(oldIndex);
                        // Removing first shifts later items up by one. With [A,B,C,D], dropping A
                        // onto C gives [B,A,C,D], and dropping D onto B gives [A,D,B,C].
                        if (oldIndex < newIndex) newIndex--;
                        collection.Insert(newIndex, item);
                        // Persist order to config
                        var app = Avalonia.Application.Current as R1Manager.App;
                        if (app is not null)
                        {
                            // When the app has no loaded configuration, a fresh AppConfig is
                            // filled and saved.
                            var cfg = app.ConfigurationFile ?? new R1Manager.Models.AppConfig();
                            // Map current UI order back into config Vindas order
                            for (int i = 0; i < collection.Count; i++)
                            {
                                var v = collection[i];
                                // Entries are matched by serial number. Unknown Vindas are
                                // appended with their position, and config entries missing from
                                // the list keep their old Order.
                                var existing = cfg.Vindas.FirstOrDefault(vc => vc.SerialNumber == v.SerialNumber);
                                if (existing is null)
                                {
                                    cfg.Vindas.Add(new R1Manager.Models.VindaConfig { SerialNumber = v.SerialNumber, Name = v.Name, Order = i });
                                }
                                else
                                {
                                    existing.Order = i;
                                    existing.Name = v.Name;
                                }
                            }
                            R1Manager.Services.ConfigService.Save(cfg);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Threads created with new Thread are foreground by default, so the UDP and TCP service
        /// threads would otherwise keep the process alive.
        /// </summary>
        private void OnMainWindowClosed(object? sender, EventArgs e)
        {
            // Ensure the process terminates when the main window is closed.
            Environment.Exit(0);
        }



        /// <summary>
        /// Handles a click on a Vinda button and starts the connection attempt for that Vinda.
        /// </summary>
        private async void VindaSelected(object? sender, RoutedEventArgs args)
        {
            if (sender is not Button button || button.DataContext is not R1_Setup.Vinda selectedVinda) return;

            // The button stays disabled until the attempt fails or, once connected, until the
            // VinduWindow is removed.
            selectedVinda.ConnectionInProgress = true;
            selectedVinda.IsButtonEnabled = false;

            if (!tcpThreadIsRunning)
            {
                //start thread to listen for and recive data from vinda
                R1Manager.Connection.TcpService tcpService = new R1Manager.Connection.TcpService();
                // The listener is started with the IP address of the first Vinda selected, since
                // later clicks skip this block.
                Thread tcpThread = new Thread(() => tcpService.StartTcpService(selectedVinda.IpAddress));
                tcpThread.Start();
                tcpThreadIsRunning = true;
            }
            //create string message to send BOP + ip
            string message = "<ZALREREN><BOP>" + SharedResources.GetIpAddress(selectedVinda.IpAddress) + "</BOP></ZALREREN>";

            //just in case...
            await Task.Delay(2000); 

            UdpBroadcastService.SendBroadcastMessage(message, selectedVinda.IpAddress);
            selectedVinda.BOPMessageSent = true;

            // TimeSinceBOP controls when the message is resent, and TimeOfAttemptedConnection
            // controls the 30 s timeout.
            selectedVinda.TimeSinceBOP = DateTime.Now; //set time for when BOP message is sent
            selectedVinda.TimeOfAttemptedConnection = DateTime.Now;
            VinduWindow vinduWindow = new VinduWindow(selectedVinda, this); //send object/param to vindu instance
            selectedVinda.window = this; //give vindu access to main window and lists
            await Dispatcher.UIThread.InvokeAsync(() => VinduWrapPanel.Children.Add(vinduWindow));

            //wait for confirmation from vindu  

            await Task.Delay(2000); //just in case...
            bool connected = false;
            try
            {
                // Polls every 250 ms off the UI thread. Counting from the first send at t, the
                // message is resent roughly at t+7, t+14, t+21 and t+28. The loop gives up after
                // t+30, and the 2 s delay above comes out of that budget.
                connected = await Task.Run(async () =>
                {
                    TimeSpan timeout = TimeSpan.FromSeconds(30);
                    while (selectedVinda.VindaConnected == false)
                    {
                        //if BOP message has not been received after 7seconds, resend
                        if (selectedVinda.TimeSinceBOP.AddSeconds(7) < DateTime.Now)
                        {
                            UdpBroadcastService.SendBroadcastMessage(message, selectedVinda.IpAddress);
                            selectedVinda.TimeSinceBOP = DateTime.Now; //set time for when BOP message is sent
                        }

                        // The timeout is checked after the resend, so a resend can still go out in
                        // the same pass that then returns false.
                        if (selectedVinda.TimeOfAttemptedConnection.Add(timeout) < DateTime.Now)
                        {
                            return false;
                        }
                        await Task.Delay(250);
                    }
                    return true; 
                });
            }
            finally
            {
                // Cleared even when the polling task throws, so the in-progress state cannot
                // stick.
                selectedVinda.ConnectionInProgress = false;
            }

            if (!connected)
            {
                // On failure the user is told, the VinduWindow is removed and the button is
                // enabled again.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    await MsgBox.MessageBox.Show(this, "Connection failed to jigging machine " + selectedVinda.SerialNumber + "\nTry again or manually restart the wifi of the jigging machine", "Connection failed", MsgBox.MessageBox.MessageBoxButtons.Ok, "", null);
                    VinduWrapPanel.Children.Remove(vinduWindow);
                    selectedVinda.IsButtonEnabled = true;
                });
                return;
            }

            if (selectedVinda.VindaConnected == true)
            {
                // The button is enabled again only when this VinduWindow is removed.
                vinduWindow.VinduWindowRemoved += () =>
                {
                    selectedVinda.IsButtonEnabled = true;
                };
            }

            GetSomeVindaValues(selectedVinda);
        }

        /// <summary>
        /// Makes two IncrementAndDecrement calls for the same id over the Vinda's socket, first
        /// with true and then with false.
        /// </summary>
        void GetSomeVindaValues(R1_Setup.Vinda selectedVinda)
        {
            R1Manager.Connection.TcpService.IncrementAndDecrement(selectedVinda.IpAddress, selectedVinda.vinduSocket, 10604.ToString(), true);
            R1Manager.Connection.TcpService.IncrementAndDecrement(selectedVinda.IpAddress, selectedVinda.vinduSocket, 10604.ToString(), false);
        }
    }

}

using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using R1_Setup;
using R1Manager.Connection;

namespace MsgBox;

/// <summary>
/// A box with one button over its owner (modal), or on its own when there is no owner.
/// </summary>
public static class MessageBox
{
    public enum MessageBoxButtons
    {
        Ok,
        Finish
    }

    /// <summary>
    /// The task ends when the box closes. With a socket, closing the box tells that machine to
    /// cancel its update.
    /// </summary>
    public static Task Show(Window? owner, string text, string title, MessageBoxButtons buttons, string ip, VinduSocket? socket)
    {
        var button = new Button
        {
            Content = buttons == MessageBoxButtons.Finish ? "Finish" : "OK",
            HorizontalAlignment = HorizontalAlignment.Right,
            IsDefault = true
        };
        var box = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            CanResize = false,
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            Content = new StackPanel
            {
                Margin = new Avalonia.Thickness(16),
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
                    button
                }
            }
        };
        button.Click += (s, e) => box.Close();

        var closed = new TaskCompletionSource();
        box.Closed += (s, e) =>
        {
            if (socket != null) TcpService.CancelUpdate(ip, socket);
            closed.TrySetResult();
        };

        if (owner != null && owner.IsVisible)
        {
            _ = box.ShowDialog(owner);
        }
        else
        {
            box.Show();
        }
        return closed.Task;
    }
}

/*
 * Code-behind for a user control whose layout comes from its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace R1Manager.Views;

public partial class Tab01Content : UserControl
{
    public Tab01Content()
    {
        // Builds the child controls from the paired markup.
        InitializeComponent();
    }
}

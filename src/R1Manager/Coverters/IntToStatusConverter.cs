using System;
using System.Globalization;

using Avalonia.Data.Converters;

namespace R1Manager.Coverters;

public class IntToStatusConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects a boxed int; any other type fails on the cast. Output is text.
        return (int)value < 0 ? "-" + (int)value : (int)value + "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

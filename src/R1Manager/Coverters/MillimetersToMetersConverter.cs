using System;
using System.Globalization;

using Avalonia.Data.Converters;
using Avalonia.Data;

namespace R1Manager.Coverters;

public class MillimetersToMetersConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Negative values show "-"; others are divided by 1000, e.g. 1500 gives "1.5", always with
        // a dot separator.
        return (double)value < 0 ? "-" : (value!=null ? System.Convert.ToString((double)value / 1000, CultureInfo.InvariantCulture) : 0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new BindingNotification(new NotSupportedException("Error"), BindingErrorType.Error);
    }
}

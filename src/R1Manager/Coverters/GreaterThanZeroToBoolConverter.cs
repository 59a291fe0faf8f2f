using System;
using System.Globalization;

using Avalonia.Data.Converters;
using Avalonia.Data;

namespace R1Manager.Coverters;

public class GreaterThanZeroToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects a boxed double; only strictly positive values give true, zero gives false.
        return (double)value > 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new BindingNotification(new NotSupportedException("Error"), BindingErrorType.Error);
    }
}

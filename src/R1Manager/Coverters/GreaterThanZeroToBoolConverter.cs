using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace R1Manager.Coverters
{
    /// <summary>
    /// Converts an integer or double value to a boolean based on whether it's greater than zero.
    /// Used for button enable/disable states in the UI.
    /// </summary>
    public class GreaterThanZeroToBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
                return intValue > 0;
            if (value is double doubleValue)
                return doubleValue > 0;
            if (value is long longValue)
                return longValue > 0;

            // Try to handle other numeric types
            try
            {
                if (value != null)
                {
                    double numericValue = System.Convert.ToDouble(value);
                    return numericValue > 0;
                }
            }
            catch { }

            return false;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

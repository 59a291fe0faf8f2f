/*
 * Formats a millimetre value as text in the app's current unit: "ft", "fa", or metres for any
 * other unit setting. Results of 100 or more are rounded to whole units, smaller ones to one
 * decimal, and the unit suffix is appended.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace R1Manager.Coverters
{
    public class MillimetersToMetersConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // An int is rounded as a double: whole units from 100 on, else one decimal.
            if (value is int intValue) value = (double)intValue;
            if (value is double doubleValue)
            {
                if ((Avalonia.Application.Current as App)?.CurrentUnit == "ft")
                {
                    // Example: 45720 / 305 = 149.90..., which is at least 100, so it rounds to 150
                    // and shows "150 ft".
                    var roundedFt = (doubleValue) / 305;
                    if (roundedFt >= 100)
                    {
                        roundedFt = Math.Round(roundedFt);
                    }
                    else
                    {
                        roundedFt = Math.Round(roundedFt, 1);
                    }
                    // The parameterless ToString uses the thread's current culture, so the decimal
                    // separator can be a comma.
                    return roundedFt.ToString() + " ft";
                }
                else if ((Avalonia.Application.Current as App)?.CurrentUnit == "fa")
                {
                    var roundedFa = (doubleValue) / 1829;
                    if (roundedFa >= 100)
                    {
                        roundedFa = Math.Round(roundedFa);
                    }
                    else
                    {
                        roundedFa = Math.Round(roundedFa, 1);
                    }
                    return roundedFa.ToString() + " fa";
                }
                else
                {
                    // Example: 12345 / 1000 = 12.345, which is below 100, so rounding to one
                    // decimal gives "12.3 m".
                    var roundedM = (doubleValue) / 1000;
                    if (roundedM >= 100)
                    {
                        roundedM = Math.Round(roundedM);
                    }
                    else
                    {
                        roundedM = Math.Round(roundedM, 1);
                    }
                    return roundedM.ToString() + " m";
                }
            }
            // Values that are neither int nor double, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

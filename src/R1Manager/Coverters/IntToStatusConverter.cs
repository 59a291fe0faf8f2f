/*
 * Turns an int or double into a localized on/off label: zero maps to the off string, any other
 * number to the on string, and any other value to an empty string. The label is looked up in the
 * application's resources, so it follows whichever language dictionary is currently merged in.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace R1Manager.Coverters
{
    public class IntToStatusConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            bool isOff = value switch
            {
                int intValue => intValue == 0,
                double doubleValue => doubleValue == 0.0,
                _ => false
            };

            if (value is not (int or double))
            {
                return string.Empty;
            }

            var resourceKey = isOff ? "My.Strings.OffSettings" : "My.Strings.OnSettings";

            try
            {
                if (Avalonia.Application.Current?.Resources != null &&
                    Avalonia.Application.Current.Resources.TryGetResource(resourceKey, null, out var result))
                {
                    return result?.ToString() ?? (isOff ? "off" : "on");
                }
            }
            catch
            {
            }

            // Used when the resource is missing or the lookup throws, so a label is still shown.
            return isOff ? "off" : "on";
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

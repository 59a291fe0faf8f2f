/*
 * Turns a buzzer setting into display text for Avalonia bindings: an int or double from 0 to 3
 * picks a localized resource key, and the text comes from the app's resources or a built-in
 * English fallback.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace R1Manager.Coverters
{
    public class IntToBuzzerStatus : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Values 0 to 3 map to Off, Keys, Jig and All; any other number, any other type, or
            // null gives Change. Doubles must match exactly, so 1.5 gives Change.
            string resourceKey = value switch
            {
                int intValue => intValue switch
                {
                    0 => "My.Strings.Buzzer.Off",
                    1 => "My.Strings.Buzzer.Keys",
                    2 => "My.Strings.Buzzer.Jig",
                    3 => "My.Strings.Buzzer.All",
                    _ => "My.Strings.Buzzer.Change"
                },
                double doubleValue => doubleValue switch
                {
                    0.0 => "My.Strings.Buzzer.Off",
                    1.0 => "My.Strings.Buzzer.Keys",
                    2.0 => "My.Strings.Buzzer.Jig",
                    3.0 => "My.Strings.Buzzer.All",
                    _ => "My.Strings.Buzzer.Change"
                },
                _ => "My.Strings.Buzzer.Change"
            };

            // Uses the resource's ToString when it is found; a missing app, missing key or null
            // resource falls back to the English text.
            if (Avalonia.Application.Current?.Resources.TryGetResource(resourceKey, null, out var result) == true)
            {
                return result?.ToString() ?? GetFallback(resourceKey);
            }

            return GetFallback(resourceKey);
        }

        private static string GetFallback(string resourceKey) => resourceKey switch
        {
            "My.Strings.Buzzer.Off" => "Off",
            "My.Strings.Buzzer.Keys" => "Keys",
            "My.Strings.Buzzer.Jig" => "Jig",
            "My.Strings.Buzzer.All" => "All",
            _ => "Change"
        };

        /// <summary>
        /// One-way only: binding back throws.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace telbevo.Converters
{
    public class StringToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The number is shown as text; no number shows an empty field.
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null, empty or non-numeric string yields null rather than 0, so the source gets no
            // value.
            if (!Int32.TryParse((string)value, out int x))
                return null;

            return x;
        }
    }
}

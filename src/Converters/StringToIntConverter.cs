using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace telbevo.Converters
{
    public class StringToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, empty or non-numeric string yields null rather than 0, so the target sees no
            // value.
            if (!Int32.TryParse((string)value, out int x))
                return null;

            return x;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

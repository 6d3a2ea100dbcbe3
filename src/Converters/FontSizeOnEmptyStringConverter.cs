/*
 * Chooses a font size from a bound string: non-empty text gets the double passed as the converter
 * parameter, and empty text gets the fixed 18. ConvertBack returns null.
 */
using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace telbevo.Converters
{
    public class FontSizeOnEmptyStringConverter : IValueConverter
    {
        private const int FONTSIZE_Entry = 18;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((string)value).Length > 0 ? (double)parameter : FONTSIZE_Entry;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

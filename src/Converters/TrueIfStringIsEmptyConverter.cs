/*
 * Yields true for a null or zero-length string and false otherwise, so whitespace-only text counts
 * as not empty. ConvertBack always returns null.
 */
using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace telbevo.Converters
{
    public class TrueIfStringIsEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null || ((string)value).Length == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

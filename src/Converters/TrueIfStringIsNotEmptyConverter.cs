/*
 * Exact inverse of TrueIfStringIsEmptyConverter: true only for a non-null string of length one or
 * more, whitespace included. ConvertBack returns null.
 */
using System;
using Microsoft.Maui.Controls;
using System.Globalization;

namespace telbevo.Converters
{
    public class TrueIfStringIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && ((string)value).Length > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

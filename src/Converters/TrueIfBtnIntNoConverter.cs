/*
 * Yields true only when the bound value, which must be a boxed int, equals Constants.BtnIntNo.
 * ConvertBack always returns null.
 */
using telbevo.Data;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace telbevo.Converters
{
    public class TrueIfBtnIntNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value == Constants.BtnIntNo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

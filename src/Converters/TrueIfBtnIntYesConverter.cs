/*
 * Counterpart of TrueIfBtnIntNoConverter: yields true only when the bound value, a boxed int,
 * equals Constants.BtnIntYes. ConvertBack always returns null.
 */
using telbevo.Data;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace telbevo.Converters
{
    public class TrueIfBtnIntYesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value == Constants.BtnIntYes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Chooses a Yes or No button's background from the bound answer code and the button's own code
 * passed as the parameter, both boxed ints: DarkGreen when both are BtnIntYes, DarkRed when the
 * answer is BtnIntNo and the parameter is anything but BtnIntYes, otherwise Transparent. A null or
 * non-int value or parameter throws at the cast, and ConvertBack returns null.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using telbevo.Data;
namespace telbevo.Converters;

public class ButtonYesNoBgColorConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        var processValue        = (int)value!;
        var buttonInt           = (int)parameter!;
        var buttonIsYes         = buttonInt == Constants.BtnIntYes;
        var buttonIsNo          = !buttonIsYes;

        if (processValue == Constants.BtnIntYes && buttonIsYes)
        {
            return Colors.DarkGreen;
        }
        if (processValue == Constants.BtnIntNo && buttonIsNo)
        {
            return Colors.DarkRed;
        }
        return Colors.Transparent;
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return null;
    }
}

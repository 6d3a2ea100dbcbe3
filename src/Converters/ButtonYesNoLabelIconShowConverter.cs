/*
 * Prefixes a Yes or No button label: the STRING_DelIcon glyph plus a space when the answer and
 * parameter are both BtnIntNo, ICON_Check plus a space when both are BtnIntYes, otherwise an empty
 * string. Unlike in the background converter, a parameter matching neither code counts as neither
 * button.
 */
using System.Globalization;
using telbevo.Data;
namespace telbevo.Converters;

public class ButtonYesNoLabelIconShowConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        var processValue        = (int)value!;
        var buttonInt           = (int)parameter!;
        var buttonIsYes         = buttonInt == Constants.BtnIntYes;
        var buttonIsNo          = buttonInt == Constants.BtnIntNo;

        if (processValue == Constants.BtnIntNo && buttonIsNo)
        {
            return Constants.STRING_DelIcon + " ";
        }

        if (processValue == Constants.BtnIntYes && buttonIsYes)
        {
            return Constants.ICON_Check + " ";
        }

        return string.Empty;
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return null;
    }
}

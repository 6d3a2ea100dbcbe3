using System.Globalization;
using telbevo.Data;
using telbevo.ViewModels;
namespace telbevo.Converters;

/// <summary>
/// Text colour for a Yes or No button. The bound value is the current answer code, and the parameter
/// is the button's own code, as for the background and icon converters.
/// </summary>
public class ButtonYesNoTextColorConverter : IValueConverter
{
    public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        // A null parameter never equals an int, so it takes the unselected branch.
        var buttonInt = (int?)parameter;
        if (buttonInt != (int?)value)
        {
            // An unselected button uses dark text on light themes, including when there is no
            // current application.
            if(Application.Current?.RequestedTheme != AppTheme.Dark)
                return Color.FromArgb("#212121");

            return Colors.White;
        }

        return Colors.White;
    }

    public object? ConvertBack(object? value, Type? targetType, object? parameter, CultureInfo? culture)
    {
        return null;
    }
}

/*
 * Theme values: a dark-theme flag, a logo string, and colours for the menu popup, icon buttons,
 * calendar job icons, swipe content, picker selection and validation error text.
 */
using Microsoft.Maui.Graphics;

namespace telbevo.Services
{
    public interface IThemeService
    {
        bool IsDarkTheme { get; }
        string GetTagLogo { get; }
        Color GetMenuPopupBackgroundColor { get; }
        Color GetIconButtonColor { get; }
        Color GetCalendarJobIconColor { get; }
        Color GetSwipeContentBackgroundColor { get; }
        Color GetPickerSelectedColor { get; }
        Color GetValidationTextErrorColor { get; }
        
    }
}

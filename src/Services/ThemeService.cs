/*
 * Each property reads the app's requested theme again on every access, so values follow a theme
 * switch without caching. When Application.Current is null, IsDarkTheme is false and the light
 * values come back.
 */
namespace telbevo.Services;

/// <summary>
/// Colours and images for the theme the device is using, light or dark.
/// </summary>

public class ThemeService : IThemeService
{
    public bool IsDarkTheme => Application.Current?.RequestedTheme == AppTheme.Dark;

    public string GetTagLogo => IsDarkTheme ? "tag_logo_white.png" : "tag_logo.png";

    /// <summary>
    /// The same hex colour is the dark menu background and the light icon colour, and white is its
    /// opposite in both, so icons always contrast with the menu.
    /// </summary>
    public Color GetMenuPopupBackgroundColor => IsDarkTheme ? Color.FromArgb("#212121") : Colors.White;

    public Color GetIconButtonColor => IsDarkTheme ? Colors.White : Color.FromArgb("#212121");

    public Color GetCalendarJobIconColor => IsDarkTheme ? Colors.LightSkyBlue : Colors.DarkBlue;

    public Color GetSwipeContentBackgroundColor => IsDarkTheme ? Colors.Black : Colors.White;

    public Color GetPickerSelectedColor => IsDarkTheme ? Colors.LightGreen : Colors.DarkGreen;

    public Color GetValidationTextErrorColor => IsDarkTheme ? Colors.Salmon : Colors.DarkRed;
}

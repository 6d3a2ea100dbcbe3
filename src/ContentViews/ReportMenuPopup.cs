/*
 * Report menu popup set up like the main menu: top-left, with the caller's size and the theme
 * background. It lists save, save-and-exit and exit-without-saving entries.
 */
using Microsoft.Maui.Primitives;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.ContentViews
{
    public class ReportMenuPopup : BaseMenuPopup
    {
        public ReportMenuPopup(IThemeService themeService, Microsoft.Maui.Graphics.Size size) : base(themeService)
        {
            VerticalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Start;
            HorizontalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Start;
            Size = size;

            Color = _themeService.GetMenuPopupBackgroundColor;

            // The third entry has empty text, an empty icon and ActionId 0, which no
            // EnumMenuActions constant uses. It shows as a blank row between the save entries and
            // the exit entry.
            ViewModel.MenuList = new MenuListViewModel[]
            {
                new() {Text = "Save", Icon = "\ue912", ActionId = Data.EnumMenuActions.ReportSave},
                new() {Text = "Save and Exit", Icon = "\ue912", ActionId =  Data.EnumMenuActions.ReportSaveExit},
                new() {Text = string.Empty, Icon = string.Empty, ActionId = 0},
                new() {Text = "Exit Without Saving", Icon = "\ue928", ActionId = Data.EnumMenuActions.ReportExit},
            };

            Content = new Microsoft.Maui.Controls.Grid()
            {
                Children =
                {
                    GetCollectionViewMenu()
                }
            };
        }
    }
}

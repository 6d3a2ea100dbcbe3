/*
 * Main menu popup placed at the top-left, sized by the caller and coloured from the theme service.
 * It fills the inherited MenuList with nine entries, each pairing a label and icon text with an
 * EnumMenuActions id. It then places the list built by GetCollectionViewMenu inside a grid.
 */
using Microsoft.Maui;
using Microsoft.Maui.Primitives;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.ContentViews
{
    public class MainMenuPopup : BaseMenuPopup
    {
        public MainMenuPopup(IThemeService themeService, Microsoft.Maui.Graphics.Size size) : base(themeService)
        {
            VerticalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Start;
            HorizontalOptions = Microsoft.Maui.Primitives.LayoutAlignment.Start;
            Size = size;

            // The colour comes from the theme service that the base constructor stores.
            Color = _themeService.GetMenuPopupBackgroundColor;

            // Entries are shown in this array's order, not in id order, so Create Report (id 9) is
            // listed first. MenuList is set before GetCollectionViewMenu because that call reads
            // it.
            ViewModel.MenuList = new MenuListViewModel[]
            {
                new() {Text = "Create Report", Icon = "\ue90a", ActionId = Data.EnumMenuActions.MainCreateNewReport },
                new() {Text = "Check for Reports", Icon = "\ue909", ActionId = Data.EnumMenuActions.MainDownloadReports },
                new() {Text = "Upload Reports", Icon = "\ue908", ActionId = Data.EnumMenuActions.MainUploadCsoReports },
                new() {Text = "Unblock Reports", Icon = "\ue91a", ActionId = Data.EnumMenuActions.MainUnblockCsoReports },
                new() {Text = "Calendar", Icon = "\ue904", ActionId = Data.EnumMenuActions.MainCalendar },
                new() {Text = "File Repository", Icon = "\ue906", ActionId = Data.EnumMenuActions.MainFileRepository },
                new() {Text = "Van Stock", Icon = "\ue900", ActionId = Data.EnumMenuActions.MainVanStock },
                new() {Text = "About App", Icon = "\ue903", ActionId = Data.EnumMenuActions.MainAboutApp},
                new() {Text = "Sign Out", Icon = "\ue90b", ActionId = Data.EnumMenuActions.MainSignOut}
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

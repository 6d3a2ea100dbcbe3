/*
 * Carries a Cso number, an action code and one media item for a media changer page whose title bar
 * has an Ok check icon.
 */
using Microsoft.Maui.Controls;
using telbevo.Data;

namespace telbevo.ViewModels;

public class MediaChangerViewModel : BaseViewModel
{
    public int CsoNumber { get; set; }
    public int ChangerAction { get; set; }

    public MediaItemViewModel MediaItem { get; set; } = new MediaItemViewModel();

    public MediaChangerViewModel()
    {
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconText = "Ok";
        TitleViewIconVisible = true;
    }
}

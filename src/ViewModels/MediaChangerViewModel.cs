using Microsoft.Maui.Controls;

namespace telbevo.ViewModels;

public class MediaChangerViewModel : BaseViewModel
{
    public int CsoNumber { get; set; }
    /// <summary>
    /// Tells the page what to do with MediaItem.
    /// </summary>
    public int ChangerAction { get; set; }

    public MediaItemViewModel MediaItem { get; set; } = new MediaItemViewModel();

    public MediaChangerViewModel()
    {
        TitleViewIcon = "\uE914";
        TitleViewIconText = "Ok";
        TitleViewIconVisible = true;
    }
}

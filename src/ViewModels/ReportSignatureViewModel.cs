/*
 * Holds signature state for a report: the media items, the current media item, the Cso number and
 * a verified flag. The title bar has a Save icon, a back arrow and GoBackNeedsLeaveWarning turned
 * on.
 */
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels;

public class ReportSignatureViewModel : BaseViewModel
{
    public List<MediaItemViewModel> Items { get; set; } = [];

    private MediaItemViewModel _MediaItem = new MediaItemViewModel();
    public MediaItemViewModel MediaItem
    {
        get => _MediaItem;
        set => SetProperty(ref _MediaItem, value);
    }

    public int CsoNumber { get; set; }

    public bool IsVerifiedSignature { get; set; }

    public ReportSignatureViewModel()
    {
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconVisible = true;
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
    }
}

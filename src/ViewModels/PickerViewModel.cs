/*
 * Copies the source array into an observable Items collection at construction, so the page can add
 * or remove entries without changing the caller's array. The item objects are shared, however, so
 * Selected changes show through both. PickerType, IsMultiSelect and JobDetailsIndex are plain
 * properties the caller sets. The title bar gets Save, a back arrow and GoBackNeedsLeaveWarning.
 */
using System.Collections.ObjectModel;
using telbevo.Data;

namespace telbevo.ViewModels;

/// <summary>
/// Provides the view model for selecting and managing items in a picker control, including
/// multi-select support.
/// </summary>
public class PickerViewModel : BaseViewModel
{
    public int PickerType { get; set; }
    public bool IsMultiSelect { get; set; }
    public int JobDetailsIndex { get; set; }

    private ObservableCollection<PickerItemViewModel> _Items = [];
    public ObservableCollection<PickerItemViewModel> Items
    {
        get => _Items;
        set => SetProperty(ref _Items, value);
    }

    public PickerItemViewModel[] PassedItems { get; set; } = [];

    public PickerViewModel(PickerItemViewModel[] source)
    {
        TitleViewIconVisible = true;
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
        Items = new ObservableCollection<PickerItemViewModel>(source);
    }
}

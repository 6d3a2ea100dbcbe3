using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Storage;

namespace telbevo.ViewModels;

public class VanStockViewModel : BaseViewModel
{
    #region Init

    private const string TITLEVIEW_Title = "Van Stock";

    #endregion Init

    #region Public

    private ObservableCollection<EngAppCurrentVanStockViewModel> _List = new ObservableCollection<EngAppCurrentVanStockViewModel>();

    public ObservableCollection<EngAppCurrentVanStockViewModel> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    #endregion Public

    public VanStockViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconText = "Save";
        TitleViewIcon = "\uE914";
        // The save icon is shown only when pref14 is off; with pref14 on, stock is recorded per
        // report instead.
        TitleViewIconVisible = Preferences.Get("pref14", false) ? false : true;
        RequiresBackArrow = true;
    }
}

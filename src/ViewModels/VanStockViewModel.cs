/*
 * Holds the engineer's current van stock list for display. The Save icon is visible only while the
 * van stock setup preference is false. That preference is read once, in the constructor, so
 * changing it later does not update an instance that already exists.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Storage;
using telbevo.Data;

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
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconVisible = !Preferences.Get(Constants.PREF_VanStockSetup, false);
        RequiresBackArrow = true;
    }
}

/*
 * Backs the van stock usage page. ReportViewModel supplies the report's stock data in VanStockData
 * when it navigates here. The view model exposes the row items in List and holds a reference to
 * the page's CollectionView. It starts in a loading state, with a Save action, a back arrow and a
 * leave warning.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using telbevo.Data;
using telbevo.Models;
using Microsoft.Maui.Controls;

namespace telbevo.ViewModels;

public class ReportVanStockUsageViewModel : BaseViewModel
{
    #region Init

    private const string TITLEVIEW_Title = "Van Stock";

    #endregion Init

    #region Properties

    public EngAppVanStockWithCsoIdsModel VanStockData { get; set; }

    /// <summary>
    /// This is a UI control, so JsonIgnore keeps it out of any serialization of the view model.
    /// </summary>
    [JsonIgnore]
    public CollectionView CV { get; set; }

    #endregion Properties

    #region Public

    [JsonIgnore]
    private ObservableCollection<ReportVanStockListItemViewModel> _List = new ObservableCollection<ReportVanStockListItemViewModel>();

    [JsonIgnore]
    public ObservableCollection<ReportVanStockListItemViewModel> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    #endregion Public

    public ReportVanStockUsageViewModel()
    {
        //order is important
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconVisible = true;
        StatusActivityVisible = StatusMessageVisible = true;
        StatusMessage = "Loading...";
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
    }
}

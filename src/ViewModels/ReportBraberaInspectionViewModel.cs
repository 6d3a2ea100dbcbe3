/*
 * Carries the inspection list and its scanner-gun photos for the inspection list page. The
 * constructor gives the title bar an Add action with a back arrow and a leave warning. List raises
 * a change notification when the whole collection is replaced, and the ObservableCollection itself
 * reports items being added or removed.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels;

public class ReportBraberaInspectionViewModel : BaseViewModel
{
    #region Init

    private const string TITLEVIEW_Title = "Till Report";
    private const string TITLEVIEW_IconText = "Add";

    #endregion Init

    #region Properties

    /// <summary>
    /// ReportViewModel fills this, CsoNumber and MediaList before it navigates to the inspection
    /// page.
    /// </summary>
    public List<BraberaModel> ReportList { get; set; } = [];
    public List<MediaItemViewModel> MediaList { get; set; } = [];

    private ObservableCollection<BraberaListViewModel> _List = new ObservableCollection<BraberaListViewModel>();

    #endregion Properties

    #region Public

    public ReportBraberaInspectionViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconText = TITLEVIEW_IconText;
        TitleViewIcon = Constants.ICON_Add;
        TitleViewIconVisible = true;
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
    }

    public int CsoNumber { get; set; }

    public ObservableCollection<BraberaListViewModel> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    #endregion Public
}

/*
 * Holds the jobs overview page: a list of Cso entries, flags for resubmission and app startup, and
 * the text and colour of the download label. That label starts as silver with the text Get
 * Reports. The constructor adds the Report add icon, turns on the menu icon and sets MenuId to the
 * main menu.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels;

public class MainPageViewModel : BaseViewModel
{
    #region [    TITLEVIEW UI    ]
    private const string TITLEVIEW_Title = "Jobs Overview";
    private const string TITLEVIEW_IconText = "Report";
    private const string TITLEVIEW_Icon = Constants.ICON_Add;
    #endregion

    private ObservableCollection<CsoListView> _List = [];
    public ObservableCollection<CsoListView> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    /// <summary>
    /// Plain auto-properties, so bound views are not told when these change.
    /// </summary>
    public bool Resubmit { get; set; }
    public bool AppStarting { get; set; }

    #region [    LBLDOWNLOAD UI    ]
    private Color _LblDownloadIconColor = Colors.Silver;
    public Color LblDownloadIconColor
    {
        get => _LblDownloadIconColor;
        set => SetProperty(ref _LblDownloadIconColor, value);
    }

    private string _LblDownloadText = "Get Reports";
    public string LblDownloadText
    {
        get => _LblDownloadText;
        set => SetProperty(ref _LblDownloadText, value);
    }
    #endregion

    public MainPageViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconVisible = true;
        TitleViewIconText = TITLEVIEW_IconText;
        TitleViewIcon = TITLEVIEW_Icon;
        TitleViewMenuIconVisible = true;
        MenuId = EnumMenuTypes.Main;
    }
}

/*
 * Backs the upload progress page. The constructor hides the title icon, shows the activity
 * indicator and the "Uploading..." status, and starts LblInfo at the initialising label. The page
 * can then update LblInfo through its notifying setter.
 */
using System.Collections.Generic;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels;

public class ReportUploadViewModel : BaseViewModel
{
    #region Init

    private const string TITLEVIEW_Title = "Report Uploader";
    private const string STATUS_Message = "Uploading...";
    private const string LABEL_Info = "...Initialising...";

    #endregion Init

    #region Properties

    /// <summary>
    /// These are public fields rather than properties, so changing them raises no change
    /// notifications.
    /// </summary>
    public List<CsoListOnApp> ReportList = new List<CsoListOnApp>();
    public List<string> CsoTracker = new List<string>();

    #endregion Properties

    #region Refresh

    private string _LblInfo = LABEL_Info;

    public string LblInfo
    {
        get => _LblInfo;
        set => SetProperty(ref _LblInfo, value);
    }

    #endregion Refresh

    public ReportUploadViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconText = "Ok";
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconVisible = false;
        StatusActivityVisible = StatusMessageVisible = true;
        StatusMessage = STATUS_Message;
        LblInfo = LABEL_Info;
    }
}

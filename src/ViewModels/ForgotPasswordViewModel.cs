/*
 * Holds the password reset form: the email entry and an info label text, with a title bar showing
 * a Submit check icon and a back arrow.
 */
using Microsoft.Maui.Controls;
using telbevo.Data;

namespace telbevo.ViewModels;

public class ForgotPasswordViewModel : BaseViewModel
{
    #region [    TITLEVIEW UI    ]
    private const string TITLEVIEW_Title = "Password reset";
    private const string TITLEVIEW_IconText = "Submit";
    private const string TITLEVIEW_Icon = Constants.ICON_Check;
    #endregion

    private string _Email = string.Empty;
    public string Email
    {
        get => _Email;
        set => SetProperty(ref _Email, value);
    }
    
    /// <summary>
    /// Starts empty, so the info label shows nothing until code sets a message.
    /// </summary>
    private string _LabelInfo = string.Empty;
    public string LabelInfo
    {
        get => _LabelInfo;
        set => SetProperty(ref _LabelInfo, value);
    }

    public ForgotPasswordViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconVisible = true;
        TitleViewIconText = TITLEVIEW_IconText;
        TitleViewIcon = TITLEVIEW_Icon;
        RequiresBackArrow = true;
    }
}

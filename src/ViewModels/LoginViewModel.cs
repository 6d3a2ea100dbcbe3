/*
 * Holds the login form's username and password text and a flag for the main stack's visibility.
 * The title bar shows an icon labelled Login. The constructor does not set RequiresBackArrow, so
 * it keeps the base class value.
 */
namespace telbevo.ViewModels;

public class LoginViewModel : BaseViewModel
{
    #region [    TITLEVIEW UI    ]
    private const string TITLEVIEW_Title = "Welcome back";
    private const string TITLEVIEW_IconText = "Login";
    private const string TITLEVIEW_Icon = "\uE901";
    #endregion

    /// <summary>
    /// Starts true, so the main stack shows until code hides it.
    /// </summary>
    private bool _MainStackVisible = true;
    public bool MainStackVisible
    {
        get => _MainStackVisible;
        set => SetProperty(ref _MainStackVisible, value);
    }

    private string _Username = string.Empty;
    public string Username
    {
        get => _Username;
        set => SetProperty(ref _Username, value);
    }

    private string _Password = string.Empty;
    public string Password
    {
        get => _Password;
        set => SetProperty(ref _Password, value);
    }

    public LoginViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconVisible = true;
        TitleViewIconText = TITLEVIEW_IconText;
        TitleViewIcon = TITLEVIEW_Icon;
    }
}

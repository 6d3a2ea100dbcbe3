/*
 * Builds the sign-in form in code and performs the login when the title icon is tapped. The tap
 * handler finds the username and password entries by their position in the built layout and
 * validates them. It then posts the credentials and stores the returned token, looks up the
 * engineer by email, and stores their email, id and name before navigating to the main page.
 * Failures produce a login-error alert. A forgot-password link opens a child route with a fresh
 * view model.
 */
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Helpers;
using telbevo.Data;
using CommunityToolkit.Maui.Views;
using telbevo.Models;
using System.Net;
using System.Net.Http;
using System.Windows.Input;

namespace telbevo.Views;

public class LoginPage : BasePage<LoginViewModel>
{
    private readonly IElementService _elementService;
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;
    private readonly IValidationService _validationService;

    private const string STRING_TryAgain = "please try again";

    private static readonly string[] CLASS_Login = new string[] { "Login" };
    private static readonly string[] CLASS_ButtonText = new string[] { "ButtonText" };

    public LoginPage(
        IElementService elementService,
        IJsonService jsonService,
        IRestService restService,
        IThemeService themeService,
        IValidationService validationService) : base(themeService)
    {
        _elementService = elementService;
        _jsonService = jsonService;
        _restService = restService;
        _validationService = validationService;
    }

    protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        return Task.CompletedTask;
    }

    protected override async Task BuildContentAsync()
    {
        // Tapping either the border or its label runs the forgot-password command through the
        // border's gesture recognizer.
        Border forgotView = new Border()
        {
            StyleClass = CLASS_ButtonText,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(6, 8),
            Content = new Label()
            {
                StyleClass = CLASS_ButtonText,
                Text = "Forgot Password?"
            },
            GestureRecognizers = { new TapGestureRecognizer() { Command = CommandForgotPassword } }
        };

        Label versionLabel = new Label()
        {
            Text = $"TAG Service App v.{Microsoft.Maui.ApplicationModel.VersionTracking.CurrentVersion}",
            FontSize = 14,
            FontAttributes = FontAttributes.Italic,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 10)
        };

        BoxView splitter = new BoxView()
        {
            Margin = new Thickness(0, 20),
            HeightRequest = 1,
            Color = Color.FromArgb("#6E6E6E"),
        };

        ScrollView loginScroll = new ScrollView();

        VerticalStackLayout loginPanel = new VerticalStackLayout()
        {
            StyleClass = CLASS_Login,
            Children =
            {
                _elementService.CreateQuestionEntry("Username",
                                               "Username",
                                               maxLength: 3900),

                _elementService.CreateQuestionEntry("Password",
                                                       "Password",
                                                       maxLength: 3900,
                                                       isPassword: true),

                forgotView,

                splitter,

                versionLabel,
            }
        };

        loginScroll.Content = loginPanel;

        await AddContentAsync(loginScroll);

        // Any exception from the permission request is swallowed, so the login form stays usable
        // without push notifications.
        try
        {
            PermissionService permissions = new();
            permissions.RequestPushNotifications();
        }
        catch
        {
        }
    }

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            LoginModel loginUser;
            VerticalStackLayout loginPanel;
            Border emailEntry;
            Border passwordEntry;
            bool valid = false;
            string loginError = "Invalid login details, please try again";

            // The code assumes the page content is a Grid whose third child is the ScrollView
            // added in BuildContentAsync, and that the entries are the login panel's first two
            // children. Reordering loginPanel's children breaks these casts.
            loginPanel = (VerticalStackLayout)((ScrollView)((Grid)Content).Children[2]).Content;
            emailEntry = (Border)loginPanel.Children[0];
            passwordEntry = (Border)loginPanel.Children[1];

            // The password is checked only when the username passes, so at most one entry is
            // marked per tap. The empty message leaves the alert below as the only text shown.
            if (ViewModel.Username.Length < 4 || !_validationService.ValidateEmail(emailEntry))
            {
                _validationService.ApplyFailedValidationOnView(emailEntry, "");
            }
            else if (ViewModel.Password.Length < 4)
            {
                _validationService.ApplyFailedValidationOnView(passwordEntry, "");
            }
            else
            {
                await ShowStatusAsync("Authenticating...", false);

                loginUser = new LoginModel()
                {
                    Email = ViewModel.Username.Trim(),
                    Password = ViewModel.Password.Trim(),
                };

                // The network work runs on a thread-pool task, so alerts and navigation inside it
                // are sent back to the main thread. The valid and loginError values it sets are
                // read only after the task completes.
                await Task.Run(async () =>
                {
                    try
                    {
                        // Only a 200 response is examined. Any other status leaves valid false and
                        // keeps the default invalid-details message.
                        HttpResponseMessage response = await _restService.PostResponseAsync("Token/Logion",
                                                                                        _jsonService.TrySerializeModel<LoginModel>(loginUser),
                                                                                        isAuthorize: false);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            CommonValModel ret = _jsonService.TryDeserializeModel<CommonValModel>(json);
                            // The token must be non-empty, and it is stored before
                            // SetEngineerAsync runs, whose request is sent with isAuthorize true.
                            if (ret != null && ret.Val != null && ret.Val.Length > 0)
                            {
                                Preferences.Set(Constants.PREF_Jwt, ret.Val);

                                bool engOk = await SetEngineerAsync(loginUser.Email);

                                if (!engOk)
                                {
                                    // After this alert, valid stays false, so the generic
                                    // login-error alert follows once the task ends. The stored
                                    // token is left in place.
                                    CallDisplayAlertFromMainThread("Error", "Unable to get user from Server, please try again", "Ok");
                                    return;
                                }

                                valid = true;
                                // The refresh time is recorded in UTC.
                                Preferences.Set(Constants.PREF_LastRefreshToken, DateTime.UtcNow);
                                await UpdateStatusPopupForDismisalAsync("");

                                // Navigation is posted to the main thread and may run after the
                                // task has already finished.
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    await Shell.Current.GoToAsync("//MainPage", CreateNavParameters(new MainPageViewModel() { AppStarting = true }));
                                });
                            }
                        }
                    }
                    catch
                    {
                        // Exceptions from the token request, from reading its body or from
                        // deserializing it switch the alert text to a connection error.
                        loginError = "Unable to connect to server, please try again";
                    }
                });

                // On success the popup was already dismissed inside the task, so this dismissal
                // runs only for failures.
                if (!valid)
                {
                    await UpdateStatusPopupForDismisalAsync("");
                }
            }

            // Validation failures also reach this point, so a rejected username or password shows
            // the invalid-details alert too.
            if (!valid)
            {
                CallDisplayAlertFromMainThread("Login Error", loginError, "Ok");
            }

            // Only the tap that set busy clears it; a tap while a request runs leaves it set.
            BusyHelper.IsNotBusyNow();
        }
    }

    /// <summary>
    /// Fetches the engineer by email and writes email, id and name to preferences whenever the
    /// response deserializes, even when the id is zero. It succeeds only for an id above zero, the
    /// same test LoadingPage uses at startup. Any exception or non-200 status returns false.
    /// </summary>
    private async Task<bool> SetEngineerAsync(string email)
    {
        bool success = false;

        try
        {
            CommonValModel engReq = new CommonValModel() { Val = email };

            HttpResponseMessage response = await _restService.PostResponseAsync("Engineer/GetByEmail",
                                                                _jsonService.TrySerializeModel<CommonValModel>(engReq), isAuthorize: true);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                string json = await response.Content.ReadAsStringAsync();
                EngineerModel engResp = _jsonService.TryDeserializeModel<EngineerModel>(json);

                if (engResp != null)
                {
                    Preferences.Set(Constants.PREF_Email, engResp.Email);
                    Preferences.Set(Constants.PREF_EngineerId, engResp.Id);
                    Preferences.Set(Constants.PREF_Name, engResp.Name);
                    success = engResp.Id > 0;
                }
            }
        }
        catch
        {
        }

        return success;
    }

    // Commands
    private ICommand CommandForgotPassword =>
        new Command(async () =>
        {
            // A new Command is created each time the property is read, and the forgot-password
            // page gets its own new view model.
            await Shell.Current.GoToAsync("//LoginPage/ForgotPasswordPage", CreateNavParameters(new ForgotPasswordViewModel()));
        });

    /// <summary>
    /// Serialized as the request body for the token call. Both fields default to empty strings
    /// rather than null.
    /// </summary>
    public class LoginModel
    {
        public string Email { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

    }
}

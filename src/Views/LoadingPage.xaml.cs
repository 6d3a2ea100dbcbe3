/*
 * Decides where the app goes first. When the page is navigated to, a stored engineer id above zero
 * plus a passing authentication check sends the user to the main page with a view model flagged as
 * starting. Anything else goes to the login page. Each target receives its new view model under
 * the key "model".
 */
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Data;
using telbevo.Helpers;

namespace telbevo.Views;

public partial class LoadingPage : ContentPage
{
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;

    public LoadingPage(IJsonService jsonService, IRestService restService)
	{
		InitializeComponent();

        _jsonService = jsonService;
        _restService = restService;

        BusyHelper.IsBusy();
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // A missing preference reads as 0, so a device that has never logged in skips the server
        // check entirely.
        bool loggedIn = Preferences.Get(Constants.PREF_EngineerId, 0) > 0;

        if (loggedIn)
        {
            loggedIn = await _restService.IsAuthenticatedAsync(false);
        }

        if(loggedIn)
        {
            await Shell.Current.GoToAsync("//MainPage", CreateNavParameters(new MainPageViewModel() { AppStarting = true }));
        }
        else
        {
            await Shell.Current.GoToAsync("//LoginPage", CreateNavParameters(new LoginViewModel()));
        }
    }

    private static Dictionary<string, object> CreateNavParameters(object model, string key = "model")
    {
        return (new Dictionary<string, object>()
        {
            { key, model }
        });
    }
}

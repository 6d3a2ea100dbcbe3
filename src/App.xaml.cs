/*
 * Sets the shell as main page and, on resume, messages listeners only when a positive engineer id
 * is stored and MainPage is showing.
 */
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Data;
using telbevo.Models;

namespace telbevo;

public partial class App : Application
{
    public App()
	{
        InitializeComponent();

        MainPage = new AppShell();
    }

    protected override void OnResume()
    {
        base.OnResume();

        // An unset preference reads as zero, which skips the message.
        if (Preferences.Get(Constants.PREF_EngineerId, 0) > 0)
        {
            if (Shell.Current.CurrentPage is MainPage)
            {
                StrongReferenceMessenger.Default.Send(new OnResumeMessage(string.Empty));
            }
        }
    }
}

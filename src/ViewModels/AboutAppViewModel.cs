/*
 * Sets up the app info page with a fixed title and a back arrow, and holds a push notification
 * toggle that starts on.
 */
using Microsoft.Maui.Controls;

namespace telbevo.ViewModels;

public class AboutAppViewModel : BaseViewModel
{
	private const string TITLEVIEW_Title = "App Info";

    public AboutAppViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        RequiresBackArrow = true;
    }

    private bool _PushNotif = true;
    public bool PushNotif
    {
        get => _PushNotif;
        set => SetProperty(ref _PushNotif, value);
    }
}

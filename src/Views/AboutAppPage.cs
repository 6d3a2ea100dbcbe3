/*
 * Shows a scrollable about page of headers and paragraphs, plus a switch that turns push
 * notifications on or off. Before the content is built, the view model's PushNotif flag is loaded
 * from preferences, with true as the default when nothing is stored. The switch starts from that
 * flag. Toggling it calls the push service's ChangeSubscription, guarded by BusyHelper. The view
 * model, _themeService and AddContentAsync come from BasePage.
 */
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

public class AboutAppPage : BasePage<AboutAppViewModel>
{
    /// <summary>
    /// Used only by TogglePushNotif to change the push subscription.
    /// </summary>
    readonly IPushService _pushService;

	public AboutAppPage(IThemeService themeService, IPushService pushService) : base(themeService)
    {
        _pushService = pushService;
    }

    /// <summary>
    /// Sets the flag that BuildContentAsync reads for the switch's starting position, so it must
    /// have run before the switch is created.
    /// </summary>
    protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        ViewModel.PushNotif = Preferences.Get(Constants.PREF_PushNotifications, true);
        return Task.CompletedTask;
    }
    protected override async Task BuildContentAsync()
    {
        var stack = new VerticalStackLayout { StyleClass = Constants.CLASS_Default };

        // CurrentVersion is the display version string, while the footer below shows CurrentBuild,
        // the build number; both rely on UseVersionTracking from MauiProgram.
        stack.Children.Add(GetHeader($"Service App version {VersionTracking.CurrentVersion}", TextAlignment.Center));
        stack.Children.Add(GetParagraph("Engineer Worksheet Reporting"));

        stack.Children.Add(GetHeader("Submitting Reports"));
        stack.Children.Add(GetParagraph("Reports containing many photos and a video will take longer to upload, if the uploading process takes too long, please try again when a WiFi connection is available. If a report fails to upload, the app will notify you.\n\nOnce a report is submitted, it can no longer be edited. It will remain in the list until the report has been successfully uploaded to Brightline."));

        stack.Children.Add(GetHeader("Report List"));
        stack.Children.Add(GetParagraph("A list of saved and failed uploads will be viewable from the main app page."));
        stack.Children.Add(GetParagraph("Open a report by tapping it."));
        stack.Children.Add(GetParagraph("Delete a report by swiping left on a report, the delete button will be revealed."));
        stack.Children.Add(GetParagraph("Retry Uploading a report by tapping any failed uploads."));

        stack.Children.Add(GetHeader("Permissions - Storage"));
        stack.Children.Add(GetParagraph("Access to storage is required in order to retrieve and save photos/videos selected for the report."));

        //Notifications
        var switchPushNotif = new Switch
        {
            HorizontalOptions = LayoutOptions.End,
            IsToggled = ViewModel.PushNotif
        };
        // The handler is attached after IsToggled is set in the initializer, so setting the
        // starting state does not call ChangeSubscription.
        switchPushNotif.Toggled += TogglePushNotif;

        // The first column is 4* and the second defaults to 1*, so on a 500-unit width the label
        // gets 400 and the switch 100.
        var notificationGrid = new Grid()
        {
            ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition(),
                },
            Children =
                {
                    new Label { Text="Receive Push Notifications of New Reports.", FontSize = 16, },
                    switchPushNotif,
                }
        };
        // Both children start in column 0; this moves the switch into column 1, leaving the label
        // alone in column 0.
        notificationGrid.SetColumn(switchPushNotif, 1);
        stack.Children.Add(notificationGrid);

        //End Notifications

        stack.Children.Add(new Image
        {
            Source = _themeService.GetTagLogo,
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 80,
            Aspect = Aspect.AspectFit,
            Margin = new Thickness(0, 20, 0, 20)
        });

        stack.Children.Add(GetParagraph($"Copyright 2024 Brightline Company\n\nApp Engine by zenrotro.com\n{VersionTracking.CurrentBuild}", TextAlignment.Center));

        // The stack is wrapped in a ScrollView so the long text can scroll on small screens.
        await AddContentAsync(new ScrollView { Content = stack });
    }

    /// <summary>
    /// The subscription changes only when BusyHelper.IsBusy() returns false, and IsNotBusyNow is
    /// called right after. MainActivity calls the same ChangeSubscription with the
    /// notification-permission answer.
    /// </summary>
    void TogglePushNotif(object sender, ToggledEventArgs e)
    {
        if (!BusyHelper.IsBusy())
        {
            _pushService.ChangeSubscription(e.Value);
            BusyHelper.IsNotBusyNow();
        }

    }

    /// <summary>
    /// Body text is 16 and headers are 20 and bold; both are left-aligned unless a caller passes
    /// Center, as the version header and footer do.
    /// </summary>
    static Label GetParagraph(string text, TextAlignment textAlignment = TextAlignment.Start) => new()
    {
        Text = text,
        FontSize = 16,
        HorizontalTextAlignment = textAlignment,
    };

    static Label GetHeader(string text, TextAlignment textAlignment = TextAlignment.Start) => new()
    {
        Text = text,
        FontSize = 20,
        FontAttributes = FontAttributes.Bold,
        HorizontalTextAlignment = textAlignment,
    };
}

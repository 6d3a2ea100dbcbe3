/*
 * Abstract base for MAUI pages that get their view model through Shell navigation query parameters
 * and rebuild their own chrome in code. ApplyQueryAttributes binds the incoming model, runs the
 * PreContentBuiltAsync hook, and rebuilds a grid template with a title bar in row 0 and a status
 * bar in row 1. It can carry over an existing content view into row 2, then runs the
 * BuildContentAsync hook. The status helpers only set view-model properties, which the template's
 * labels and spinner are bound to. ToggleMenu and its Closed handler share the popup fields to
 * track whether a side menu is open.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using telbevo.ContentViews;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

/// <summary>
/// Subclasses supply T and override the virtual hooks; the commands wired into the generated title
/// bar call back into those hooks.
/// </summary>
public abstract class BasePage<T> : ContentPage, IQueryAttributable where T : BaseViewModel
{
    protected readonly IThemeService _themeService;
    /// <summary>
    /// Set by ToggleMenu and cleared by POPUP_Menu_Closed, so the next toggle either opens a new
    /// popup or closes the current one.
    /// </summary>
    Popup POPUP_Menu;
    bool POPUP_IsMenuOpened;

    public T ViewModel { get; set; }

    public BasePage(IThemeService themeService)
    {
        // Shell's own back button is hidden; the template's back label replaces it and routes
        // through BackButtonLeaveConfirmAsync so the leave warning can run.
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false });
        _themeService = themeService;
    }

    /// <summary>
    /// Shell calls this with the navigation parameters; an empty dictionary skips everything,
    /// including the busy calls and the rebuild.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.Count > 0)
        {
            BusyHelper.IsBusy();
            // If there is no "model" entry or it is not a T, the previously assigned ViewModel and
            // BindingContext stay in place.
            if (query.TryGetValue("model", out var model) && model is T viewModel)
            {
                ViewModel = viewModel;
                BindingContext = ViewModel;
            }

            await PreContentBuiltAsync(query);

            // With KeepPageContents, the view in slot 2 is saved. Slot 2 holds the page content
            // when the grid has its three children: title, status, content. The view is detached
            // from the old grid so it can be added to the freshly built template.
            if (ViewModel.KeepPageContents && Content is Grid grid)
            {
                var pageContent = grid.Children.Count == 3 ? (View)grid[2] : null;
                if (pageContent != null)
                    grid.Children.Remove(pageContent);

                Content = null;
                CreatePageTemplate();
                if (pageContent != null)
                    await AddContentAsync(pageContent);
            }
            else
            {
                Content = null;
                CreatePageTemplate();
            }

            // Runs after the template exists, so overrides can call AddContentAsync and read the
            // new Content grid.
            await BuildContentAsync();
            BusyHelper.IsNotBusyNow();
            // Emptying the dictionary makes a later call with the same instance hit the Count
            // check and do nothing.
            query.Clear();
        }
    }

    protected async Task BackButtonLeaveConfirmAsync()
    {
        // Short-circuit: without the warning flag the page leaves at once; otherwise only when the
        // override returns true. The default below returns false, so a page that needs the warning
        // stays put unless it overrides.
        if (!ViewModel.GoBackNeedsLeaveWarning || await LeaveRequestedWithoutSavingAsync())
        {
            // ".." pops one level in the Shell navigation stack.
            await Shell.Current.GoToAsync("..");
            BusyHelper.IsNotBusyNow();
        }
    }

    protected virtual ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        return ValueTask.FromResult(false);
    }

    protected virtual Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        return Task.CompletedTask;
    }

    protected virtual Task BuildContentAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The default key matches the "model" lookup in ApplyQueryAttributes, so the target page picks
    /// the model up as its ViewModel.
    /// </summary>
    protected Dictionary<string, object> CreateNavParameters(object model, string key = "model")
    {
        return new Dictionary<string, object> { { key, model } };
    }

    /// <summary>
    /// Tapping the menu icon alternates between opening and closing. Opening builds a new popup 300
    /// units wide and as tall as the screen in device-independent units; for example, 2400 pixels
    /// at density 3.0 gives 800.
    /// </summary>
    protected void ToggleMenu(int menuId)
    {
        if (!POPUP_IsMenuOpened)
        {
            var display = DeviceDisplay.MainDisplayInfo;
            var size = new Size(300d, display.Height / display.Density);
            if (menuId == EnumMenuTypes.Main)
                POPUP_Menu = new MainMenuPopup(_themeService, size);
            else if (menuId == EnumMenuTypes.Report)
                POPUP_Menu = new ReportMenuPopup(_themeService, size);

            POPUP_IsMenuOpened = true;
            POPUP_Menu.Closed += POPUP_Menu_Closed;
            this.ShowPopup(POPUP_Menu);
            return;
        }
        // Closing only calls Close; the flag is reset in the Closed handler, not here.
        POPUP_Menu.Close();
    }

    /// <summary>
    /// Detaching the handler keeps the closed popup from holding a subscription; resetting the flag
    /// lets the next call open a fresh popup.
    /// </summary>
    void POPUP_Menu_Closed(object sender, PopupClosedEventArgs e)
    {
        POPUP_IsMenuOpened = false;
        POPUP_Menu.Closed -= POPUP_Menu_Closed;
    }

    /// <summary>
    /// Replaces Content with a new grid holding only the title and status bars. Every child binds
    /// to ViewModel directly, so the template should be rebuilt after ViewModel changes, as
    /// ApplyQueryAttributes does.
    /// </summary>
    protected void CreatePageTemplate()
    {
        var backLabel = new Label { StyleClass = Constants.CLASS_TitleViewBack };
        backLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = CommandNavigationGoBack });
        backLabel.SetBinding(VisualElement.IsVisibleProperty, "RequiresBackArrow");
        backLabel.BindingContext = ViewModel;

        Grid titleView;
        // Two title bar layouts: the normal one with title, action button and menu icon, or a
        // delete bar with a delete button in place of the title and menu.
        if (!ViewModel.TitleViewUseDeleteBar)
        {
            var titleLabel = new Label { StyleClass = Constants.CLASS_TitleView };
            titleLabel.SetBinding(Label.TextProperty, "TitleViewTitle");
            titleLabel.BindingContext = ViewModel;

            var actionButton = CreateActionButton();

            var menuLabel = new Label { StyleClass = Constants.CLASS_TitleViewMenu };
            // MenuId is read once at build time; Command<int> passes it to ToggleMenu on each tap.
            menuLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = CommandShowMenu,
                CommandParameter = ViewModel.MenuId
            });
            menuLabel.SetBinding(VisualElement.IsVisibleProperty, "TitleViewMenuIconVisible");
            menuLabel.BindingContext = ViewModel;

            titleView = new Grid
            {
                StyleClass = Constants.CLASS_TitleView,
                Children = { titleLabel, actionButton, menuLabel, backLabel }
            };
        }
        else
        {
            var actionButton = CreateActionButton();

            var delText = new Label { StyleClass = Constants.CLASS_ActionButtonText, Text = Constants.STRING_Del };
            var delIcon = new Label { StyleClass = Constants.CLASS_ActionButtonIcon, Text = Constants.STRING_DelIcon };
            var delButton = new Border
            {
                StyleClass = Constants.CLASS_ActionButtonDel,
                Content = new HorizontalStackLayout
                {
                    StyleClass = Constants.CLASS_ActionButton,
                    Children = { delText, delIcon }
                }
            };
            delButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = TitleButtonDelCommand });
            delButton.SetBinding(VisualElement.IsVisibleProperty, "TitleViewDelIconVisible");
            delButton.BindingContext = ViewModel;

            titleView = new Grid
            {
                StyleClass = Constants.CLASS_TitleViewDel,
                Children = { delButton, actionButton, backLabel }
            };
        }

        var statusLabel = new Label { StyleClass = Constants.CLASS_StatusView };
        statusLabel.SetBinding(Label.TextProperty, "StatusMessage");
        statusLabel.BindingContext = ViewModel;

        var statusActivity = new ActivityIndicator { StyleClass = Constants.CLASS_StatusView };
        statusActivity.SetBinding(VisualElement.IsVisibleProperty, "StatusActivityVisible");
        statusActivity.BindingContext = ViewModel;

        var statusView = new Grid
        {
            StyleClass = Constants.CLASS_StatusView,
            Children = { statusLabel, statusActivity }
        };
        statusView.SetBinding(VisualElement.IsVisibleProperty, "StatusMessageVisible");
        statusView.BindingContext = ViewModel;

        var pageTemplate = new Grid
        {
            StyleClass = Constants.CLASS_PageTemplate,
            Children = { titleView, statusView }
        };
        // The title view stays in the default row 0; page content goes into row 2 later.
        pageTemplate.SetRow(statusView, 1);
        Content = pageTemplate;
    }

    /// <summary>
    /// Both title bar layouts call this, so each rebuild gets its own action button bound to the
    /// current ViewModel.
    /// </summary>
    Border CreateActionButton()
    {
        var actionText = new Label { StyleClass = Constants.CLASS_ActionButtonText };
        actionText.SetBinding(Label.TextProperty, "TitleViewIconText");
        actionText.BindingContext = ViewModel;

        var actionIcon = new Label { StyleClass = Constants.CLASS_ActionButtonIcon };
        actionIcon.SetBinding(Label.TextProperty, "TitleViewIcon");
        actionIcon.BindingContext = ViewModel;

        var actionButton = new Border
        {
            StyleClass = Constants.CLASS_ActionButton,
            Content = new HorizontalStackLayout
            {
                StyleClass = Constants.CLASS_ActionButton,
                Children = { actionText, actionIcon }
            }
        };
        actionButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = TitleButtonCommand });
        actionButton.SetBinding(VisualElement.IsVisibleProperty, "TitleViewIconVisible");
        actionButton.BindingContext = ViewModel;
        return actionButton;
    }

    /// <summary>
    /// Assumes CreatePageTemplate has already set Content to a Grid, otherwise the cast throws. The
    /// view goes into column 0, row 2, then the method waits Constants.CONTENT_AddDelay.
    /// </summary>
    protected async Task AddContentAsync(View view)
    {
        ((Grid)Content).Add(view, 0, 2);
        await Task.Delay(Constants.CONTENT_AddDelay);
    }

    protected async Task RemoveContentAsync()
    {
        // Removes only when slot 2 is filled, so calling it on a bare template does nothing.
        if (Content is Grid grid && grid.Children.Count == 3)
        {
            grid.RemoveAt(2);
            await Task.Delay(Constants.CONTENT_RemoveDelay);
        }
    }

    /// <summary>
    /// isCompleted hides the spinner but keeps the message shown; the method returns after a 100 ms
    /// delay dispatched through the main thread.
    /// </summary>
    protected async Task ShowStatusAsync(string message, bool isCompleted = false)
    {
        ViewModel.StatusMessageVisible = true;
        ViewModel.StatusMessage = message;
        ViewModel.StatusActivityVisible = !isCompleted;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Task.Delay(100);
        });
    }

    protected async Task UpdateStatusPopupForDismisalAsync(string message = "")
    {
        // An empty message hides the status bar; a non-empty one is shown as completed, with no
        // spinner.
        if (message.Length > 0)
            await ShowStatusAsync(message, true);
        else
            ViewModel.StatusMessageVisible = false;
    }

    /// <summary>
    /// Shows the message as completed for about three seconds, then hides the status bar. On the
    /// main thread the wait is moved to Task.Run.
    /// </summary>
    protected async Task UpdateStatusPopupForDismisalWithTimerAsync(string message)
    {
        await ShowStatusAsync(message, true);
        if (MainThread.IsMainThread)
        {
            await Task.Run(async () =>
            {
                await Task.Delay(3000);
            });
        }
        else
        {
            await Task.Delay(3000);
        }
        await UpdateStatusPopupForDismisalAsync("");
    }

    protected void CallDisplayAlertFromMainThread(string title, string message, string button = "Ok")
    {
        // Fire-and-forget: this returns before the alert is shown or dismissed, and it can be
        // called from any thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await DisplayAlert(title, message, button);
        });
    }

    /// <summary>
    /// Runs on the main thread. Exceptions from RequestStorageAccess are swallowed. Only OS major
    /// versions below 13 check StorageRead, so 13 and above always return true. False comes only
    /// from a denied StorageRead request.
    /// </summary>
    protected async Task<bool> VerifySavePermissionsAsync()
    {
        return await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var success = true;
            try
            {
                var permissionService = new PermissionService();
                permissionService.RequestStorageAccess();
            }
            catch
            {
            }

            if (DeviceInfo.Version.Major < 13)
            {
                if (await Permissions.CheckStatusAsync<Permissions.StorageRead>() != PermissionStatus.Granted)
                {
                    await DisplayAlert("Storage Access", "Requesting access to the local storage for reading signatures, photos, videos and reports.", "Ok");
                    if (await Permissions.RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Storage Access", "Unable to use storage, app won't work, apply storage read permission manually in Settings and try again.", "Ok");
                        success = false;
                    }
                }
            }
            return success;
        });
    }

    /// <summary>
    /// Each access creates a new Command, so every template rebuild wires fresh instances to the
    /// virtual hooks.
    /// </summary>
    ICommand TitleButtonCommand => new Command(async () => await ExecuteTitleIconTappedAsync());

    ICommand TitleButtonDelCommand => new Command(async () => await ExecuteTitleDelIconTappedAsync());

    ICommand CommandShowMenu => new Command<int>(ToggleMenu);

    ICommand CommandNavigationGoBack => new Command(async () => await BackButtonLeaveConfirmAsync());

    /// <summary>
    /// Default no-op; override to react to the title bar action button.
    /// </summary>
    protected virtual Task ExecuteTitleIconTappedAsync()
    {
        return Task.CompletedTask;
    }

    protected virtual Task ExecuteTitleDelIconTappedAsync()
    {
        return Task.CompletedTask;
    }
}

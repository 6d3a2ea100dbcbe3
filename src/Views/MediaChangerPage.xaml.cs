/*
 * Shows one report photo or video with Remove and Change actions and passes the chosen action back
 * to the previous page. The title is set from the media type before content is built. The content
 * is an action-button question above an image sized to the screen; for video it shows the
 * thumbnail with an overlaid label. Tapping the image or the overlay opens the full file in the
 * platform's default app. Choosing an action or tapping the title icon navigates back with the
 * same view model under the key "MediaChangerPage"; only choosing an action sets ChangerAction.
 */
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Data;
using System.Windows.Input;

namespace telbevo.Views;

public class MediaChangerPage : BasePage<MediaChangerViewModel>
{
    private IElementService _elementService;
    private IFileService _fileService;

    private const string STRING_Editor = " Editor";
    private const string STRING_Remove = "Remove";

    private static readonly string[] CLASS_MediaChanger = new string[] { "MediaChanger" };

    public MediaChangerPage(
        IElementService elementService,
        IFileService fileService,
        IThemeService themeService) : base(themeService)
    {
        _elementService = elementService;
        _fileService = fileService;
    }

    protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        // Any media type other than Video is titled as a photo.
        ViewModel.TitleViewTitle = (ViewModel.MediaItem.MediaType == EnumReportMediaTypes.Video ? "Video" : "Photo") + STRING_Editor;

        return Task.CompletedTask;
    }

    protected override async Task BuildContentAsync()
    {
        // This page's required fields belong to no validation list (0 records nothing), so they
        // do not land in the report's.
        _elementService.ValidationListType = 0;

        DisplayInfo screenInfo = DeviceDisplay.Current.MainDisplayInfo;

        // Converts pixels to device-independent units and leaves a 20-unit margin, then caps the
        // height at the usable width. Example: a 1080×2400 display at density 3 gives maxW 340,
        // and maxH becomes min(340, 780) = 340.
        double maxW = (screenInfo.Width / screenInfo.Density) - 20;
        double maxH = (screenInfo.Height / screenInfo.Density) - 20;
        maxH = Math.Min(maxW, maxH);

        bool isVideo = ViewModel.MediaItem.MediaType == EnumReportMediaTypes.Video;

        // The button labels pair by position with the two icon glyphs. CommandAction tells the
        // buttons apart only by the Remove text.
        Border actionButtons = _elementService.CreateMultipleButtonTextWithIconsQuestion("What would you like to do?",
            [STRING_Remove, "Change"],
                                        CommandAction,
            [
            "\uE921", "\uE920"
            ]);

        // One recognizer is shared by the image and the video overlay. Its parameter is the main
        // filename, not the thumbnail, so tapping a video opens the video itself.
        TapGestureRecognizer tapOpenFile = new TapGestureRecognizer() { Command = CommandOpenFileNatively, CommandParameter = ViewModel.MediaItem.Filename };

        Image mainImage = new Image()
        {
            StyleClass = CLASS_MediaChanger,
            Source = isVideo ? _fileService.GetFullPath(ViewModel.MediaItem.FilenameThumb) : _fileService.GetFullPath(ViewModel.MediaItem.Filename),
            HeightRequest = maxH,
            GestureRecognizers = { tapOpenFile }
        };

        Grid imageGrid = new Grid()
        {
            StyleClass = CLASS_MediaChanger,
            Children = { mainImage }
        };

        if (ViewModel.MediaItem.MediaType == EnumReportMediaTypes.Video)
        {
            // The overlay is added after the image, so it sits on top in the grid and takes taps
            // over its area.
            imageGrid.Add(new Border()
            {
                StyleClass = CLASS_MediaChanger,
                Content = new Label()
                {
                    StyleClass = CLASS_MediaChanger,
                    Text = "\uE922"
                },
                GestureRecognizers = { tapOpenFile }
            });
        }

        ScrollView pageScroll = new ScrollView();

        VerticalStackLayout mainStack = new VerticalStackLayout()
        {
            StyleClass = Constants.CLASS_Default,
            Children =
            {
                actionButtons, imageGrid
            }
        };

        pageScroll.Content = mainStack;

        await AddContentAsync(pageScroll);
    }

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            // Returning this way leaves ChangerAction as it already was on the view model.
            await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "MediaChangerPage"));
        }
    }

    private async Task OpenFileNativelyAsync(string filename)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest()
            {
                File = new Microsoft.Maui.Storage.ReadOnlyFile(_fileService.GetFullPath(filename))
            });
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user, and the page stays open.
            CallDisplayAlertFromMainThread("Error", $"Unable to Open: {ex.Message}", "Ok");
        }
    }


    // Commands
    public ICommand CommandAction =>
        new Command<CommandButtonModel>(async (x) =>
        {
            // Any button whose Value is not the Remove text counts as Change.
            ViewModel.ChangerAction = x.Value == STRING_Remove ? EnumMediaChangerActions.Remove : EnumMediaChangerActions.Change;
            await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "MediaChangerPage"));
        });

    public ICommand CommandOpenFileNatively =>
        new Command<string>(async (x) =>
        {
            await OpenFileNativelyAsync(x);
        });
}

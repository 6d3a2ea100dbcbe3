/*
 * Shows a signature pad for one report media item and saves what is drawn as an image file plus
 * the strokes serialized as JSON. PreContentBuiltAsync sets the title and subscribes to display
 * changes, and BuildContentAsync lays out the pad, which is rebuilt whenever the main display info
 * changes. Saving runs through SaveAndExitAsync, reached from the title icon, the review button or
 * the leave prompt, and it navigates back only on success. LeaveRequestedWithoutSavingAsync
 * compares the stored strokes with the pad to decide whether to prompt.
 */
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Windows.Input;

using telbevo.Helpers;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

/// <summary>
/// Page for a customer or engineer signature, chosen by the media item's MediaType, on top of
/// BasePage's content, busy and navigation handling.
/// </summary>
public class ReportSignaturePage : BasePage<ReportSignatureViewModel>
{
    // Services

    readonly IFileService _fileService;
    readonly IJsonService _jsonService;

    // Constants

    static readonly string[] CLASS_Signature = ["Signature"];
    static readonly string[] CLASS_SignatureClear = ["SignatureClear"];
    static readonly string[] CLASS_Submit = ["Submit"];

    // Business

    string OriginalFilename;
    const string STRING_NothingSigned = "Nothing Signed";

    // Elements

    DrawingView SignPad;

    public ReportSignaturePage(IFileService fileService, IJsonService jsonService, IThemeService themeService) : base(themeService)
    {
        _fileService = fileService;
        _jsonService = jsonService;

        OriginalFilename = string.Empty;
    }

    // Events

    protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        // Paired with the unsubscribe in OnNavigatedFrom so a page left behind stops rebuilding on
        // rotation.
        DeviceDisplay.Current.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

        // Any media type other than SignatureCustomer is titled as an engineer signature.
        string type = ViewModel.MediaItem.MediaType == Data.EnumReportMediaTypes.SignatureCustomer ? "Customer" : "Engineer";

        ViewModel.TitleViewTitle = type + " Signature";

        if (ViewModel.IsVerifiedSignature == true)
        {
            // A verified signature is saved by its own button below the pad, so the title icon is
            // hidden however often this runs.
            ViewModel.TitleViewIconVisible = false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Removing and rebuilding recomputes the pad size for the new display; the new pad is filled
    /// from the stored JsonLines, not from the strokes on the old pad.
    /// </summary>
    async void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        // Repaint screen

        await RemoveContentAsync();
        await BuildContentAsync();
    }

    // Build

    protected override async Task BuildContentAsync()
    {
        // Always use the filename in the actual source 

        OriginalFilename = ViewModel.MediaItem.Filename;

        // Reuse an earlier signature of the same type

        if (ViewModel.MediaItem.Filename.Length == 0)
        {
            // When this item has no file yet, the first existing signed item of the same media type
            // lends its file and strokes, so a signer need not sign twice.
            MediaItemViewModel? item = ViewModel.Items.FirstOrDefault(x => x.MediaType == ViewModel.MediaItem.MediaType && x.Filename.Length > 0);

            if (item != null)
            {
                if (item.Filename.Length > 0)
                {
                    ViewModel.MediaItem.Filename = item.Filename;
                    ViewModel.MediaItem.JsonLines = item.JsonLines;
                }
            }
        }

        // Width

        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

        // Pixels are divided by density to get device-independent units, less a 20-unit margin;
        // the pad is square-limited by the shorter side, e.g. 1080x2340 px at density 2.75 gives
        // about 372.7 and 830.9, so width 372.7 and pad height about 246.
        double width = displayInfo.Width / displayInfo.Density - 20;
        double height = displayInfo.Height / displayInfo.Density - 20;
        width = Math.Min(width, height);

        SignPad = new()
        {
            StyleClass = CLASS_Signature,
            WidthRequest = width,
            HeightRequest = width * 0.66,
            Lines = new([.. _jsonService.TryDeserializeModel<List<DrawingLine>>(ViewModel.MediaItem.JsonLines) ?? []])
        };

        // Clearing is a tap on a bordered label, not a button.
        var clearGesture = new TapGestureRecognizer() { Command = ClearCommand };
        var dividerBox = new BoxView { StyleClass = CLASS_Signature };
        var label = new Label { StyleClass = CLASS_Signature };

        var clear = new Border
        {
            StyleClass = CLASS_SignatureClear,
            Content = new Label { StyleClass = CLASS_SignatureClear }
        };
        clear.GestureRecognizers.Add(clearGesture);

        var bottomGrid = new Grid { StyleClass = CLASS_SignatureClear };
        bottomGrid.Children.Add(label);
        bottomGrid.Children.Add(clear);

        var vsl = new VerticalStackLayout { StyleClass = CLASS_Signature };
        vsl.Children.Add(SignPad);
        vsl.Children.Add(dividerBox);
        vsl.Children.Add(bottomGrid);

        // The review-and-approve button is only added for verified signatures, where it replaces
        // the hidden title icon as the way to save.
        if (ViewModel.IsVerifiedSignature == true)
        {
            var submit = new Label { StyleClass = CLASS_Submit, Text = "Service report has been reviewed & approved" };
            var submitBorder = new Border { StyleClass = CLASS_Submit, Content = submit };
            submitBorder.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ReviewSubmitCommand });

            vsl.Add(submitBorder);
        }

        // The trailing empty ContentView sits below the signature block inside the outer stack.
        await AddContentAsync(new VerticalStackLayout { Children = { vsl, new ContentView() } });
    }

    // Interface

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        await SaveAndExitAsync();
    }

    protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        bool leaveConfirmed = true;

        // All prompting is skipped while busy.
        if (!BusyHelper.IsBusy())
        {
            // Unsaved changes are detected by comparing the serialized strokes with the stored
            // JSON (none stored reads as no strokes), so clearing after loading counts as a change.
            if ((ViewModel.MediaItem.JsonLines is { Length: > 0 } lines ? lines : Data.Constants.ARRAY_Empty) != _jsonService.TrySerializeModel(SignPad.Lines))
            {
                // Ask to leave

                if (!await DisplayAlert("Confirm", "Leave without saving changes?", "Leave", "Save"))
                {
                    leaveConfirmed = false;

                    // Undo any updates

                    ViewModel.MediaItem.Filename = OriginalFilename;

                    // Try and save changes

                    BusyHelper.IsNotBusyImmediately();

                    await ExecuteTitleIconTappedAsync();
                }
            }

            BusyHelper.IsNotBusyNow();
        }
        else
        {
            // Starting from true, this makes the result false, so leaving is refused while busy.
            leaveConfirmed = !leaveConfirmed;
        }

        return leaveConfirmed;
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);

        DeviceDisplay.Current.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
    }

    // Commands

    ICommand ClearCommand => new Command(() =>
    {
        // Only the pad is cleared: the stored strokes stay until a save, so leaving afterwards
        // counts as a change and leaving without saving keeps them.
        SignPad.Lines.Clear();
    });

    /// <summary>
    /// Shared save path with the title icon; a new command is created on each property read.
    /// </summary>
    ICommand ReviewSubmitCommand => new Command(async () =>
    {
        await SaveAndExitAsync();
    });

    // Helpers

    async Task SaveAndExitAsync()
    {
        // Saving needs not busy, save permissions granted and at least one stroke; otherwise
        // nothing is written.
        if (!BusyHelper.IsBusy())
        {
            if (await VerifySavePermissionsAsync())
            {
                bool success = false;

                if (SignPad.Lines.Count > 0)
                {
                    try
                    {
                        // The strokes are rendered at a fixed 480x360 on white, independent of the
                        // on-screen pad size.
                        await using var stream = await DrawingView.GetImageStream(SignPad.Lines, new Size(480, 360), Brush.White);

                        // The image is saved under the report's CsoNumber, and the strokes are
                        // stored only after the file save returns, so a thrown save leaves both
                        // fields unchanged.
                        ViewModel.MediaItem.Filename = await _fileService.SaveImageFromDrawingViewAsync(stream, ViewModel.CsoNumber);
                        ViewModel.MediaItem.JsonLines = _jsonService.TrySerializeModel(SignPad.Lines);

                        success = true;
                    }
                    catch (InvalidOperationException)
                    {
                        CallDisplayAlertFromMainThread("Error", STRING_NothingSigned, "Ok");
                    }
                    catch (Exception x)
                    {
                        CallDisplayAlertFromMainThread("Error", x.Message, "Ok");
                    }
                }
                else
                {
                    CallDisplayAlertFromMainThread("Error", STRING_NothingSigned, "Ok");
                }

                if (success)
                {
                    // Returns to the previous page passing this view model, identified by the page
                    // name.
                    await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "ReportSignaturePage"));
                }
                else
                {
                    // Busy state is only reset on failure, since on success the page is navigated
                    // away from.
                    BusyHelper.IsNotBusyNow();
                }
            }
        }
    }
}

/*
 * Edits one till's scanner deactivation check for a report: the user picks a till number not
 * already used, records pass or fail, and attaches one photo when the test failed.
 * PreContentBuiltAsync snapshots the till row and any existing photo before BuildContentAsync
 * creates the picker, yes/no question and media button. BuildContentAsync keeps a reference to the
 * photo FlexLayout that UpdatePhotoGalleryAsync redraws. Photos arrive through
 * MediaAddTappedAsync, reached either from the messenger handler registered in OnNavigatedTo or
 * from the edit action sheet. Saving validates, replaces the till's row in the list and deletes
 * superseded photo files. Leaving without saving restores the snapshots and deletes unsaved photo
 * files.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace telbevo.Views;

public class ReportBraberaInspectionEditPage : BasePage<ReportBraberaInspectionEditViewModel>
{
    #region Injected Services

    readonly IDataService _dataService;
    readonly IElementService _elementService;
    readonly IFileService _fileService;
    readonly IJsonService _jsonService;

    #endregion

    public ReportBraberaInspectionEditPage(
        IDataService dataService,
        IElementService elementService,
        IFileService fileService,
        IJsonService jsonService,
        IThemeService themeService) : base(themeService)
    {
        _dataService = dataService;
        _elementService = elementService;
        _fileService = fileService;
        _jsonService = jsonService;

        // Placeholders keep both fields non-null until PreContentBuiltAsync and BuildContentAsync
        // replace them.
        BraberaItemOriginal = new BraberaListViewModel();
        PhotoGallery = new FlexLayout();
    }

    #region Content Top

    /// <summary>
    /// Runs before the UI is built, so the snapshots reflect the item as it was when the page
    /// opened, and the picker options exist before the picker binds to them.
    /// </summary>
    protected override Task PreContentBuiltAsync(IDictionary<string, object?>? query)
    {
        //  Main Page Title
        ViewModel.TitleViewTitle = ViewModel.BraberaItem.TillNumber > 0
            ? STRING_EditTill
            : STRING_AddTill;

        // Copies only the fields that save and leave compare or restore; the thumbnail is reduced
        // to a bare file name because saving stores it as a full path.
        BraberaItemOriginal = new BraberaListViewModel
        {
            DeactivationTestPassedInt = ViewModel.BraberaItem.DeactivationTestPassedInt,
            ThumbnailSource = Path.GetFileName(ViewModel.BraberaItem.ThumbnailSource),
            TillNumber = ViewModel.BraberaItem.TillNumber,
            TillNumberText = ViewModel.BraberaItem.TillNumberText,
            FilenameSource = ViewModel.BraberaItem.FilenameSource
        };

        // The photo snapshot is taken only when the item already has a file name; later code
        // treats a null snapshot as "no photo at open".
        if (ViewModel.MediaItem.Filename.Length > 0)
        {
            ViewModel.MediaItemOriginal = new MediaItemViewModel
            {
                BorderMedia = ViewModel.MediaItem.BorderMedia,
                Filename = ViewModel.MediaItem.Filename,
                FilenameThumb = ViewModel.MediaItem.FilenameThumb,
                MediaType = EnumReportMediaTypes.PhotoBraberaScannerGun,
                JsonLines = ViewModel.MediaItem.JsonLines,
                MediaIndex = ViewModel.MediaItem.MediaIndex,
                MediaSource = ViewModel.MediaItem.MediaSource
            };
        }

        // When editing, this array includes the till being edited, which is why that till is
        // re-added separately below.
        var tillsUsed = ViewModel.List
            .Select(x => x.TillNumber)
            .ToArray();

        var allTills = new List<string>();

        // The current till is re-added first because tillsUsed contains it and the loop would
        // otherwise drop it from the picker; the CSD till keeps its own text.
        if (ViewModel.BraberaItem.TillNumber > 0)
        {
            allTills.Add(ViewModel.BraberaItem.TillNumber == TILL_CSD ? STRING_TillCSD : $"{STRING_TillSpace}{ViewModel.BraberaItem.TillNumber}");
        }

        // The bound is exclusive, so tills 1 to 9 are offered. For example, with tills 2 and 5 in
        // use while editing 5, the options become Till 5, Till 1, 3, 4, 6, 7, 8, 9, plus Till CSD
        // if till 50 is free.
        for (int i = 1; i < MAX_TillCount; i++)
        {
            if (!tillsUsed.Contains(i))
            {
                allTills.Add($"{STRING_TillSpace}{i}");
            }
        }

        if (!tillsUsed.Contains(TILL_CSD))
        {
            allTills.Add(STRING_TillCSD);
        }

        // Single-digit numbers sort before letters, so after ordering the list runs Till 1 to Till
        // 9 with Till CSD last.
        ViewModel.PickerOptions = allTills
            .OrderBy(x => x)
            .ToArray();

        return Task.CompletedTask;
    }

    protected override async Task BuildContentAsync()
    {
        // This page's required fields belong to no validation list (0 records nothing), so they
        // do not land in the report's.
        _elementService.ValidationListType = 0;

        var stack = new VerticalStackLayout
        {
            StyleClass = Constants.CLASS_Section
        };

        // The picker writes the chosen text into TillNumberText; CommandSelectedIndexChanged then
        // parses that text back into TillNumber.
        stack.Add(_elementService.CreateNativeTextOnlyPicker("Select Till",
            nameof(ViewModel.BraberaItem) + "." + nameof(ViewModel.BraberaItem.TillNumberText),
            ViewModel.PickerOptions,
            CommandSelectedIndexChanged,
            true));

        // The converter ties the question to TillNumberText being non-empty, so the test result
        // can be answered only once a till is chosen.
        stack.Add(_elementService.CreateYesNoButtonQuestion("Scanner Passed Deactivation Test?",
            ViewModel.CommandNoYesButton,
            nameof(ViewModel.BraberaItem) + "." + nameof(ViewModel.BraberaItem.DeactivationTestPassedInt),
            null,
            -1,
            true,
            nameof(ViewModel.BraberaItem) + "." + nameof(ViewModel.BraberaItem.TillNumberText),
            new TrueIfStringIsNotEmptyConverter()));

        // The button is tied to DeactivationTestPassedInt through TrueIfBtnIntNoConverter, so the
        // photo area applies only after a "No" answer. An empty media array is passed because this
        // page fills the gallery itself.
        var scannerMedia = _elementService.CreateMediaButton("Add Scanner Gun Photo from Failed Deactivation Till",
            string.Empty, "Add Scanner Photo",
            ViewModel.CommandMediaAdd,
            CommandMediaEdit,
            EnumReportMediaTypes.PhotoBraberaScannerGun,
            ViewModel.CsoNumber,
            Array.Empty<MediaItemViewModel>(), true, -1,
            nameof(ViewModel.BraberaItem) + "." + nameof(ViewModel.BraberaItem.DeactivationTestPassedInt),
            new TrueIfBtnIntNoConverter(),
            1);

        // Depends on the media button's layout, where the content is a VerticalStackLayout whose
        // third child is the photo FlexLayout; any other layout makes these casts throw.
        PhotoGallery = (FlexLayout)((VerticalStackLayout)scannerMedia.Content).Children[2];

        // Fills the gallery with the current thumbnail, or the sample image, before the section is
        // shown.
        await UpdatePhotoGalleryAsync();

        stack.Add(scannerMedia);

        var sv = new ScrollView
        {
            StyleClass = Constants.CLASS_Default,
            Content = stack
        };

        await AddContentAsync(sv);
    }

    /// <summary>
    /// Returns early while busy. Otherwise it records whether the photo comes from the gallery or
    /// the camera, then picks and saves it and redraws the gallery. The redraw also releases the
    /// busy state.
    /// </summary>
    async Task MediaAddTappedAsync(MediaItemViewModel mediaModel)
    {
        if (BusyHelper.IsBusy())
            return;

        //  Show the status even when busy (set last parameter to false)
        await ShowStatusAsync(txtProcessingMedia, false);

        ViewModel.MediaItem.MediaSource = mediaModel.MediaSource;

        await GetPhotoPickerAsync();
        await UpdatePhotoGalleryAsync();
    }

    /// <summary>
    /// A cancelled picker yields a null photo and changes nothing. Decoding and saving run inside
    /// Task.Run, off the UI thread, which is why errors are shown through the main-thread alert
    /// call.
    /// </summary>
    async Task GetPhotoPickerAsync()
    {
        FileResult? photo;

        try
        {
            if (ViewModel.MediaItem.MediaSource == EnumMediaSources.Gallery)
            {
                //  Gallery
                photo = await MediaPicker.PickPhotoAsync();
            }
            else
            {
                //  Camera
                photo = await MediaPicker.CapturePhotoAsync();
            }

            await Task.Run(async () =>
            {
                if (photo != null)
                {
                    //  https://github.com/CommunityToolkit/Maui/issues/1448
                    using var stream = await photo.OpenReadAsync();

                    //  https://github.com/CommunityToolkit/Maui/issues/1697
                    var image = PlatformImage.FromStream(stream);

                    if (image != null)
                    {
                        // Downsize limits the larger side, so a 4000×3000 photo becomes 1000×750
                        // here and 200×150 below. The thumbnail is made second because its true
                        // argument disposes the source image.
                        using var imageMax1000Wide = image.Downsize(1000);

                        using var thumbImage = image.Downsize(200, true);

                        // A photo taken on this page is deleted before new random names are taken,
                        // so it leaves no orphan files; the till's photo from when the page opened
                        // is kept until the till is saved, so leaving without saving restores it.
                        if (ViewModel.MediaItem.Filename != ViewModel.MediaItemOriginal?.Filename)
                        {
                            _fileService.DeleteFilename(ViewModel.MediaItem.Filename);
                            _fileService.DeleteFilename(ViewModel.MediaItem.FilenameThumb);
                        }

                        // Both the full image and the thumbnail get fresh random names under the
                        // report's number; they are saved as JPEG at quality 0.9 and 0.8.
                        ViewModel.MediaItem.Filename =
                            _fileService.GetRandomFilename(ViewModel.CsoNumber, EnumFileTypes.Jpg);

                        ViewModel.MediaItem.FilenameThumb =
                            _fileService.GetRandomFilename(ViewModel.CsoNumber, EnumFileTypes.Jpg);

                        await _fileService.SaveImageAsync(imageMax1000Wide,
                            ViewModel.MediaItem.Filename, ImageFormat.Jpeg, 0.9f);

                        await _fileService.SaveImageAsync(thumbImage,
                            ViewModel.MediaItem.FilenameThumb, ImageFormat.Jpeg, 0.8f);

                        // Checks that both files exist after saving and alerts the user otherwise.
                        if (!_fileService.CheckFile(ViewModel.MediaItem.Filename) ||
                            !_fileService.CheckFile(ViewModel.MediaItem.FilenameThumb))
                        {
                            ShowMediaLoadError();
                        }
                    }
                }

            });

        }
        catch (Exception ex) // COM exception if we had an outstanding picker
        {
            // Covers both the picker call and the background save work, and shows the exception's
            // message.
            ShowMediaLoadError(ex.Message);
        }
    }

    /// <summary>
    /// Shows the given message, or a generic save failure text when none is given.
    /// </summary>
    void ShowMediaLoadError(string? ex = null)
    {
        // User cancels here with '2147026253'
        // The app switched to another application and is now in a suspended state. Photo/Video capture can only be started in the foreground.

        CallDisplayAlertFromMainThread("Error",
            ex ?? "Unable to save media, please try again or select a different media item.",
            "Ok");
    }

    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    async Task UpdatePhotoGalleryAsync()
    {
        // The gallery always holds exactly one image: the saved thumbnail, or the sample scanner
        // image when no thumbnail name is set. Tapping it opens CommandMediaEdit.
        PhotoGallery.Clear();

        var tapGestureRecognizer = new TapGestureRecognizer
        {
            Command = CommandMediaEdit,
            CommandParameter = ViewModel.MediaItem
        };

        var image = new Microsoft.Maui.Controls.Image
        {
            StyleClass = CLASS_ImageInFlexbox,

            Source = ViewModel.MediaItem.FilenameThumb.Length == 0
                ? ViewModel.SampleScanner
                : _fileService.GetFullPath(ViewModel.MediaItem.FilenameThumb),

        };

        image.GestureRecognizers.Add(tapGestureRecognizer);

        PhotoGallery.Add(image);

        // Clearing the status popup and releasing the busy state here ends every add, replace and
        // remove flow that calls this method.
        await UpdateStatusPopupForDismisalAsync(string.Empty);
        BusyHelper.IsNotBusyNow();
    }

    #endregion

    #region Interactions

    /// <summary>
    /// Save path. It validates, drops the old row if the till number changed, clears the photo on a
    /// pass, deletes replaced photo files, points the row at the thumbnail's full path, replaces
    /// the row for the till and navigates back.
    /// </summary>
    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (BusyHelper.IsBusy())
            return;

        if (await VerifySavePermissionsAsync() == false)
            return;

        //  A failed test needs a photo
        if (ViewModel.BraberaItem.DeactivationTestPassedInt == Constants.BtnIntNo &&
            ViewModel.MediaItem.Filename == string.Empty)
        {
            CallDisplayAlertFromMainThread("Validation Error", "Missing photo of scanner gun that failed deactivation test.", "Ok");
            // The busy state is released because this path returns without navigating away.
            BusyHelper.IsNotBusyNow();
            return;
        }

        //  Check if existing till changed
        if (BraberaItemOriginal.TillNumber > 0 && 
            BraberaItemOriginal.TillNumber != ViewModel.BraberaItem.TillNumber)
        {
            // For example, editing till 3 and switching to till 4 removes row 3 here; any existing
            // row 4 is replaced further down.
            var oldItem = ViewModel.List
                .FirstOrDefault(x => x.TillNumber == BraberaItemOriginal.TillNumber);

            if (oldItem != null)
            {
                //  Remove the existng item
                ViewModel.List.Remove(oldItem);
            }
        }

        // A pass needs no photo, so any photo is detached before saving.
        if (ViewModel.BraberaItem.DeactivationTestPassedInt == Constants.BtnIntYes)
        {
            ViewModel.MediaItem.Filename = ViewModel.MediaItem.FilenameThumb = string.Empty;
        }

        // The photo the till had when the page opened goes once it is replaced or removed.
        if (ViewModel.MediaItemOriginal != null && ViewModel.MediaItemOriginal.Filename != ViewModel.MediaItem.Filename)
        {
            // This runs after a pass has cleared the names, so a till that switches from fail to
            // pass loses its original photo files here.
            _fileService.DeleteFilename(ViewModel.MediaItemOriginal.Filename);
            _fileService.DeleteFilename(ViewModel.MediaItemOriginal.FilenameThumb);
        }

        //  Update the model properties for the List
        ViewModel.BraberaItem.ThumbnailSource = ViewModel.MediaItem.FilenameThumb;

        ViewModel.BraberaItem.FilenameSource = ViewModel.MediaItem.Filename;

        // A row with a photo shows the thumbnail by full path; a row without one keeps an empty
        // source.
        if (ViewModel.MediaItem.FilenameThumb.Length > 0)
        {
            ViewModel.BraberaItem.ThumbnailSource =
                _fileService.GetFullPath(ViewModel.MediaItem.FilenameThumb);
        }

        //  Remove first (if it exists)  
        var firstItem = ViewModel.List
            .FirstOrDefault(x => x.TillNumber == ViewModel.BraberaItem.TillNumber);

        if (firstItem != null)
        {
            ViewModel.List.Remove(firstItem);
        }

        // Removing before adding keeps one row per till number. The saved row is appended at the
        // end of the list, not kept in its old position.
        ViewModel.List.Add(ViewModel.BraberaItem);

        //  Sets to null for return
        IsLeaving = true;

        // IsLeaving is set first so OnNavigatedFrom removes this page's content; the view model
        // goes back as the navigation parameter.
        await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel,
                 nameof(ReportBraberaInspectionEditPage)));
    }

    /// <summary>
    /// Returns false on every path. When leaving is confirmed, the method restores the item and
    /// navigates back itself. When the user picks Save, it runs the save path instead.
    /// </summary>
    protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        bool leaveConfirmed = true;

        if (!BusyHelper.IsBusy())
        {
            // Only till, test result and photo file count as changes; the photo is the one on the
            // page, as the till's own file name changes only on save.
            if (BraberaItemOriginal.TillNumber != ViewModel.BraberaItem.TillNumber ||
                BraberaItemOriginal.DeactivationTestPassedInt != ViewModel.BraberaItem.DeactivationTestPassedInt ||
                BraberaItemOriginal.FilenameSource != ViewModel.MediaItem.Filename)
            {
                // DisplayAlert returns true for "Leave" and false for "Save".
                if (await DisplayAlert("Confirm", "Leave without saving changes?", "Leave", "Save") == false)
                {
                    //  The user does not want to leave
                    leaveConfirmed = false;
                    BusyHelper.IsNotBusyImmediately();
                    // The save path either navigates back or stops on its validation alert,
                    // leaving the user on the page.
                    await ExecuteTitleIconTappedAsync();
                }
            }
        }
        else
        {
            //  The user is busy wit a save action 
            leaveConfirmed = !leaveConfirmed;
        }

        // Reached when nothing changed, or when the user chose Leave. A busy state has already
        // turned the flag false.
        if (leaveConfirmed)
        {
            // Restores the photo captured when the page opened, undoing an unsaved add, replace or
            // remove: the unsaved photo's files go, and the item, which is the report's own media
            // entry when the till had a photo, gets its files back. The till row, the list's own
            // item, gets back its till and test result.
            if (ViewModel.MediaItem.Filename != (ViewModel.MediaItemOriginal?.Filename ?? string.Empty))
            {
                _fileService.DeleteFilename(ViewModel.MediaItem.Filename);
                _fileService.DeleteFilename(ViewModel.MediaItem.FilenameThumb);
            }
            ViewModel.MediaItem.Filename = ViewModel.MediaItemOriginal?.Filename ?? string.Empty;
            ViewModel.MediaItem.FilenameThumb = ViewModel.MediaItemOriginal?.FilenameThumb ?? string.Empty;
            ViewModel.BraberaItem.TillNumber = BraberaItemOriginal.TillNumber;
            ViewModel.BraberaItem.TillNumberText = BraberaItemOriginal.TillNumberText;
            ViewModel.BraberaItem.DeactivationTestPassedInt = BraberaItemOriginal.DeactivationTestPassedInt;

            leaveConfirmed = false;
            IsLeaving = true;
            // Content is removed before navigating. OnNavigatedFrom also removes it, because
            // IsLeaving is true.
            await RemoveContentAsync();

            await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel,
                     nameof(ReportBraberaInspectionEditPage)));
        }

        return leaveConfirmed;
    }

    #endregion

    #region Page Lifecycle

    /// <summary>
    /// The handler is registered only once per page instance. Messages whose value is a
    /// MediaItemViewModel start the photo add flow; other values are ignored. A strong reference
    /// keeps the page alive until it is unregistered.
    /// </summary>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        if (!StrongReferenceMessenger.Default.IsRegistered<ReportMediaAddMessage>(this))
        {
            StrongReferenceMessenger.Default.Register<ReportMediaAddMessage>(this,
                async (r, m) =>
                {
                    if (m.Value is MediaItemViewModel mediaModel)
                    {
                        await MediaAddTappedAsync(mediaModel);
                    }
                });
        }

        base.OnNavigatedTo(args);
    }

    /// <summary>
    /// Unregisters every message handler so media messages sent while another page is showing do
    /// not reach this one. Content is removed only when this page is leaving, not when another page
    /// is pushed over it.
    /// </summary>
    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        StrongReferenceMessenger.Default.UnregisterAll(this);

        if (IsLeaving)
        {
            await RemoveContentAsync();
        }

        base.OnNavigatedFrom(args);
    }

    #endregion

    #region Commands

    const string STRING_NothingSigned = "Nothing Signed";
    const string STRING_MoveError = "Unable to relocate a photo to the changed till number, please reopen till to verify";
    const string STRING_EditMediaTitle = "Action";
    const string STRING_EditMedia = "Use Gallery or Camera above, otherwise click Remove to remove it";
    const string STRING_Till = "Till";
    const string STRING_AddTill = "Add Till";
    const string STRING_EditTill = "Edit Till";
    const string STRING_TillSpace = "Till ";
    const string STRING_TillCSD = "Till CSD";

    /// <summary>
    /// Set by both the save path and the leave path, and read in OnNavigatedFrom.
    /// </summary>
    bool IsLeaving;

    /// <summary>
    /// A new Command is created on each read. "Till 7" sets 7, and "Till CSD" fails to parse and
    /// sets 50. Any other text, such as an empty one, sets 0, which the title logic treats as
    /// adding a till.
    /// </summary>
    ICommand CommandSelectedIndexChanged
    {
        get
        {
            return new Command(() =>
            {
                var splits = ViewModel.BraberaItem.TillNumberText.Split(' ');

                if (splits.Length == 2 && splits[0] == STRING_Till)
                {
                    if (!int.TryParse(splits[1], out var v))
                    {
                        v = TILL_CSD;
                    }

                    ViewModel.BraberaItem.TillNumber = v;
                }
                else
                {
                    ViewModel.BraberaItem.TillNumber = 0;
                }
            });
        }
    }

    /// <summary>
    /// Snapshot from PreContentBuiltAsync. The save path uses it to find the old row, and the leave
    /// path uses it to detect and undo changes.
    /// </summary>
    BraberaListViewModel BraberaItemOriginal;

    FlexLayout PhotoGallery;

    const string Action_Title = "Replace or Remove Photo?";
    const string Action_Gallery = "Replace from Gallery";
    const string Action_Camera = "Replace from Camera";
    const string Action_Cancel = "Cancel";
    const string txtProcessingMedia = "Processing Media...";

    /// <summary>
    /// The command parameter is ignored; the current MediaItem is used instead. Choosing Gallery or
    /// Camera releases the busy state first so MediaAddTappedAsync's busy check passes. Remove only
    /// clears the names, and the files are deleted on save or leave. Cancel, or a dismissed sheet,
    /// just releases the busy state.
    /// </summary>
    public ICommand CommandMediaEdit
    {
        get
        {
            return new Command<MediaItemViewModel>(async (_) =>
            {
                // The action sheet opens only when the page shows a photo, not the sample; the busy
                // state is always released afterwards.
                if (!BusyHelper.IsBusy() &&
                    ViewModel.MediaItem.FilenameThumb.Length > 0)
                {
                    var action = await DisplayActionSheet(Action_Title,
                        Action_Cancel, null, Action_Gallery, Action_Camera, "Remove");

                    if (string.Equals(action, Action_Gallery, StringComparison.Ordinal))
                    {
                        //  This is on a background thread, must release the busy state immediately
                        BusyHelper.IsNotBusyImmediately();
                        await MediaAddTappedAsync(new MediaItemViewModel { MediaSource = EnumMediaSources.Gallery });
                    }
                    else if (string.Equals(action, Action_Camera, StringComparison.Ordinal))
                    {
                        //  This is on a background thread, must release the busy state immediately
                        BusyHelper.IsNotBusyImmediately();
                        await MediaAddTappedAsync(new MediaItemViewModel { MediaSource = EnumMediaSources.Camera });
                    }
                    else if (string.Equals(action, "Remove", StringComparison.Ordinal))
                    {
                        ViewModel.MediaItem.Filename =
                            ViewModel.MediaItem.FilenameThumb = string.Empty;

                        await UpdatePhotoGalleryAsync();
                    }
                }

                BusyHelper.IsNotBusyNow();
            });
        }
    }


    /// <summary>
    /// An exclusive bound for the picker loop, so numbered tills run 1 to 9. The CSD till is stored
    /// as 50, outside that range.
    /// </summary>
    const int MAX_TillCount = 10;
    const int TILL_CSD = 50;

    static readonly string[] CLASS_ImageInFlexbox = new[] { "ImageInFlexbox" };

    #endregion
}

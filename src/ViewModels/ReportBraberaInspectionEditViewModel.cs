/*
 * Backs the edit page for a single inspection item. The constructor sets the title bar up as a
 * Save action with a back arrow and a leave warning. The yes/no command first clears validation
 * highlighting on the tapped control and then records the answer on BraberaItem as an integer
 * code. The media-add command sends the chosen media item through the strong-reference messenger,
 * so the work is done by whichever receiver is registered for that message.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Input;
using telbevo.Data;
using telbevo.Models;
using telbevo.Services;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace telbevo.ViewModels;

public class ReportBraberaInspectionEditViewModel : BaseViewModel
{
    private readonly IValidationService _validationService;

    #region Init

    private const string IMAGE_SampleScanner = "sample_scanner.jpg";

    public string SampleScanner { get; } = IMAGE_SampleScanner;

    #endregion Init

    #region Properties

    public string[] PickerOptions { get; set; } = [];

    private List<BraberaListViewModel> _list = new List<BraberaListViewModel>();
    private BraberaListViewModel _braberaItem = new BraberaListViewModel();

    /// <summary>
    /// Each instance of this view model gets its own media item, already typed as a scanner-gun
    /// photo.
    /// </summary>
    public MediaItemViewModel MediaItem { get; set; } = new MediaItemViewModel { MediaType = EnumReportMediaTypes.PhotoBraberaScannerGun };

    #endregion Properties

    #region Public

    public ReportBraberaInspectionEditViewModel(IValidationService validationService)
    {
        _validationService = validationService;

        TitleViewIconVisible = true;
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
    }

    public int CsoNumber { get; set; }

    public List<BraberaListViewModel> List
    {
        get => _list;
        set => SetProperty(ref _list, value);
    }

    public BraberaListViewModel BraberaItem
    {
        get => _braberaItem;
        set => SetProperty(ref _braberaItem, value);
    }

    public MediaItemViewModel MediaItemOriginal { get; set; }

    [JsonIgnore]
    public ICommand CommandNoYesButton => new Command<CommandButtonModel>(x =>
    {
        // very important - resets validation highlighting on the page
        _validationService.ResetValidationOnView((Border)((VisualElement)x.View).Parent.Parent);

        // The comparison is exact and ordinal, so any value other than the yes text, including a
        // different letter case, records the no code.
        BraberaItem.DeactivationTestPassedInt = string.Equals(x.Value, Constants.BtnTextYes, StringComparison.Ordinal) ? Constants.BtnIntYes : Constants.BtnIntNo;
    });

    [JsonIgnore]
    public ICommand CommandMediaAdd => new Command<MediaItemViewModel>(x =>
    {
        StrongReferenceMessenger.Default.Send(new ReportMediaAddMessage(x));
    });

    #endregion Public
}

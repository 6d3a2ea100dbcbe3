/*
 * Drives the worksheet page for one report, which is held in ReportData. Most commands return
 * early while BusyHelper reports busy and clear validation highlighting on the tapped control.
 * They then build a child view model, wrap it with CreateNavParameters and navigate through Shell
 * to a child page such as a picker, the signature page, the editor, van stock, site equipment or
 * inspections. Submitting a report and adding media are not handled here; they are sent as
 * messages through the strong-reference messenger. Yes/no buttons and section toggles find their
 * target property by name through the validation service and write it by reflection.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace telbevo.ViewModels;

public class ReportViewModel : BaseViewModel
{
    private readonly IJsonService _jsonService;
    private readonly IValidationService _validationService;
    public ScrollView ReportScrollView = new ScrollView();

    #region Init

    private const string TITLEVIEW_Title = "Worksheet";
    private const string STATUS_Loading = "Loading Report...";
    private const string STRING_OtherKit = "Other Kit";

    #endregion Init

    #region Properties

    public ReportData ReportData { get; set; } = new ReportData();

    private VerticalStackLayout _StackSiteEquipment;

    public VerticalStackLayout StackSiteEquipment
    {
        get => _StackSiteEquipment;
        set => SetProperty(ref _StackSiteEquipment, value);
    }

    #endregion Properties

    #region Init

    public ReportViewModel(IJsonService jsonService, IValidationService validationService)
    {
        _jsonService = jsonService;
        _validationService = validationService;

        //order is important
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewMenuIconVisible = true; //set to true to display hamburger menu
        GoBackNeedsLeaveWarning = true;
        StatusMessageVisible = StatusActivityVisible = true;
        StatusMessage = STATUS_Loading;

        MenuId = EnumMenuTypes.Report;
    }

    #endregion Init

    #region Commands

    #region Command MediaAdd

    public ICommand CommandMediaAdd => new Command<MediaItemViewModel>(x =>
    {
        StrongReferenceMessenger.Default.Send(new ReportMediaAddMessage(x));
    });

    #endregion Command MediaAdd

    #region Command MediaEdit

    public ICommand CommandMediaEdit => new Command<MediaItemViewModel>(async x =>
    {
        // A busy state makes the tap do nothing, so no extra page is pushed.
        if (BusyHelper.IsBusy())
        {
            return;
        }

        // pass instance over via dict
        var dict = CreateNavParameters(new MediaChangerViewModel { ChangerAction = EnumMediaChangerActions.Nothing, MediaItem = x, CsoNumber = ReportData.CsoNumber });
        await Shell.Current.GoToAsync("//ReportPage/MediaChangerPage", dict);
    });

    #endregion Command MediaEdit

    #region Command YesNoButton

    public ICommand CommandYesNoButton => new Command<CommandButtonModel>(async x =>
    {
        // very important - resets validation highlighting on the page
        _validationService.ResetValidationOnView((Border)((VisualElement)x.View).Parent.Parent);

        // set db property to 10 or 11 based on button clicked
        FromPropertyNameSetButtonNoYes(x.PropertyName, x.Value);

        // The EndsWith test matches any property path that ends in this name. When SystemOnline is
        // answered no, SystemVerified on the same job entry, chosen by JobIndex, is reset to 0.
        if (x.PropertyName.EndsWith("SystemOnline"))
        {
            if (ReportData.JobDetails[x.JobIndex].SystemOnline == Constants.BtnIntNo)
            {
                ReportData.JobDetails[x.JobIndex].SystemVerified = 0;
            }
        }
        else if (x.PropertyName.EndsWith(nameof(ReportData.HasVanStockBeenUsed)))
        {
            if (ReportData.HasVanStockBeenUsed == Constants.BtnIntYes)
            {
                // The usage page opens only once the van stock setup preference is true. Before
                // that, a yes answer is stored but nothing else happens.
                if (Preferences.Get(Constants.PREF_VanStockSetup, false))
                {
                    if (!BusyHelper.IsBusy())
                    {
                        // An EngineerId of 0 means stock data was never started, so it is replaced
                        // by a model seeded with this report's CSO number and engineer. Otherwise
                        // the existing data is handed over, and earlier entries are kept.
                        if (ReportData.VanStockData.EngineerId == 0)
                        {
                            ReportData.VanStockData = new EngAppVanStockWithCsoIdsModel { Cso = ReportData.CsoNumber, EngineerId = ReportData.EngineerId };
                        }

                        await Shell.Current.GoToAsync("//ReportPage/ReportVanStockUsagePage", parameters: CreateNavParameters(new ReportVanStockUsageViewModel { VanStockData = ReportData.VanStockData }));
                    }
                }
            }
            else if (ReportData.HasVanStockBeenUsed == Constants.BtnIntNo)
            {
                // Answering no discards any van stock usage recorded so far by replacing it with
                // an empty model.
                ReportData.VanStockData = new EngAppVanStockWithCsoIdsModel();
            }
        }
    });

    #endregion Command YesNoButton

    #region Command Picker

    public ICommand CommandOnPickerFocused => new Command<CommandPickerModel>(async model =>
    {
        if (!BusyHelper.IsBusy())
        {
            // The picker type selects which item list the picker edits. The job-level types index
            // JobDetails with model.Index, so an index outside the job list throws. Any type not
            // listed here opens the picker with an empty array.
            var items = model.PickerType switch
            {
                EnumPickerTypes.ScopeOfWorks => ReportData.ScopeOfWorks_Items,
                EnumPickerTypes.EquipmentType => ReportData.EquipmentType_Items,
                EnumPickerTypes.SystemConfiguration => ReportData.JobDetails[model.Index].SystemConfiguration_Items,
                EnumPickerTypes.WorksFaultReported => ReportData.JobDetails[model.Index].Works_FaultReported_Items,
                EnumPickerTypes.WorksJobStatus => ReportData.Work_JobStatus_Items,
                _ => Array.Empty<PickerItemViewModel>(),
            };

            var dict = CreateNavParameters(new PickerViewModel(items)
            {
                PickerType = model.PickerType,
                IsMultiSelect = model.IsMultiselect,
                TitleViewTitle = model.Title,
                JobDetailsIndex = model.Index
            });

            await Shell.Current.GoToAsync("//ReportPage/PickerPage", dict);
            // Highlighting is cleared only after the navigation call has completed, not before it
            // as in the yes/no command.
            _validationService.ResetValidationOnView((Border)((VisualElement)model.View).Parent.Parent);
        }
    });

    #endregion Command Picker

    #region Command SignatureTapped

    public ICommand CommandSignatureTapped => new Command<MediaItemViewModel>(async item =>
    {
        if (!BusyHelper.IsBusy())
        {
            _validationService.ResetValidationOnView((View)((VisualElement)((VisualElement)item.BorderMedia).Parent).Parent);
            // IsVerifiedSignature copies this page's RequiresBackArrow flag, and the signature
            // page receives the report's whole media list along with the tapped item.
            var dict = CreateNavParameters(new ReportSignatureViewModel { CsoNumber = ReportData.CsoNumber, MediaItem = item, Items = ReportData.MediaList, IsVerifiedSignature = RequiresBackArrow });
            await Shell.Current.GoToAsync("//ReportPage/ReportSignaturePage", dict);
        }
    });

    #endregion Command SignatureTapped

    #region Command Editor

    public ICommand CommandFullEditorTapped => new Command<FullEditorViewModel>(async item =>
    {
        if (!BusyHelper.IsBusy())
        {
            _validationService.ResetValidationOnView(item.View);
            var dict = CreateNavParameters(item);
            // The false argument turns off the navigation animation, and the FullEditorViewModel
            // bound in the view is forwarded as it is.
            await Shell.Current.GoToAsync("//ReportPage/FullEditorPage", false, dict);
        }
    });

    #endregion Command Editor

    public ICommand CommandPrirodexRiskTypeChoice => new Command<CommandButtonModel>(x =>
    {
        // The chosen button text is stored as the answer. The validation service then marks the
        // matching button within the FlexLayout, so the view must be a FlexLayout or the cast
        // throws.
        ReportData.Prirodex_HowRiskAssessmentComplete = x.Value;
        _validationService.ApplyMultipleButtonsSelectedVisual((FlexLayout)x.View, x.Value);
    });

    public ICommand CommandBraberaTillsInspection => new Command<CommandButtonModel>(async x =>
    {
        if (!BusyHelper.IsBusy())
        {
            // This is a relative route, unlike the "//ReportPage/..." routes above. ToList builds
            // a new list of only the scanner-gun photos, so adding to or removing from that list
            // does not change ReportData.MediaList.
            await Shell.Current.GoToAsync("ReportBraberaInspectionPage", parameters: CreateNavParameters(new ReportBraberaInspectionViewModel
            {
                ReportList = ReportData.BraberaInspection,
                CsoNumber = ReportData.CsoNumber,
                MediaList = ReportData.MediaList.Where(b => b.MediaType == EnumReportMediaTypes.PhotoBraberaScannerGun).ToList()
            }));
            _validationService.ResetValidationOnView((Border)((VisualElement)x.View).Parent.Parent);
        }
    });

    /// <summary>
    /// The parameter is a property name, and FromPropertyNameSetGroupVisibility flips that
    /// property's value.
    /// </summary>
    public ICommand CommandSectionShowHide => new Command<string>(FromPropertyNameSetGroupVisibility);

    public ICommand CommandClearValidation => new Command<CommandButtonModel>(x => { _validationService.ResetValidationOnView((Border)((VisualElement)x.View).Parent.Parent); });

    public ICommand CommandSubmitReport => new Command(() => { StrongReferenceMessenger.Default.Send(new ReportSubmitMessage(EnumSubmitReportTypes.Normal)); });

    public ICommand CommandSubmitUnskilledReport => new Command(() => { StrongReferenceMessenger.Default.Send(new ReportSubmitMessage(EnumSubmitReportTypes.Unskilled)); });

    public ICommand CommandSubmitVerifiedReport => new Command(() => { StrongReferenceMessenger.Default.Send(new ReportSubmitMessage(EnumSubmitReportTypes.Verified)); });

    /// <summary>
    /// Each time the checkbox fires, RMA group visibility is set to the current RMA_Collections
    /// value.
    /// </summary>
    public ICommand CommandSectionCheckbox => new Command<string>(x => { ReportData.GroupRmaVisibility = ReportData.RMA_Collections; });

    /// <summary>
    /// When "Add" or "Edit" button is clicked on SiteEquipment card, this handles the navigation
    /// </summary>
    public ICommand SiteEquipmentOnOpenActionCommand => new Command<SiteEquipmentButtonModel>(async model =>
    {
        if (!BusyHelper.IsBusy())
        {
            SiteEquipmentViewModel? selectedSiteEquipment = null;

            // if we're editing, take the current selected item
            if (model.IsEdit)
            {
                // Editing filters site equipment by type, sorts it by Type and takes the item at
                // model.Index. The index must follow that same ordering. For example, with three
                // items of the card's type, Index 1 picks the second after sorting, and an index
                // of 3 throws.
                selectedSiteEquipment = ReportData.SiteEquipments.Where(x => x.EquipmentTypeId == model.EquipmentTypeId).OrderBy(x => x.Type).ToArray()[model.Index];
            }

            await Shell.Current.GoToAsync("ReportSiteEquipmentPage",
                parameters:
                CreateNavParameters(
                    new ReportSiteEquipmentViewModel(_jsonService, _validationService)
                    {
                        TitleViewTitle = model.Title,
                        IsEdit = model.IsEdit,
                        SiteEquipmentOptions = ReportData.SiteEquipmentOptions.FirstOrDefault(x => x.EquipmentTypeId == model.EquipmentTypeId)!,
                        SelectedItem = model.IsEdit ? selectedSiteEquipment! : new SiteEquipmentViewModel { EquipmentTypeId = model.EquipmentTypeId }
                    })
                );
        }
    });

    public ICommand ResubmitVerifiedReportCommand => new Command<SiteEquipmentButtonModel>(async model =>
    {
    });

    #endregion Commands

    #region From Property Name

    private void FromPropertyNameSetGroupVisibility(string propertyName)
    {
        // The validation service resolves the name, which may be a nested path, to the owning
        // object and its property. When nothing resolves, propInfo is null and the toggle does
        // nothing.
        var (obj, propInfo) = _validationService.GetCurrentObjectAndPropertyInfo(propertyName, this);

        // The value is read as a nullable bool and negated, so true becomes false and false
        // becomes true.
        propInfo?.SetValue(obj, !(bool?)propInfo?.GetValue(obj));
    }

    private void FromPropertyNameSetButtonNoYes(string propertyName, string newValue)
    {
        var (obj, propInfo) = _validationService.GetCurrentObjectAndPropertyInfo(propertyName, this);

        // Only the exact yes text writes the yes code; any other value writes the no code.
        propInfo?.SetValue(obj, newValue == Constants.BtnTextYes ? Constants.BtnIntYes : Constants.BtnIntNo);
    }

    #endregion From Property Name
}

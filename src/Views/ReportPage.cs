/*
 * Builds, edits, validates and submits the job report held in ViewModel.ReportData. When a child
 * page returns, its result arrives in the query dictionary, and PreContentBuiltAsync merges it
 * into the report and saves it to file. BuildContentAsync then rebuilds the view only when
 * KeepPageContents is false. Messenger handlers registered in OnNavigatedTo send menu, submit and
 * media-add messages into the save/exit, validation-and-review and photo/video capture paths, and
 * OnNavigatedFrom drops them. The element service's validation list and photo galleries are shared
 * state filled by the template service, and a scroll offset kept in Preferences survives each
 * rebuild of the report view.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

/// <summary>
/// Query dictionaries passed back through navigation reach PreContentBuiltAsync. There, the key
/// name tells which child page returned, and the key "model" alone marks a fresh open of the
/// report.
/// </summary>
public class ReportPage : BasePage<ReportViewModel>, IQueryAttributable
{
    #region Fields

    private readonly IDataService _dataService;
    private readonly IElementService _elementService;
    private readonly IFileService _fileService;
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;
    private readonly ITemplateService _templateService;
    private readonly ITemplateVerifyService _templateVerifyService;
    private readonly IValidationService _validationService;

    /// <summary>
    /// Single-item style class lists assigned to built views; the gallery thumbnails created in
    /// UpdatePhotoGalleryAsync use CLASS_ImageInFlexbox.
    /// </summary>
    private static readonly string[] CLASS_ImageInFlexbox = ["ImageInFlexbox"];
    private static readonly string[] CLASS_Entry = ["Entry"];
    private static readonly string[] CLASS_Question = ["Question"];
    private static readonly string[] CLASS_Signature = ["Signature"];
    private static readonly string[] CLASS_SignatureClear = ["SignatureClear"];
    private static readonly string[] CLASS_Submit = ["Submit"];

    #endregion Fields
    #region Constructors

    public ReportPage(IDataService dataService, IElementService elementService, IFileService fileService,
        IJsonService jsonService, IRestService restService, ITemplateService templateService,
        ITemplateVerifyService templateVerifyService, IThemeService themeService, IValidationService validationService) : base(themeService)
    {
        _dataService = dataService;
        _elementService = elementService;
        _fileService = fileService;
        _jsonService = jsonService;
        _restService = restService;
        _templateService = templateService;
        _templateVerifyService = templateVerifyService;
        _validationService = validationService;

        // Set at construction so any element the element service builds before the first
        // LoadReportAsync already registers into the report's validation list.
        _elementService.ValidationListType = EnumValidationListTypes.Report;
    }

    #endregion Constructors
    #region Overrides

    /// <summary>
    /// Handles a fresh open, or a child page's result, before the content is built.
    /// KeepPageContents starts true for every return, so the current view survives, and only the
    /// picker branch can set it back to false to force a rebuild.
    /// </summary>
    protected override async Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        // Example: a query of {"model": vm} is primary and clears the page. {"PickerPage": pvm} is
        // not primary and keeps the built view.
        bool isPrimaryRequest = (query.Count == 1 && query.ContainsKey("model"));
        ViewModel.KeepPageContents = !isPrimaryRequest;

        if (isPrimaryRequest)
        {
            // The old report view is removed before the site fetch, so the status message is shown
            // instead of the previous contents while the request runs.
            await RemoveContentAsync();
            ViewModel.StatusMessage = txtFetchingSiteDetails;

            // Setting up drop down options for equipement for the report based on the CSO site
            await Task.Run(async () =>
            {
                try
                {
                    // The URL is the API prefix with the CSO number appended; for CSO 12345 it
                    // becomes "SiteEquipment/GetOptionsByCso/12345".
                    HttpResponseMessage? SiteEquipmentResponse = await _restService.GetResponseAsync($"{API_SiteEquipmentGetOptions}{ViewModel.ReportData.CsoNumber}", true);
                    if (SiteEquipmentResponse.IsSuccessStatusCode)
                    {
                        string json_str = await SiteEquipmentResponse.Content.ReadAsStringAsync();
                        // A body of two characters or fewer, such as "[]" (length 2) or an empty
                        // string, leaves the existing SiteEquipmentOptions untouched.
                        if (json_str.Length > 2)
                        {
                            ViewModel.ReportData.SiteEquipmentOptions = _jsonService.TryDeserializeArray<SiteEquipmentOptionModel>(json_str);
                        }
                    }
                }
                catch
                {
                }
            }); // end of Setting up equipment

            ViewModel.StatusMessage = txtLoadingReport;
        }

        // The branches are chained with else-if, so only the first matching key in this order is
        // handled even if several are present.
        if (query.TryGetValue("PickerPage", out object? pickerPage))
        {
            PickerViewModel? model = pickerPage as PickerViewModel;
            if (model != null)
            {
                // The picker's selections are written into the report fields first, so the save
                // below persists them whether or not the view is rebuilt.
                ProcessPickerClosing(model);

                // The view is rebuilt when the equipment type changed or nothing at all is
                // selected. Any other picker with a selection keeps the current view. Rebuilding
                // saves the scroll offset, removes the view and lets BuildContentAsync reload it.
                if (model.PickerType == EnumPickerTypes.EquipmentType
                    ||
                    !model.PassedItems.Any(x => x.Selected == true))
                {
                    await SaveScrollPositionAndRemoveScrollViewAsync();
                    // need to show report contents again
                    ViewModel.KeepPageContents = false;

                    // The save runs off the UI thread; because KeepPageContents is now false,
                    // BuildContentAsync calls LoadReportAsync, which restores the saved scroll
                    // offset.
                    await Task.Run(async () =>
                    {
                        await SaveReportAsync();
                    });
                }
            }
        } // end of PickerPage
        else if (query.TryGetValue("ReportSignaturePage", out object? reportSignaturePage))
        {
            ReportSignatureViewModel? signModel = reportSignaturePage as ReportSignatureViewModel;
            if (signModel != null)
            {
                // The signature entry is updated before saving, so the new file name and stroke
                // data are on disk before any submit below.
                UpdateSignature(signModel.MediaItem);

                await Task.Run(async () =>
                {
                    await SaveReportAsync();
                });

                // A signature flagged as verified submits the report straight away, after the save
                // has completed.
                if (signModel.IsVerifiedSignature) await SubmitVerifiedReportAsync();
            }
        } // end of ReportSignaturePage
        else if (query.TryGetValue("MediaChangerPage", out object? mediaChangerPage))
        {
            MediaChangerViewModel? model = mediaChangerPage as MediaChangerViewModel;
            // A Nothing action, such as a cancel, skips all media processing and no status popup
            // is shown.
            if (model != null && model.ChangerAction != EnumMediaChangerActions.Nothing)
                await MediaProcessChangerActionAsync(model);
        } // end of MediaChangerPage
        else if (query.TryGetValue("ReportVanStockUsagePage", out object? reportVanStockUsagePage))
        {
            ReportVanStockUsageViewModel? reportVanStockUsageModel = reportVanStockUsagePage as ReportVanStockUsageViewModel;
            if (reportVanStockUsageModel != null)
            {
                // The child page's van stock data replaces the report's wholesale rather than
                // being merged.
                ViewModel.ReportData.VanStockData = reportVanStockUsageModel.VanStockData;

                // If there was data but the count is all zero, then vanstock wasn't used
                if (reportVanStockUsageModel.VanStockData.EquipmentList.All(x => x.Quantity == 0))
                    ViewModel.ReportData.HasVanStockBeenUsed = Constants.BtnIntNo;

                await Task.Run(async () =>
                {
                    await SaveReportAsync();
                });
            }
        } // end of ReportVanStockUsagePage
        else if (query.TryGetValue("ReportSiteEquipmentPage", out object? reportSiteEquipmentPage))
        {
            ReportSiteEquipmentViewModel? siteEqtModel = reportSiteEquipmentPage as ReportSiteEquipmentViewModel;
            if (siteEqtModel != null)
            {
                // With RefreshReport false the report is neither changed nor saved.
                if (siteEqtModel.RefreshReport)
                {
                    await Task.Run(async () =>
                    {
                        // An Id of -1 removes the returned item from the list. A returned item
                        // that is not an edit is appended. An edit adds nothing and is only saved.
                        if (siteEqtModel.SelectedItem.Id == -1)
                        {
                            ViewModel.ReportData.SiteEquipments.Remove(siteEqtModel.SelectedItem);
                        }
                        else if (!siteEqtModel.IsEdit)
                        {
                            ViewModel.ReportData.SiteEquipments.Add(siteEqtModel.SelectedItem);
                        }
                        await SaveReportAsync();
                    });

                    // Need to update list so clear it and rebuild that section; the cleared views'
                    // validations leave the list with them
                    var cleared = ViewModel.StackSiteEquipment.GetVisualTreeDescendants();
                    // The descendants are gathered before Children.Clear, because after clearing
                    // the section's views could no longer be matched against each validation's
                    // View.
                    _elementService.ValidationListReport.Validations.RemoveAll(x => cleared.Contains(x.View));
                    ViewModel.StackSiteEquipment.Children.Clear();
                    // The type is set back to Report before the section is recreated, so the new
                    // equipment fields register into the report's validation list and not the list
                    // of another page sharing this service.
                    _elementService.ValidationListType = EnumValidationListTypes.Report;
                    _templateService.CreateSiteEquipmentSection(ViewModel);
                }
            }
        } // end of ReportSiteEquipmentPage
        else if (query.TryGetValue("ReportBraberaInspectionPage", out object? braberaInspectionPage))
        {
            ReportBraberaInspectionViewModel? tillModel = braberaInspectionPage as ReportBraberaInspectionViewModel;
            if (tillModel != null)
            {
                await Task.Run(async () =>
                {
                    // The inspection list is rebuilt from scratch, and the scanner-gun photos are
                    // removed before AddRange, so a second return from the inspection page does
                    // not double them.
                    ViewModel.ReportData.BraberaInspection = [];
                    ViewModel.ReportData.MediaList.RemoveAll(x => x.MediaType == EnumReportMediaTypes.PhotoBraberaScannerGun); // others get added below
                    ViewModel.ReportData.MediaList.AddRange(tillModel.MediaList);

                    // Each row maps to a BraberaModel; DeactivationTestPassed is true only when
                    // the row's int equals BtnIntYes, so any other value, including unset, becomes
                    // false.
                    for (int i = 0; i < tillModel.List.Count; i++)
                        ViewModel.ReportData.BraberaInspection.Add(new BraberaModel
                        {
                            DeactivationTestPassed = tillModel.List[i].DeactivationTestPassedInt == Constants.BtnIntYes,
                            TillNumber = tillModel.List[i].TillNumber,
                            Filename = tillModel.List[i].FilenameSource,
                            Thumbnail = tillModel.List[i].ThumbnailSource,
                        });

                    // The stored count is taken after the rebuild, so it matches the new list
                    // exactly.
                    ViewModel.ReportData.Brabera_ListCount = ViewModel.ReportData.BraberaInspection.Count;
                    await SaveReportAsync();
                });
            }
        } // end of ReportBraberaInspectionPage
    } // END of PreContentBuiltAsync

    /// <summary>
    /// Runs after PreContentBuiltAsync. The report view is rebuilt only when a fresh open or the
    /// picker branch cleared KeepPageContents.
    /// </summary>
    protected override async Task BuildContentAsync()
    {
        await UpdateStatusPopupForDismisalAsync(string.Empty);

        if (!ViewModel.KeepPageContents)
        {
            await LoadReportAsync();
        }
    }

    #endregion Overrides
    #region Methods

    //=====================================================================
    // LOAD REPORT
    //=====================================================================
    const string txtValidating = "Validating...";
    /// <summary>
    /// Texts shown in the status popup while long steps run, and labels for the verify button.
    /// </summary>
    const string txtProcessing = "Processing...";
    const string txtLoadingReport = "Loading Report...";
    const string txtSaving = "Saving...";
    const string txtExiting = "Exiting...";
    const string txtProcessingMedia = "Processing Media...";
    const string txtFetchingSiteDetails = "Fetching Site Details...";

    const string txtReportSaved = "Report saved";
    const string txtReportVerifiedText = "Request Customer Review of Report & Signature";
    const string txtReportNotVerifiedText = "Verify Report";

    /// <summary>
    /// Prefix of the site-equipment options request; the CSO number is appended in
    /// PreContentBuiltAsync.
    /// </summary>
    const string API_SiteEquipmentGetOptions = "SiteEquipment/GetOptionsByCso/";
    const string ERROR_Save = "Unable to Save Report.";
    const string ERROR_MediaGeneric = "Unable to save media, please try again or select a different media item.";
    const string ERROR_VideoSize = "Video file is over 10 MB, please select/record a shorter video.";
    const string FILE_ThumbnailStart = "th_";
    const string FILEExt_JPG = ".jpg";
    const string STRING_NothingSigned = "No signature detected";
    const string FORMAT_DateTimeJobDuration = "ddd, d MMM HH:mm";
    /// <summary>
    /// Limit checked in GetVideoPickerAsync after dividing bytes by CONVERT_ByteToMb. For example,
    /// 11,534,336 bytes is exactly 11.0 MB, which fails the strict less-than test.
    /// </summary>
    const int MAX_FileSizeMb = 11;
    /// <summary>
    /// Longest-side limits passed to Downsize: 1000 for the stored photo and 200 for its thumbnail.
    /// </summary>
    const int PHOTO_NormalSize = 1000;
    const int PHOTO_ThumbSize = 200;
    const int VIDEO_ThumbSize = 300;
    /// <summary>
    /// Bytes per megabyte, 1024 × 1024.
    /// </summary>
    const float CONVERT_ByteToMb = 1048576F;

    /// <summary>
    /// All three are replaced by the template service's LoadReport. ValidationList feeds
    /// CheckRegularValidation on submit, SpecialValidations drives the extra submit checks, and
    /// PhotoGalleries lets UpdatePhotoGalleryAsync find a gallery by media type and index.
    /// </summary>
    private RegularValidationReportModel ValidationList = new();
    private List<SpecialValidationModel> SpecialValidations = [];
    private List<PhotoGalleryModel> PhotoGalleries = [];

    /// <summary>
    /// Rebuilds the editable report view from ViewModel through the template service, shows it,
    /// releases the busy flag and restores any saved scroll offset.
    /// </summary>
    private async Task LoadReportAsync()
    {
        await ShowStatusAsync(txtLoadingReport, false);

        // The element service is shared with other pages, so the report's fields must be sent to
        // the report's validation list each time it is built.
        _elementService.ValidationListType = EnumValidationListTypes.Report;

        // A verified report that is not a JobLog shows the customer-review label. A JobLog, or any
        // unverified report, shows "Verify Report".
        ViewModel.ReportData.ReportVerifiedText = (ViewModel.ReportData.ReportVerified)
            ? (ViewModel.ReportData.ReportType != EnumReportTypes.JobLog ? txtReportVerifiedText : txtReportNotVerifiedText)
            : txtReportNotVerifiedText;

        // The element service's lists are cleared before the build fills them again, so fields of
        // an earlier build, or of an earlier instance of this page, cannot linger.
        _elementService.ValidationListReport.Validations.Clear();
        SpecialValidations.Clear();
        _elementService.PhotoGalleries.Clear();

        (ViewModel.ReportScrollView,
            ValidationList,
            SpecialValidations,
            PhotoGalleries) = _templateService.LoadReport(ViewModel);

        // The scroll view returned by LoadReport is stored on the view model, so submit, review
        // and scroll restore all work on this same instance.
        await AddContentAsync(ViewModel.ReportScrollView);

        // Busy is released once the view is in place, so messenger handlers and media taps are
        // accepted again.
        BusyHelper.IsNotBusyNow();

        // restore the last scroll position
        if (Preferences.Get(Constants.PREF_ScrollViewScrollPositionY, 0d) != 0d)
        {
            // A saved offset of 0 counts as none. After restoring, the preference is reset to 0,
            // so a later plain load starts at the top.
            await Task.Delay(200);
            await ViewModel.ReportScrollView.ScrollToAsync(0, Preferences.Get(Constants.PREF_ScrollViewScrollPositionY, 0d), false);
            Preferences.Set(Constants.PREF_ScrollViewScrollPositionY, 0d);
        }

        await UpdateStatusPopupForDismisalAsync(string.Empty);
    } // end of LoadReport

    //=====================================================================
    // PICKER
    //=====================================================================

    internal void ProcessPickerClosing(PickerViewModel model)
    {
        // Only the first item with free text is treated as the "other" entry.
        PickerItemViewModel? FoundItem; // for "other" picker list, pull out text

        // The text is rebuilt from TextOther each time, so repeated closings stay stable; for
        // example, TextOther "Leak" gives Text "(Leak)", not "((Leak))".
        if ((FoundItem = model.PassedItems.Where(x => x.TextOther.Length > 0).FirstOrDefault()) != null)
        {
            FoundItem.Text = $"({FoundItem.TextOther})";
        }

        // Selected items and the "other" item are joined in list order. For example, selected
        // "Alarm" and "Gate" plus other "Leak" give "Alarm, Gate, (Leak)". An empty selection
        // gives an empty string.
        string pickerTextResult = string.Join(", ", model.PassedItems.Where(x => x.Selected == true || x.TextOther.Length > 0).Select(x => x.Text));

        // now update any bindings
        switch (model.PickerType)
        {
            // The item list is stored beside the joined text for each picker type.
            case EnumPickerTypes.ScopeOfWorks:
                ViewModel.ReportData.ScopeOfWorks_Items = model.PassedItems;
                ViewModel.ReportData.ScopeOfWorks = pickerTextResult;
                break;
            case EnumPickerTypes.SystemConfiguration:
                // JobDetailsIndex picks the job-detail row, so an index outside JobDetails throws
                // here.
                ViewModel.ReportData.JobDetails[model.JobDetailsIndex].SystemConfiguration_Items = model.PassedItems;
                ViewModel.ReportData.JobDetails[model.JobDetailsIndex].SystemConfiguration = pickerTextResult;
                break;
            case EnumPickerTypes.WorksFaultReported:
                ViewModel.ReportData.JobDetails[model.JobDetailsIndex].Works_FaultReported_Items = model.PassedItems;
                ViewModel.ReportData.JobDetails[model.JobDetailsIndex].Works_FaultReported = pickerTextResult;
                break;
            case EnumPickerTypes.WorksJobStatus:
                ViewModel.ReportData.Work_JobStatus_Items = model.PassedItems;
                ViewModel.ReportData.Work_JobStatus = pickerTextResult;
                break;
            case EnumPickerTypes.EquipmentType:
                ViewModel.ReportData.EquipmentType_Items = model.PassedItems;
                ViewModel.ReportData.EquipmentType = pickerTextResult;
                break;
            default:
                // An unhandled picker type throws, and the exception propagates out of
                // PreContentBuiltAsync.
                throw new NotImplementedException();
        }
    } // end of ProcessPickerClosing

    //=====================================================================
    // SUBMIT
    //=====================================================================

    private static void ResetViewValidation(View view)
    {
        // Only a view coloured LightPink goes back to White; any other background is left as it
        // is.
        if (view.BackgroundColor == Colors.LightPink)
        {
            view.BackgroundColor = Colors.White;
        }
    }

    /// <summary>
    /// Validates and saves the report off the UI thread. If every check passes, the editable view
    /// is replaced with the read-only review view built by the verify service. The submit type
    /// decides whether an instruction status stays on screen.
    /// </summary>
    internal async Task OnSubmitClickedAsync(string? submitType)
    {
        if (!BusyHelper.IsBusy()) // this becomes false when method closes
        {
            await ShowStatusAsync(txtValidating, false);

            // DateOfEventsStart is rebuilt from the date picker's date plus the time picker's
            // time. For example, 3 Mar 00:00 plus 08:30 gives 3 Mar 08:30, and it is set before
            // the save.
            bool reviewReport = await Task.Run(async () =>
            {
                // Update report dates first
                ViewModel.ReportData.DateOfEventsStart = ViewModel.ReportData.PickerDateStart.Date + ViewModel.ReportData.PickerTimeStart;

                // When the save fails, no checks run and showReview stays false, so the review is
                // never shown.
                bool success = await SaveReportAsync();
                bool showReview = false;

                if (success)
                {
                    // Every group and each job-detail section is made visible before the checks,
                    // and the RMA group too when RMA_Collections is true.
                    bool allValid = true;
                    ViewModel.ReportData.GroupResolutionVisibility
                        = ViewModel.ReportData.GroupSiteEquipmentVisibility
                        = ViewModel.ReportData.GroupMediaVisibility
                        = ViewModel.ReportData.GroupCustomerVisibility = allValid;

                    for (int i = 0; i < ViewModel.ReportData.JobDetails.Count; i++) ViewModel.ReportData.JobDetails[i].SectionVisible = allValid;
                    if (ViewModel.ReportData.RMA_Collections == true) ViewModel.ReportData.GroupRmaVisibility = allValid;

                    // default to previous EndDate
                    if (!ViewModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.SignatureCustomer)) ViewModel.ReportData.DateOfEventsEnd = DateTime.Now;

                    // Validation: Is job duration right? between 1 min and 12 hours
                    if (allValid && SpecialValidations.Any(x => x.SpecialValidation == EnumSpecialValidations.JobDuration))
                    {
                        // The end time is set to now only when no customer signature exists, so a
                        // signed report keeps its stored end. A negative span shows the
                        // before-start warning. An over-limit span shows the 12-hour warning.
                        // Neither warning clears allValid, so submission continues.
                        double totalMinutes = (ViewModel.ReportData.DateOfEventsEnd - ViewModel.ReportData.DateOfEventsStart).TotalMinutes;
                        if (totalMinutes > Constants.TwelveHoursInMinutes || totalMinutes < 1)
                        {
                            CallDisplayAlertFromMainThread("Validation Warning",
                                $"{(totalMinutes < 1 ? "Can't end a job before it started." : "Job duration is over 12 hours, please check job start time.")}\n{ViewModel.ReportData.DateOfEventsStart:dd MMM HH:mm} to {ViewModel.ReportData.DateOfEventsEnd:dd MMM HH:mm}"
                                , "Ok");
                        }
                    }

                    // Validate Equipment
                    if (allValid && SpecialValidations.Any(x => x.SpecialValidation == EnumSpecialValidations.SiteEquipment))
                    {
                        // The check fails only when neither Antenna nor Deactivation equipment is
                        // present; either one alone passes.
                        if (!ViewModel.ReportData.SiteEquipments.Any(x => x.EquipmentTypeId == EnumSiteEquipmentType.Antenna))
                        {
                            if (!ViewModel.ReportData.SiteEquipments.Any(x => x.EquipmentTypeId == EnumSiteEquipmentType.Deactivation))
                            {

                                CallDisplayAlertFromMainThread("Validation Error", "Site Equipement information is missing", "Ok");

                                // The scroll to the equipment section is sent to the main thread
                                // because this code runs inside Task.Run.
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await ViewModel.ReportScrollView.ScrollToAsync(ViewModel.StackSiteEquipment, ScrollToPosition.Center, true);
                                });

                                allValid = false;
                            }
                        }
                    }

                    // Validate Media
                    if (allValid && ViewModel.ReportData.ReportType == EnumReportTypes.Garderen)
                    {
                        bool SiteLogBookPictureTaken = ViewModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.PhotoGarderenForm);
                        // A Garderen report needs a maintenance form photo or a written reason; an
                        // empty reason with no photo fails.
                        if (!SiteLogBookPictureTaken && ViewModel.ReportData.Garderen_FormReason == string.Empty)
                        {
                            // First throws if no GarderenMaintenanceForm special validation was
                            // registered by the template. The helper always returns false, which
                            // clears allValid.
                            allValid = await SetSpecialValidationAsFailedAsync(SpecialValidations.First(x
                                => x.SpecialValidation == EnumSpecialValidations.GarderenMaintenanceForm).View,
                                "A photo of the Garderen Maintenance Form is Required, if it can not be added to this report, indicate a reason.");
                        }
                    }

                    // Validate rest of the report fields
                    if (allValid && !_validationService.CheckRegularValidation(ValidationList.Validations, ViewModel))
                    {
                        // Regular field validation runs only after the special checks pass. When
                        // it fails, showReview stays false and the report stays editable.
                        CallDisplayAlertFromMainThread("Validation Error", "Some items are missing, please see items marked in red.", "Ok");
                    }
                    // Review Report
                    else if (allValid)
                    {
                        // Allow submission without signature
                        if (!ViewModel.ReportData.ReportVerified)
                        {
                            // The first passing submit marks the report verified, updates the
                            // label and saves. A report that is already verified goes straight to
                            // review.
                            ViewModel.ReportData.ReportVerified = true;
                            ViewModel.ReportData.ReportVerifiedText = ViewModel.ReportData.ReportType != EnumReportTypes.JobLog ? txtReportVerifiedText : txtReportNotVerifiedText;
                            await SaveReportAsync();
                            showReview = true;
                        }
                        else
                            showReview = true;
                    }
                }
                return showReview;
            });

            // The status popup is cleared at the end unless a Normal submit leaves its signing
            // instruction showing.
            bool clearStatus = true;
            // Done with validations, reload report as read-only and verify.
            if (reviewReport)
            {
                await ShowStatusAsync("Loading Review...", false);

                // The editable view's offset is saved so that LeaveRequestedWithoutSavingAsync,
                // which reloads through LoadReportAsync, returns the user to the same place.
                Preferences.Set(Constants.PREF_ScrollViewScrollPositionY, ViewModel.ReportScrollView.ScrollY);
                ViewModel.TitleViewMenuIconVisible = false;
                await MainThread.InvokeOnMainThreadAsync(RemoveContentAsync);

                // The review view replaces ReportScrollView, so later scrolls and saved offsets
                // during review refer to the read-only view.
                ViewModel.ReportScrollView = _templateVerifyService.LoadReport(ViewModel);
                await MainThread.InvokeOnMainThreadAsync(() => AddContentAsync(ViewModel.ReportScrollView));

                ViewModel.TitleViewTitle = "Worksheet Review";
                ViewModel.RequiresBackArrow = true;

                // A Normal submit keeps a persistent instruction and shows an alert. An Unskilled
                // submit, or any other value, clears the status.
                if (submitType == EnumSubmitReportTypes.Normal)
                {
                    await ShowStatusAsync("For customer, scroll up/down to review report before signing", true);
                    clearStatus = false;
                    CallDisplayAlertFromMainThread("Report Preview (Validated) - ", "Obtain the store manager's signature at the bottom of the page to finalize and submit the report. Otherwise, tab the back arrow to edit report.", "Ok");
                }
                else if (submitType == EnumSubmitReportTypes.Unskilled)
                {
                    clearStatus = true;
                }
            }

            // Busy is released on every path through a submit, including a failed save or failed
            // validation.
            BusyHelper.IsNotBusyNow();
            if (clearStatus)
            {
                await UpdateStatusPopupForDismisalAsync(string.Empty);
            }
        } // END of busyhelper check
    } // END of submit

    /// <summary>
    /// Marks the view as failed, alerts, and centres the view on screen. The constant false return
    /// lets callers assign the result straight to allValid.
    /// </summary>
    private async Task<bool> SetSpecialValidationAsFailedAsync(View view, string text)
    {
        _validationService.ApplyFailedValidationOnView(view, string.Empty);

        CallDisplayAlertFromMainThread("Validation Error", text, "Ok");
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await ViewModel.ReportScrollView.ScrollToAsync(view, ScrollToPosition.Center, true);
        });
        return false;
    } // end of SetSpecialValidationAsFailed

    //=====================================================================
    // MEDIA
    //=====================================================================

    private void UpdateSignature(MediaItemViewModel model)
    {
        // A path that fails CheckPath gives an empty file name and empty stroke data, so a missing
        // file is stored as no signature.
        string filename = (_fileService.CheckPath(model.Filename)) ? model.Filename : string.Empty;

        // Only an existing entry of the same media type is updated; with no such entry nothing is
        // added.
        MediaItemViewModel? foundItem = ViewModel.ReportData.MediaList.FirstOrDefault(x => x.MediaType == model.MediaType);
        if (foundItem != null)
        {
            int index = ViewModel.ReportData.MediaList.IndexOf(foundItem);

            if (index > -1)
            {
                ViewModel.ReportData.MediaList[index].Filename = filename;
                ViewModel.ReportData.MediaList[index].JsonLines = (filename.Length > 0) ? model.JsonLines : string.Empty;
            }
        }
    }

    /// <summary>
    /// Adds one photo or video of the given type and index after checking the per-type limit, then
    /// rebuilds that gallery and saves.
    /// </summary>
    private async Task MediaAddTappedAsync(MediaItemViewModel mediaItem)
    {
        if (!BusyHelper.IsBusy())
        {
            // Items are counted per type and index. For example, with PhotoJob allowing 8, a ninth
            // add for the same index is refused.
            int totalMediaCountForType = ViewModel.ReportData.MediaList.Count(x => x.MediaType == mediaItem.MediaType && x.MediaIndex == mediaItem.MediaIndex);
            if (totalMediaCountForType < GetMaxPhotoCountAllowed(mediaItem.MediaType))
            {
                // A photo gets a random JPG name up front. A video's name stays empty until
                // GetVideoPickerAsync derives it from the picked file. The thumbnail is always a
                // random JPG.
                mediaItem.Filename = (mediaItem.MediaType != EnumReportMediaTypes.Video)
                    ? _fileService.GetRandomFilename(ViewModel.ReportData.CsoNumber, EnumFileTypes.Jpg)
                    : string.Empty;

                mediaItem.FilenameThumb = _fileService.GetRandomFilename(ViewModel.ReportData.CsoNumber, EnumFileTypes.Jpg);

                if (mediaItem.MediaType != EnumReportMediaTypes.Video)
                    await GetPhotoPickerAsync(mediaItem);
                else
                    await GetVideoPickerAsync(mediaItem);

                // The gallery is refreshed and saved even when the picker was cancelled, and this
                // is also where busy is released.
                await UpdatePhotoGalleryAsync(mediaItem.MediaType, mediaItem.MediaIndex);
            }
            else
            {
                CallDisplayAlertFromMainThread("Error", "Maximum number of media items reached.", "Ok");
                // Busy is released here because the limit branch skips UpdatePhotoGalleryAsync,
                // which would otherwise release it.
                BusyHelper.IsNotBusyNow();
            }
        }
    } // end of add tapped

    // add, change, delete
    private async Task MediaProcessChangerActionAsync(MediaChangerViewModel model)
    {
        // Removes or replaces one media item after the media changer page returns, then refreshes
        // that item's gallery.
        await ShowStatusAsync(txtProcessingMedia, false);

        if (model.ChangerAction == EnumMediaChangerActions.Remove) // delete media
        {
            await Task.Run(() => DeleteMedia(model.MediaItem));
        }
        else if (model.ChangerAction == EnumMediaChangerActions.Change) // change/replace media (delete old, add new)
        {
            // The replacement copies the original's type, index, source and border but gets fresh
            // file names, so the original's files stay in place until the new capture succeeds.
            MediaItemViewModel newMediaItem = new MediaItemViewModel
            {
                Filename = (model.MediaItem.MediaType != EnumReportMediaTypes.Video)
                    ? _fileService.GetRandomFilename(ViewModel.ReportData.CsoNumber, EnumFileTypes.Jpg)
                    : string.Empty,
                FilenameThumb = _fileService.GetRandomFilename(ViewModel.ReportData.CsoNumber, EnumFileTypes.Jpg),
                BorderMedia = model.MediaItem.BorderMedia,
                MediaType = model.MediaItem.MediaType,
                MediaIndex = model.MediaItem.MediaIndex,
                MediaSource = model.MediaItem.MediaSource,
            };

            // The pickers delete the original only after the replacement has been stored, so a
            // cancelled or failed pick keeps the old item.
            if (newMediaItem.MediaType != EnumReportMediaTypes.Video)
                await GetPhotoPickerAsync(newMediaItem, model.MediaItem);
            else
                await GetVideoPickerAsync(newMediaItem, model.MediaItem);

            // Also "edit" new item so it switch from Changer to take photo mode; the flag this page
            // holds while it handles the return is released first, or the edit is refused.
            BusyHelper.IsNotBusyImmediately();
            ViewModel.CommandMediaEdit.Execute(newMediaItem);
        }
        // The original's type and index are used, which the replacement shares, so the one gallery
        // covers both.
        await UpdatePhotoGalleryAsync(model.MediaItem.MediaType, model.MediaItem.MediaIndex);
    } // end of media changer action

    /// <summary>
    /// Saves the report, then picks or captures a photo. It writes a resized copy and a thumbnail,
    /// checks both files, and only then adds the item, replacing changingMediaItem when one is
    /// given.
    /// </summary>
    private async Task GetPhotoPickerAsync(MediaItemViewModel mediaItem, MediaItemViewModel? changingMediaItem = null)
    {
        await ShowStatusAsync(txtProcessingMedia, false);

        // So we can save other info in the report before leaving
        await Task.Run(async () =>
        {
            await SaveReportAsync();
        });

        try
        {
            // Gallery as the source picks an existing photo; any other source opens the camera. A
            // cancel returns null, and nothing is added.
            FileResult? photo = (mediaItem.MediaSource == EnumMediaSources.Gallery)
                ? await MediaPicker.Default.PickPhotoAsync()
                : await MediaPicker.Default.CapturePhotoAsync();

            await Task.Run(async () =>
            {
                if (photo != null) // has selected a photo
                {
                    using Stream sourceStream = await photo.OpenReadAsync();
                    // When the stream can't be decoded the image is null, and nothing is added and
                    // no error is shown.
                    Microsoft.Maui.Graphics.IImage? image = PlatformImage.FromStream(sourceStream);
                    if (image != null)
                    {
                        // Downsize image first
                        using Microsoft.Maui.Graphics.IImage tempImage = image.Downsize(PHOTO_NormalSize, false);
                        using Microsoft.Maui.Graphics.IImage thumbImage = image.Downsize(PHOTO_ThumbSize, true);

                        // The main image is saved at quality 0.9 and the thumbnail at 0.8, both as
                        // JPEG.
                        await _fileService.SaveImageAsync(tempImage, mediaItem.Filename, ImageFormat.Jpeg, 0.9f);
                        await _fileService.SaveImageAsync(thumbImage, mediaItem.FilenameThumb, ImageFormat.Jpeg, 0.8f);

                        // final check
                        if (!_fileService.CheckFile(mediaItem.Filename)
                            || !_fileService.CheckFile(mediaItem.FilenameThumb))
                        {
                            // If either file is missing after saving, the item is not added, and
                            // when changing, the original is kept.
                            ShowMediaLoadError();
                            return;
                        }

                        ViewModel.ReportData.MediaList.Add(mediaItem);

                        // if changing, delete original media after successful replacement
                        if (changingMediaItem != null)
                            DeleteMedia(changingMediaItem);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            // The exception's own message is shown in place of the generic media error.
            ShowMediaLoadError(ex.Message);
        }
    } // end of GetPhotoPickerAsync

    /// <summary>
    /// Saves the report, then picks or records a video. It copies the video into local storage,
    /// rejects files at or over MAX_FileSizeMb, extracts a middle-frame thumbnail, and adds the
    /// item only when every step succeeds.
    /// </summary>
    private async Task GetVideoPickerAsync(MediaItemViewModel mediaItem, MediaItemViewModel? changingMediaItem = null)
    {
        await ShowStatusAsync(txtProcessingMedia, false);

        // So we can save other info in the report before leaving
        await Task.Run(async () =>
        {
            await SaveReportAsync();
        });

        // success stays false when nothing was picked or any step fails, so the generic media
        // error shows below in those cases, a cancel included.
        bool success = false;

        try
        {
            FileResult? videoResult = (mediaItem.MediaSource == EnumMediaSources.Gallery)
                    ? await MediaPicker.Default.PickVideoAsync()
                    : await MediaPicker.Default.CaptureVideoAsync();

            await Task.Run(async () =>
            {
                // Save the file into local storage
                if (videoResult != null && !string.IsNullOrEmpty(videoResult.FullPath))
                {
                    // The stored video name is the CSO number and engineer joined to the picked
                    // file's own name, so picking the same file twice for one report produces the
                    // same local path and FileMode.Create overwrites it; a change to the same file
                    // keeps that path when the original is deleted.
                    mediaItem.Filename = $"{ViewModel.ReportData.CsoNumber}_{Preferences.Get(Constants.PREF_EngineerId, 0)}_{Path.GetFileName(videoResult.FullPath)}";
                    // The local path comes from the derived file name, so the copy below writes
                    // into the service's storage and not to the picked file's location.
                    string localPath = _fileService.GetFullPath(mediaItem.Filename);

                    using (Stream sourceStream = await videoResult.OpenReadAsync())
                    using (FileStream outStream = new FileStream(localPath, FileMode.Create))
                    {
                        await sourceStream.CopyToAsync(outStream);
                    }

                    // Example: 5,242,880 bytes divides to 5.0 MB, which passes the limit.
                    double fileSize = new FileInfo(localPath).Length / CONVERT_ByteToMb;

                    if (fileSize < MAX_FileSizeMb)
                    {
                        VideoService videoService = new VideoService();
                        // A duration of 0 or less, or a failed extraction, leaves success false,
                        // and the copied video is deleted. A 30-second video has its thumbnail
                        // taken at 15 seconds.
                        double duration = videoService.GetVideoDuration(localPath);

                        // grab middle frame of video
                        if (duration > 0 &&
                            videoService.ExtractVideoThumbnail(localPath, (duration / 2), _fileService.GetFullPath(mediaItem.FilenameThumb), VIDEO_ThumbSize))
                        {

                            if (_fileService.CheckFile(mediaItem.FilenameThumb))
                            {
                                // if changing, delete original media after successful replacement
                                if (changingMediaItem != null)
                                {
                                    // When the same file is picked again the paths match, so the
                                    // old item's name is cleared first. DeleteMedia then removes
                                    // only its list entry and thumbnail, not the video just
                                    // written.
                                    if (changingMediaItem.Filename == mediaItem.Filename) changingMediaItem.Filename = string.Empty;
                                    DeleteMedia(changingMediaItem);
                                }

                                ViewModel.ReportData.MediaList.Add(mediaItem);
                                success = true;
                            }
                        }
                    }
                    else
                    {
                        // success is set true here only to stop the generic media error showing on
                        // top of the size message, so the oversized copy is deleted here.
                        success = true;
                        DeleteMedia(mediaItem);
                        CallDisplayAlertFromMainThread("Error", ERROR_VideoSize, "Ok");
                    }

                    // Any failure after the copy removes the local files and the list entry.
                    if (!success) DeleteMedia(mediaItem); 
                }
            });
        }
        catch
        {
        }

        if (!success) ShowMediaLoadError();
        await UpdateStatusPopupForDismisalAsync(string.Empty);
    } // end of GetVideoPickerAsync

    /// <summary>
    /// Removes the list entry first, then both files.
    /// </summary>
    private void DeleteMedia(MediaItemViewModel mediaItem)
    {
        ViewModel.ReportData.MediaList.Remove(mediaItem);

        _fileService.DeleteFilename(mediaItem.Filename);
        _fileService.DeleteFilename(mediaItem.FilenameThumb);
    }

    /// <summary>
    /// A null message falls back to the generic media error text.
    /// </summary>
    private void ShowMediaLoadError(string? ex = null)
    {
        CallDisplayAlertFromMainThread("Error", ex ?? ERROR_MediaGeneric, "Ok");
    }

    /// <summary>
    /// Replaces the gallery's FlexLayout for one media type and index with fresh thumbnails, then
    /// saves. It runs after adds, changes and cancelled picks alike.
    /// </summary>
    private async Task UpdatePhotoGalleryAsync(int mediaType, int mediaIndex)
    {
        MediaItemViewModel[] mediaItems = ViewModel.ReportData.MediaList.Where(x => x.MediaType == mediaType && x.MediaIndex == mediaIndex).ToArray();
        PhotoGalleryModel? model = PhotoGalleries.FirstOrDefault(x => x.MediaType == mediaType && x.MediaIndex == mediaIndex);

        if (model != null)
        {
            var parent = (VerticalStackLayout)model.FlexLayout.Parent;
            // The gallery's FlexLayout must sit at index 2 of a VerticalStackLayout parent; the
            // cast throws otherwise. The old layout is removed there and the new one is appended
            // at the end.
            parent.RemoveAt(2);

            model.FlexLayout = new FlexLayout
            {
                StyleClass = new List<string>() { "ButtonMedia", },
            };

            for (int i = 0; i < mediaItems.Length; i++)
            {
                // Each thumbnail's tap sends its own media item to CommandMediaEdit.
                model.FlexLayout.Add(new Image
                {
                    StyleClass = CLASS_ImageInFlexbox,
                    Source = _fileService.GetFullPath(mediaItems[i].FilenameThumb),
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = ViewModel.CommandMediaEdit,
                            CommandParameter = mediaItems[i],
                        },
                    },
                });
            }
            parent.Add(model.FlexLayout);
        }

        await Task.Run(async () =>
        {
            await SaveReportAsync();
        });

        await UpdateStatusPopupForDismisalAsync(string.Empty);

        BusyHelper.IsNotBusyNow(); // needed if you picked and then canceled
    } // end of UpdatePhotoGalleryAsync

    /// <summary>
    /// A type not listed allows 1 item. Unknown allows 0, so the limit check in MediaAddTappedAsync
    /// always refuses it.
    /// </summary>
    private static int GetMaxPhotoCountAllowed(int mediaType) => mediaType switch
    {
        EnumReportMediaTypes.PhotoAsbestos => 1,
        EnumReportMediaTypes.PhotoJob => 8,
        EnumReportMediaTypes.PhotoSystemSetting => 4,
        EnumReportMediaTypes.Unknown => 0,
        EnumReportMediaTypes.NedapFirmwareUpdates => 2,
        _ => 1,
    };

    //=====================================================================
    // SAVE REPORT
    //=====================================================================

    private async Task<bool> SaveReportAsync(bool showStatus = false)
    {
        if (showStatus)
        {
            await ShowStatusAsync(txtSaving, false);
        }

        bool success = true;
        // On failure the error alert and status dismissal happen here, so callers only need the
        // returned flag.
        if (!_dataService.SaveReportCsoFile(ViewModel.ReportData) || !_dataService.AddReportToCsoAppList(ViewModel.ReportData))
        {
            success = false;
            CallDisplayAlertFromMainThread("Error", ERROR_Save, "Ok");
            await UpdateStatusPopupForDismisalAsync(string.Empty);
        }
        else if (showStatus)
        {
            await UpdateStatusPopupForDismisalWithTimerAsync(txtReportSaved);
        }

        return success;
    } // end of SaveReportAsync

    private async Task SaveScrollPositionAndRemoveScrollViewAsync()
    {
        // The offset saved here is restored and reset by the next LoadReportAsync.
        Preferences.Set(Constants.PREF_ScrollViewScrollPositionY, ViewModel.ReportScrollView.ScrollY);

        await RemoveContentAsync();
    } // end of SaveScrollPositionAndRemoveScrollViewAsync

    //=====================================================================
    // EVENTS
    //=====================================================================

    // Subscribe to toggling menu and submit button clicked
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // StrongReferenceMessenger throws if the same recipient registers twice for one message
        // type, so each handler is registered only when absent. Registrations are removed in
        // OnNavigatedFrom.
        if (!StrongReferenceMessenger.Default.IsRegistered<MenuMessage>(this))
        {
            StrongReferenceMessenger.Default.Register<MenuMessage>(this, async (r, m) =>
            {
                // extra safeguard if user clicks on menu options 2x really fast
                // spamming server requests Acknowledge, Picker, etc.
                if (!BusyHelper.IsBusy())
                {
                    // The menu is closed or toggled before the chosen action runs.
                    ToggleMenu(ViewModel.MenuId);
                    switch (m.Value)
                    {
                        case EnumMenuActions.ReportSave:

                            await Task.Run(async () =>
                            {
                                await SaveReportAsync(true);
                            });

                            BusyHelper.IsNotBusyNow();
                            break;
                        case EnumMenuActions.ReportSaveExit:

                            // The page leaves for the main page only when the save succeeds;
                            // otherwise it stays and busy is released.
                            if (await Task.Run(async () =>
                            {
                                return await SaveReportAsync();
                            }))
                            {
                                await ShowStatusAsync(txtExiting, false);
                                // The report view is removed before navigating, so it is not shown
                                // while the main page loads.
                                await RemoveContentAsync();
                                await Shell.Current.GoToAsync("//MainPage", CreateNavParameters(new MainPageViewModel(), "model"));
                                await UpdateStatusPopupForDismisalAsync(string.Empty); // need since we are exiting the page
                            }
                            else
                            {
                                CallDisplayAlertFromMainThread("Error", ERROR_Save, "Ok");
                                BusyHelper.IsNotBusyNow();
                            }
                            break;
                        // Leaves for the main page without saving.
                        case EnumMenuActions.ReportExit:
                            await ShowStatusAsync(txtExiting, false);
                            await RemoveContentAsync();
                            await Shell.Current.GoToAsync("//MainPage", CreateNavParameters(new MainPageViewModel(), "model"));
                            await UpdateStatusPopupForDismisalAsync(string.Empty); // need since we are exiting the page
                            break;
                        // Case 0 and any unknown action only release busy.
                        case 0:
                        default:
                            BusyHelper.IsNotBusyNow();
                            break;
                    }
                }
            });
        }

        if (!StrongReferenceMessenger.Default.IsRegistered<ReportSubmitMessage>(this)) 
        {
            StrongReferenceMessenger.Default.Register<ReportSubmitMessage>(this, async (r, m) => 
            {
                // A null value is ignored. Verified submits straight away without validation. Any
                // other value runs validation and review with that value as the submit type.
                string? submitType = m.Value;
                switch (submitType)
                {
                    case null:
                        break;
                    case EnumSubmitReportTypes.Verified:
                        await SubmitVerifiedReportAsync();
                        break;
                    default:
                        await OnSubmitClickedAsync(submitType);
                        break;
                }
            });        
        }

        if (!StrongReferenceMessenger.Default.IsRegistered<ReportMediaAddMessage>(this))
        {
            StrongReferenceMessenger.Default.Register<ReportMediaAddMessage>(this, async (r, m) =>
            {
                // A copy is passed so that the file names set by the add path land on the copy and
                // not on the message's own item.
                MediaItemViewModel? temp = m.Value;
                if (temp != null)
                    await MediaAddTappedAsync(new MediaItemViewModel
                    {
                        BorderMedia = temp.BorderMedia,
                        Filename = temp.Filename,
                        FilenameThumb = temp.FilenameThumb,
                        JsonLines = temp.JsonLines,
                        MediaIndex = temp.MediaIndex,
                        MediaSource = temp.MediaSource,
                        MediaType = temp.MediaType,
                    });
            });
        }

        base.OnNavigatedTo(args);
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        // Dropping all three handlers stops a page no longer shown from acting on messages.
        // Because StrongReferenceMessenger holds strong references, it also stops the messenger
        // keeping the page alive.
        StrongReferenceMessenger.Default.UnregisterAll(this);
        base.OnNavigatedFrom(args);
    }

    /// <summary>
    /// While not busy, leaves the review by reloading the editable report and restoring the title
    /// and menu icon that review changed. It always returns false.
    /// </summary>
    protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        // Currently only primary need intercept, controls show behind other pages
        if (!BusyHelper.IsBusy())
        {
            await ShowStatusAsync(txtLoadingReport, false);

            ViewModel.RequiresBackArrow = false;

            await RemoveContentAsync();
            await LoadReportAsync();

            ViewModel.TitleViewTitle = "Worksheet";
            ViewModel.TitleViewMenuIconVisible = true;
        }

        return false;
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so the default back navigation does not
    /// run.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Needed to ignore the save request and refresh the report, Note: Doesn't work with Home Button/. Android
        return true;
    }

    /// <summary>
    /// Marks the report complete in the app's CSO list. The end time is set to now unless the list
    /// entry says the report was amended after the customer signed. Both files are saved, and on
    /// success the page returns to the main page with Resubmit set.
    /// </summary>
    private async Task SubmitVerifiedReportAsync()
    {
        await ShowStatusAsync(txtProcessing, false);

        if (!await Task.Run(() =>
        {
            // The list is loaded fresh from storage and the whole list is saved back, so only the
            // matching entry's flag changes.
            List<CsoListOnApp> csoList = _dataService.LoadCsoListOnApp();
            CsoListOnApp? foundItem = csoList.FirstOrDefault(x => x.CsoNumber == ViewModel.ReportData.CsoNumber);
            bool success = false;

            if (foundItem != null)
            {
                if (!foundItem.ReportAmendedAfterCustSign) ViewModel.ReportData.DateOfEventsEnd = DateTime.Now;

                foundItem.IsComplete = true;
                // The returned flag comes from the list save only; a CSO missing from the list
                // also yields false and the alert.
                success = _dataService.SaveCsoListOnAppFile(csoList);
                _dataService.SaveReportCsoFile(ViewModel.ReportData);
            }
            return success;
        }))
        {
            CallDisplayAlertFromMainThread("Validation Error", "Unable to mark report as ready.", "Ok");
        }
        else
        {
            // resend all reports
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Navigation is sent to the main thread because the check above finished inside
                // Task.Run.
                await Shell.Current.GoToAsync("//MainPage", CreateNavParameters(new MainPageViewModel { Resubmit = true }, "model"));
            });
        }

        // The status popup is dismissed on both the failure and success paths.
        await UpdateStatusPopupForDismisalAsync(string.Empty);
    }

    #endregion
}

/*
 * Builds the scrollable form for one service report from a ReportViewModel. Which sections and
 * questions appear depends on the report type, the selected equipment types, the site equipment
 * options and a stored preference. LoadReport calls ProcessReport, which gets every control from
 * the injected IElementService and binds each one to a path under ReportData, built by
 * ReportDataProperty or ReportDataJobDetailsIndexProperty. ProcessReport also changes the view
 * model: it brings ReportData.JobDetails in line with the selected equipment types, and it stores
 * the site equipment stack on the view model so CreateSiteEquipmentSection can fill it. LoadReport
 * then wraps the layout and returns it with the validation data gathered during and after the
 * build.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using System.Collections.Generic;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;
using static telbevo.Services.ITemplateService;

namespace telbevo.Services
{
    /// <summary>
    /// Creates no controls itself. It decides which element service calls to make, in what order,
    /// with which binding paths and commands, and how the resulting views nest.
    /// </summary>
    public class TemplateService : ITemplateService
    {
        /// <summary>
        /// Source of every view in the form. LoadReport also reads its ValidationListReport and
        /// PhotoGalleries once the layout has been built.
        /// </summary>
        private readonly IElementService _elementService;
        /// <summary>
        /// Label text shared by the builders. STRING_Optional is appended after a space to the
        /// labels of entries whose required flag is passed as false, such as Phone, Email and the
        /// system ID entry.
        /// </summary>
        private const string STRING_Optional = "(optional)";
        private const string STRING_Add = "Add";
        private const string STRING_Edit = "Edit";
        private const string STRING_Antennas = "Antennas";
        private const string STRING_Deactivations = "Deactivations";
        private const string STRING_Connected = "Connected";
        private const string STRING_Position = "Position";

        //================================================
        public TemplateService(IElementService elementService)
        {
            // Only the element service is stored. The view model is passed into each public call
            // rather than held, so one instance can build forms for different reports.
            _elementService = elementService;
        }

        /// <summary>
        /// The tuple order is: scroll view, validation report, special validations, photo
        /// galleries. The special validations come from this build. The other two are whatever the
        /// element service holds once ProcessReport returns.
        /// </summary>
        public (ScrollView, RegularValidationReportModel,
            List<SpecialValidationModel>, List<PhotoGalleryModel>) LoadReport(ReportViewModel _reportModel)
        {
            // Runs first, so that every element service call for this report has happened before
            // the validation report and galleries are read below.
            var (reportLayout, specialValidations) = ProcessReport(_reportModel);

            //---------------
            var scrollView = new ScrollView
            {
                StyleClass = Constants.CLASS_Default,
                Content = reportLayout
            };

            //---------------
            var validationModel = _elementService.ValidationListReport;
            var photoGalleries = _elementService.PhotoGalleries;

            // The validation model and galleries are read after the build and are not created
            // here, so their contents are decided by the element service.
            return (scrollView, validationModel, specialValidations, photoGalleries);
        }

        //================================================
        private (VerticalStackLayout, List<SpecialValidationModel>) ProcessReport(ReportViewModel _reportModel)
        {
            // Produces one of three shapes. The first is an aborted EnumReportTypes.Mirovo report,
            // where asbestos is not present. The second is an Unskilled report, and the third is
            // the skilled layout used for every other type. Each SpecialValidationModel pairs an
            // EnumSpecialValidations value with the view it concerns; the SiteEquipment entry has
            // no view. The aborted shape and the skilled shape with no equipment type selected
            // return an empty list.
            List<SpecialValidationModel> specialValidations = [];
            // The root gets an empty path. The collapsible section stacks further down are instead
            // given a Group...Visibility path that matches their header toggle.
            var reportLayout = _elementService.CreateGroupStack("");
                

            //---------------
            if (_reportModel.ReportData.ReportType == EnumReportTypes.Mirovo && !_reportModel.ReportData.IsAsbestosPresent) // abort report
            {
                // The same Mirovo-without-asbestos test is made again after the shared fields.
                // This keeps the warning above them and puts the signature and customer details
                // below them.
                reportLayout.Add(_elementService.CreateWarningLabel("PLEASE ADVISE STORE MANAGER OF ABORTED MAINTENANCE CALL"));
            }

            //--------------- essential for all reports
            reportLayout.Add(_elementService.CreateQuestionEntry("Cso Reference No", 
                ReportDataProperty("CsoNumber"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true, false, true));

            // With the Cso entry above and the address editor below, these are the only fields
            // present in every shape. Everything after them depends on the report type.
            reportLayout.Add(_elementService.CreateQuestionEntry("Customer Name", 
                ReportDataProperty("CustomerName"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

            reportLayout.Add(_elementService.CreateQuestionEntry("Customer Location", 
                ReportDataProperty("CustomerLocation"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

            // The address uses an editor rather than an entry. It receives CommandFullEditorTapped
            // and the view model itself, as the other multi-line editors in this method do.
            reportLayout.Add(_elementService. CreateQuestionEditor("Address", 
                ReportDataProperty("CustomerAddress"), true, _reportModel.CommandFullEditorTapped, _reportModel, "", true));

            //---------------
            if (_reportModel.ReportData.ReportType == EnumReportTypes.Mirovo && !_reportModel.ReportData.IsAsbestosPresent) // abort report
            {
                // The aborted report asks only for the engineer signature and customer details. It
                // then skips to the shared verify button at the end, which uses
                // CommandSubmitReport.
                reportLayout.Add(_elementService.CreateSignatureRequest("Engineer Signature", EnumReportMediaTypes.SignatureEngineer,
                    _reportModel.ReportData.MediaList, _reportModel.CommandSignatureTapped));

                //------
                reportLayout.Add(_elementService.CreateSectionHeader("CUSTOMER DETAILS", false));
                // No visibility path is passed here, unlike the skilled layout's customer stack,
                // which is tied to GroupCustomerVisibility and toggled by its header.
                var _stackCustomerDetails = _elementService.CreateGroupStack();

                _stackCustomerDetails.Add(_elementService.CreateQuestionEntry("Name", 
                    ReportDataProperty("CD_Name"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

                _stackCustomerDetails.Add(_elementService.CreateQuestionEntry(STRING_Position,
                    ReportDataProperty("CD_Position"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

                // Phone and Email pass false for the required flag, which matches their
                // "(optional)" suffix. They also request the Telephone and Email keyboards.
                _stackCustomerDetails.Add(_elementService.CreateQuestionEntry("Phone " + STRING_Optional,
                    ReportDataProperty("CD_Phone"), false, null,
                    "", Microsoft.Maui.TextAlignment.Start, Microsoft.Maui.Keyboard.Telephone, "", true));

                _stackCustomerDetails.Add(_elementService.CreateQuestionEntry("Email " + STRING_Optional,
                    ReportDataProperty("CustomerEmail"), false, null,
                    "", Microsoft.Maui.TextAlignment.Start, Microsoft.Maui.Keyboard.Email, "", true));

                // The customer stack is added directly after its header, so the header sits
                // immediately above the fields it labels.
                reportLayout.Add(_stackCustomerDetails);
            }

            //-------------------------------- unskilled report
            else
            {
                // Shared by the unskilled and skilled shapes. The unskilled branch fills this
                // stack with its own fields; the skilled branch fills it with pickers and one
                // section per job detail.
                reportLayout.Add(_elementService.CreateSectionHeader("JOB DETAILS", false));
                var _stackJobDetails = _elementService.CreateGroupStack();

                //----------- equipment type
                if (_reportModel.ReportData.ReportType == EnumReportTypes.Unskilled)
                {
                    // Index -1 is passed for fields that live directly on ReportData. Inside the
                    // per-equipment loop, j is passed instead, so the picker focus command can
                    // tell which JobDetails entry the field belongs to.
                    _stackJobDetails.Add(_elementService.CreateTextPickerRequest("Work Done",
                        ReportDataProperty("ScopeOfWorks"), EnumPickerTypes.ScopeOfWorks,
                        _reportModel.CommandOnPickerFocused, -1, true, true, "Make a selection..."));

                    _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("Was job completed successfully?",
                        _reportModel.CommandYesNoButton,
                        ReportDataProperty("CD_HardCopyRequested")));

                    //------ job date time start
                    var dateBorderJobStart = _elementService.CreateDateTimePickerRange("Job Start : Date And Time", ReportDataProperty("PickerDateStart"), ReportDataProperty("PickerTimeStart"));
                    // Registers the start date view under JobDuration so the special validation
                    // can point at the view it checks.
                    specialValidations.Add(new SpecialValidationModel() { SpecialValidation = EnumSpecialValidations.JobDuration, View = dateBorderJobStart });
                    _stackJobDetails.Add(dateBorderJobStart);

                    //-------
                    reportLayout.Add(_stackJobDetails);

                    //------ parent section for images
                    reportLayout.Add(_elementService.CreateSectionHeader("PHOTOS & VIDEOS", true,
                        ReportDataProperty("GroupMediaVisibility"), EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));

                    // Reassigning the variable does not detach the job details stack, because
                    // reportLayout already holds that stack. The name is simply reused for the
                    // media section.
                    _stackJobDetails = _elementService.CreateGroupStack(ReportDataProperty("GroupMediaVisibility"));
                    // The media button receives the report's CsoNumber and the shared MediaList,
                    // along with the add and edit commands and the PhotoJob media type.
                    _stackJobDetails.Add(_elementService.CreateMediaButton("Job Photos (up to 8)", Constants.FONT_ICON_Image, "Add Job Photos",
                        _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoJob,
                        _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList));

                    //--------
                    reportLayout.Add(_stackJobDetails);
                    // Unskilled reports submit through CommandSubmitUnskilledReport and return
                    // here. They never reach the CommandSubmitReport button added at the end of
                    // the method.
                    reportLayout.Add(_elementService.CreateVerifyReportButton(ReportDataProperty("ReportVerifiedText"), _reportModel.CommandSubmitUnskilledReport));
                    return (reportLayout, specialValidations);
                }

                //------ skilled report
                else
                {
                    //----------- scope of work
                    _stackJobDetails.Add(_elementService.CreateTextPickerRequest("Scope of Works",
                        ReportDataProperty("ScopeOfWorks"), EnumPickerTypes.ScopeOfWorks,
                        _reportModel.CommandOnPickerFocused, -1, true));

                    // This picker decides which job detail sections exist. Its selection state is
                    // read from EquipmentType_Items in the sync loop below.
                    _stackJobDetails.Add(_elementService.CreateTextPickerRequest("Equipment Type",
                        ReportDataProperty("EquipmentType"), EnumPickerTypes.EquipmentType,
                        _reportModel.CommandOnPickerFocused, -1, true,
                        true, "Make a selection..."));

                    //------
                    if (_reportModel.ReportData.EquipmentType.Length == 0)
                    {
                        // With no equipment type chosen, only a reminder follows the pickers.
                        // There are no resolution, RMA, customer or media sections, no verify
                        // button and no special validations, and JobDetails is left unchanged
                        // because the sync loop is skipped.
                        _stackJobDetails.Add(_elementService.CreateReminderLabel("Select at least one Equipment Type to continue."));
                        reportLayout.Add(_stackJobDetails);
                        return (reportLayout, specialValidations);
                    }

                    //----------- adjust joddetails per equipment type
                    for (int i = 0; i < _reportModel.ReportData.EquipmentType_Items.Length; i++)
                    {
                        // Keeps JobDetails in step with the picker, with at most one pass per
                        // item. A selected item with no entry gets a new entry; an unselected item
                        // that has one loses it; items already in step are left alone.
                        var _isSelected = _reportModel.ReportData.EquipmentType_Items[i].Selected;

                        // Items are matched to job details by comparing the item Text with the
                        // EquipmentType string, so the two must use identical text.
                        var _isJobDetailExist = _reportModel.ReportData.JobDetails.Any(x =>
                            _reportModel.ReportData.EquipmentType_Items[i].Text == x.EquipmentType);

                        if (_isSelected && !_isJobDetailExist)  // add job detail if not exist
                        {
                            // Worked example: items A (selected), B (unselected) and C (selected),
                            // with JobDetails holding B and C. B is removed and an entry for A is
                            // added. The sections below follow JobDetails order rather than item
                            // order.
                            _reportModel.ReportData.JobDetails.Add(new JobDetailsPerEquipmentTypeViewModel()
                            {
                                EquipmentType = _reportModel.ReportData.EquipmentType_Items[i].Text,
                            });
                        }
                        else if (!_isSelected && _isJobDetailExist)  // remove job item if deleted
                        {
                            // First removes only one match. If two entries ever share the same
                            // EquipmentType, one unselect pass leaves the other in place.
                            _reportModel.ReportData.JobDetails.Remove(_reportModel.ReportData.JobDetails.First(x =>
                                x.EquipmentType == _reportModel.ReportData.EquipmentType_Items[i].Text));
                        }
                    }

                    //----------
                    for (int j = 0; j < _reportModel.ReportData.JobDetails.Count; j++)
                    {
                        // For j = 2 this gives "ReportData.JobDetails[2].SectionVisible". The
                        // index is fixed into each path when the layout is built, so the bindings
                        // point at the right entries only while JobDetails keeps that order.
                        var _stackJobDetail_Visibility_Property_Name =
                            ReportDataJobDetailsIndexProperty("SectionVisible", j);

                        // Each equipment type gets a collapsible header, titled with its
                        // EquipmentType. The header toggle uses the same SectionVisible path as
                        // the stack created below it.
                        _stackJobDetails.Add(_elementService.CreateSectionHeader(
                            _reportModel.ReportData.JobDetails[j].EquipmentType, true,
                            _stackJobDetail_Visibility_Property_Name, EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));

                        // Bound to the same path as its header, so the ShowHide toggle and the
                        // stack's visibility both act on that job detail's SectionVisible value.
                        var _stackJobDetail = _elementService.CreateGroupStack(_stackJobDetail_Visibility_Property_Name);

                        //------------- all scope of works
                        _stackJobDetail.Add(_elementService.CreateQuestionEntry("Equipment Make and Model",
                            ReportDataJobDetailsIndexProperty("EquipmentMakeAndModel", j), true, null));

                        // These three fields and the closing Works / Fault Reported picker are
                        // added for every equipment type. The blocks between them depend on the
                        // type string.
                        _stackJobDetail.Add(_elementService.CreateTextPickerRequest("System Configuration",
                            ReportDataJobDetailsIndexProperty("SystemConfiguration", j), EnumPickerTypes.SystemConfiguration,
                            _reportModel.CommandOnPickerFocused, j, true));

                        _stackJobDetail.Add(_elementService.CreateQuestionEntry("Location of Equipment",
                            ReportDataJobDetailsIndexProperty("LocationOfEquipment", j), true, null));

                        //------------- easinet storeID / iseye deviceID
                        if (_reportModel.ReportData.JobDetails[j].EquipmentType == Constants.STRING_NedapOst ||
                        _reportModel.ReportData.JobDetails[j].EquipmentType == Constants.STRING_NedapISense)
                        {
                            // This block applies to just two equipment type constants. The ternary
                            // picks the prompt for the first of them and uses the device ID
                            // wording for the other. Both prompts write to the same NedapSystemId
                            // property.
                            var _easinetORiSense = _reportModel.ReportData.JobDetails[j].EquipmentType ==
                                Constants.STRING_NedapOst ? "Enter the Easinet Store ID" : "Enter the Device Management System ID";
                            // The ID is optional: the required flag is false and the label ends
                            // with "(optional)".
                            _stackJobDetail.Add(_elementService.CreateQuestionEntry(_easinetORiSense + " " + STRING_Optional, 
                                ReportDataJobDetailsIndexProperty("NedapSystemId", j), false, null));
                        }

                        //------------
                        _stackJobDetail.Add(_elementService.CreateQuestionEditor("Network Settings : IP, SubNet, Gateway, and Proxies (if known)", 
                            ReportDataJobDetailsIndexProperty("SystemNetworkSettings", j), false, 
                            _reportModel.CommandFullEditorTapped, _reportModel, "", true));

                        // Yes/no questions inside a job detail pass null and then j, so the shared
                        // CommandYesNoButton receives the job detail index.
                        _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Have any Settings been changed?", _reportModel.CommandYesNoButton,
                            ReportDataJobDetailsIndexProperty("HasSettingsBeenChanged", j), null, j));

                        // The reminder reads the same HasSettingsBeenChanged value as the question
                        // above it. Through the converter, it shows only while that answer counts
                        // as yes.
                        _stackJobDetail.Add(_elementService.CreateReminderLabel("A photo of the new settings is required and can be attached at the end of the report.",
                            ReportDataJobDetailsIndexProperty("HasSettingsBeenChanged", j), new TrueIfBtnIntYesConverter()));

                        //------------- optional for nedap
                        if (_reportModel.ReportData.JobDetails[j].EquipmentType.StartsWith(Constants.STRING_Nedap))
                        {
                            //----------- new ncf completed
                            if (_reportModel.ReportData.JobDetails[j].EquipmentType == Constants.STRING_NedapOst)
                            {
                                // Within the prefix-matched branch, only the exact type tested
                                // here gets the NCF question. The questions that follow apply to
                                // every type sharing the prefix.
                                _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Has a new NCF been completed?",
                                    _reportModel.CommandYesNoButton,
                                    ReportDataJobDetailsIndexProperty("HasNewNCFCompleted", j), null, j));
                            }

                            //----------------- firmware
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Has the Firmware been updated?",
                                _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("NedapHasFirmwareBeenUpdated", j), null, j));

                            // The photo button shows only while the firmware-updated answer
                            // converts to yes. It is registered under this job detail's index j
                            // and the NedapFirmwareUpdates media type.
                            _stackJobDetail.Add(_elementService.CreateMediaButton(
                                "Firmware Version Photos",
                                "\uE917", "Add Before & After Update",
                                _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.NedapFirmwareUpdates,
                                _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList, true, j,
                                ReportDataJobDetailsIndexProperty("NedapHasFirmwareBeenUpdated", j),
                                new TrueIfBtnIntYesConverter(), 2));

                            //------------ installed
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Is Deactivation Installed?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("DeactivationInstalled", j), null, j));

                            //------------ tested
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Deactivation Tested and All Working?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("DeactivationTestedWorking", j),
                                null, j, true,
                                ReportDataJobDetailsIndexProperty("DeactivationInstalled", j),
                                new TrueIfBtnIntYesConverter()));

                            // The tills count entry uses a numeric keyboard. It shares its
                            // visibility source with the Tested question above: both appear only
                            // after DeactivationInstalled is answered yes.
                            _stackJobDetail.Add(_elementService.CreateQuestionEntry("Number of Tills:",
                                ReportDataJobDetailsIndexProperty("NumberOfTills", j), true, null, "",
                                Microsoft.Maui.TextAlignment.Start, Microsoft.Maui.Keyboard.Numeric,
                                ReportDataJobDetailsIndexProperty("DeactivationInstalled", j),
                                true, false, false, new TrueIfBtnIntYesConverter()));

                            //------------ system online & tested
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("System Tested?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("SystemTested", j), null, j));

                            // The two reminders use the No converter. They appear when the answer
                            // above them counts as no, asking the engineer to explain in the
                            // comments.
                            _stackJobDetail.Add(_elementService.CreateReminderLabel(
                                "Provide more details in the Engineer Comment section (steps taken, advice requested – resolved or revisit required and why).",
                                ReportDataJobDetailsIndexProperty("SystemTested", j), new TrueIfBtnIntNoConverter()));

                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("System Online?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("SystemOnline", j), null, j));

                            // The visibility chain here runs from SystemOnline to SystemVerified,
                            // and from SystemVerified to the verification photo and the store rep
                            // question. Each step is shown only while the answer before it
                            // converts to yes.
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("System Verified?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("SystemVerified", j),
                                null, j, true, ReportDataJobDetailsIndexProperty("SystemOnline", j), new TrueIfBtnIntYesConverter()));

                            _stackJobDetail.Add(_elementService.CreateReminderLabel(
                                "Provide more details in the Engineer Comment section (steps taken, advice requested – resolved or revisit required and why).",
                                ReportDataJobDetailsIndexProperty("SystemVerified", j), new TrueIfBtnIntNoConverter()));

                            _stackJobDetail.Add(_elementService.CreateMediaButton("System Online Verified Photo", "\uE917",
                                "Add Verification Photo",
                                _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.NedapSystemVerified,
                                _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList, true,
                                j, ReportDataJobDetailsIndexProperty("SystemVerified", j), new TrueIfBtnIntYesConverter()));

                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("System Working and Online Confirmed by Store Rep?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("SystemVerifiedByStoreRep", j),
                                null, j, true, ReportDataJobDetailsIndexProperty("SystemVerified", j), new TrueIfBtnIntYesConverter()));
                        }

                        //------------- optional for rfid
                        if (_reportModel.ReportData.JobDetails[j].EquipmentType == Constants.STRING_RFID)
                        {
                            // The lanyard count entry below appears only while this answer
                            // converts to yes. Its text is centered, unlike the other entries,
                            // which start-align.
                            _stackJobDetail.Add(_elementService.CreateYesNoButtonQuestion("Does the system have overhead readers?", _reportModel.CommandYesNoButton,
                                ReportDataJobDetailsIndexProperty("RFID_HaveOverheadReaders", j), null, j));

                            _stackJobDetail.Add(_elementService.CreateQuestionEntry(
                                "Check all units that safety clip or lanyard is secure, and enter the number of units checked",
                                ReportDataJobDetailsIndexProperty("RFID_NumberLanyardSecured", j), true, null, "",
                                Microsoft.Maui.TextAlignment.Center,
                                Microsoft.Maui.Keyboard.Numeric,
                                ReportDataJobDetailsIndexProperty("RFID_HaveOverheadReaders", j),
                                true, false, false, new TrueIfBtnIntYesConverter()));
                        }

                        //------------- works
                        _stackJobDetail.Add(_elementService.CreateTextPickerRequest("Works / Fault Reported",
                            ReportDataJobDetailsIndexProperty("Works_FaultReported", j), EnumPickerTypes.WorksFaultReported,
                            _reportModel.CommandOnPickerFocused, j, true));

                        //------------
                        _stackJobDetails.Add(_stackJobDetail);
                    }
                    // Every job detail section sits inside the one job details stack, so all of
                    // them appear under JOB DETAILS in JobDetails order.
                    reportLayout.Add(_stackJobDetails);

                    //================================================
                    reportLayout.Add(_elementService.CreateSectionHeader("RESOLUTION", true,
                        ReportDataProperty("GroupResolutionVisibility"), EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));
                    
                    //------------
                    var _stackResolution = _elementService.CreateGroupStack(ReportDataProperty("GroupResolutionVisibility"));

                    // The rest of the skilled shape is the same for every skilled report type.
                    // Only the closing requirements block and the asbestos photo vary.
                    _stackResolution.Add(_elementService. CreateTextPickerRequest("Works / Job Status",
                        ReportDataProperty("Work_JobStatus"), EnumPickerTypes.WorksJobStatus,
                        _reportModel.CommandOnPickerFocused, -1, true));

                    // The van stock question is shown only when the local preference PREF_VanStockSetup is
                    // true. It defaults to false when the key is unset.
                    if (Preferences.Get(Constants.PREF_VanStockSetup, false))
                    {
                        // Report-level yes/no questions omit the index, so it is not passed
                        // through to the shared command.
                        _stackResolution.Add(_elementService.CreateYesNoButtonQuestion("Any Equipment from Van Stock to Deduct?", _reportModel.CommandYesNoButton,
                            ReportDataProperty("HasVanStockBeenUsed")));
                    }

                    // Engineer Comments passes true for the required flag. The reminders above
                    // point here when a system test or verification is answered no.
                    _stackResolution.Add(_elementService.CreateQuestionEditor("Engineer Comments", ReportDataProperty("EngineerComments"), true,
                        _reportModel.CommandFullEditorTapped, _reportModel, "", true));

                    //------ job date time
                    var dateBorderJobFinish = _elementService.CreateDateTimePickerRange("Job Start : Date And Time", ReportDataProperty("PickerDateStart"), ReportDataProperty("PickerTimeStart"));
                    // Skilled reports register their JobDuration entry here in the Resolution
                    // section. The Unskilled branch registers its own copy, so each report carries
                    // exactly one JobDuration validation.
                    specialValidations.Add(new SpecialValidationModel() { SpecialValidation = EnumSpecialValidations.JobDuration, View = dateBorderJobFinish });
                    _stackResolution.Add(dateBorderJobFinish);

                    //---------
                    _stackResolution.Add(_elementService.CreateReminderLabel(_reportModel.ReportData.JobDurationReminderText,
                        ReportDataProperty("JobDurationReminderVisible")));

                    // The engineer signature closes the Resolution section. It uses the same media
                    // type as in the aborted report, but it is reached by a different branch.
                    _stackResolution.Add(_elementService.CreateSignatureRequest("Engineer Signature", EnumReportMediaTypes.SignatureEngineer,
                        _reportModel.ReportData.MediaList, _reportModel.CommandSignatureTapped));

                    reportLayout.Add(_stackResolution);

                    //--------------------------------- RMA
                    reportLayout.Add(_elementService.CreateSectionHeader("RMA / COLLECTIONS", true,
                        ReportDataProperty("GroupRmaVisibility"), EnumSectionTypeToggles.Checkbox, _reportModel.CommandSectionShowHide,
                        ReportDataProperty("RMA_Collections"), _reportModel.CommandSectionCheckbox));
                    // The RMA header is a Checkbox toggle bound to RMA_Collections and
                    // CommandSectionCheckbox. Most fields in this stack take RMA_Collections as
                    // their visibility source. The exception is Location in-Store, which depends
                    // on EquipmentRemoved.
                    _stackJobDetails = _elementService.CreateGroupStack(ReportDataProperty("GroupRmaVisibility"));

                    //---------
                    _stackJobDetails.Add(_elementService.CreateReminderLabel(
                        "A photo of the RMA part and its serial number should be attached to the report.",
                        ReportDataProperty("RMA_Collections")));

                    // The RMA CSO number uses a numeric keyboard. The main Cso field at the top of
                    // the form does not.
                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("CSO Reference No",
                        ReportDataProperty("RMA_CSOReferenceNo"), true, null, "", Microsoft.Maui.TextAlignment.Start,
                        Microsoft.Maui.Keyboard.Numeric,
                        ReportDataProperty("RMA_Collections"),
                        true, false, false));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Equipment",
                        ReportDataProperty("RMA_Equipment"), true, null, "", Microsoft.Maui.TextAlignment.Start, null,
                        ReportDataProperty("RMA_Collections")));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Serial No",
                        ReportDataProperty("RMA_SerialNo"), true, null, "", Microsoft.Maui.TextAlignment.Start, null,
                        ReportDataProperty("RMA_Collections")));

                    // Like the other report-level yes/no questions, this passes -1 as the job
                    // detail index. It also passes RMA_Collections as its visibility source.
                    _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("Equipment Removed from Site?",
                        _reportModel.CommandYesNoButton,
                        ReportDataProperty("RMA_EquipmentRemoved"),
                        null, -1, true, ReportDataProperty("RMA_Collections")));

                    // The No converter shows the in-store location only when equipment was not
                    // removed from site, answering where it was left.
                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Location in-Store",
                        ReportDataProperty("RMA_LocationInStore"), true, null, "", Microsoft.Maui.TextAlignment.Start, null,
                        ReportDataProperty("RMA_EquipmentRemoved"),
                        true, false, false, new TrueIfBtnIntNoConverter()));

                    // The pink label question also follows RMA_Collections. That makes it, the
                    // entries and the removal question all visible together.
                    _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("RMA (Pink Label) Completed and attached to Equipment Box",
                        _reportModel.CommandYesNoButton,
                        ReportDataProperty("RMA_PinkLabelCompleted"),
                        null, -1, true, ReportDataProperty("RMA_Collections")));

                    //---------
                    reportLayout.Add(_stackJobDetails);

                    //------ customer details
                    reportLayout.Add(_elementService.CreateSectionHeader("CUSTOMER DETAILS", true,
                        ReportDataProperty("GroupCustomerVisibility"), EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));

                    // Unlike the aborted report's customer stack, this one is collapsible through
                    // GroupCustomerVisibility. It also adds a hard copy question at the end.
                    _stackJobDetails = _elementService.CreateGroupStack(ReportDataProperty("GroupCustomerVisibility"));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Name",
                        ReportDataProperty("CD_Name"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry(STRING_Position,
                        ReportDataProperty("CD_Position"), true, null, "", Microsoft.Maui.TextAlignment.Start, null, "", true));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Phone " + STRING_Optional,
                        ReportDataProperty("CD_Phone"), false, null,
                        "", Microsoft.Maui.TextAlignment.Start, Microsoft.Maui.Keyboard.Telephone, "", true));

                    _stackJobDetails.Add(_elementService.CreateQuestionEntry("Email " + STRING_Optional,
                        ReportDataProperty("CustomerEmail"), false, null,
                        "", Microsoft.Maui.TextAlignment.Start, Microsoft.Maui.Keyboard.Email, "", true));

                    // The hard copy answer is bound through the shared yes/no command with no
                    // index, as a report-level field.
                    _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("Customer Requires Hard Copy?",
                        _reportModel.CommandYesNoButton,
                        ReportDataProperty("CD_HardCopyRequested")));

                    //---------
                    reportLayout.Add(_stackJobDetails);

                    // site equipments
                    if (_reportModel.ReportData.SiteEquipmentOptions.Length != 0)
                    {
                        // Added only when options exist, and with no View attached, so nothing for
                        // site equipment is registered when SiteEquipmentOptions is empty.
                        specialValidations.Add(new SpecialValidationModel() { SpecialValidation = EnumSpecialValidations.SiteEquipment});

                        // ToUpper turns the title into "SITE EQUIPMENT", which matches the
                        // capitalised section headers used elsewhere.
                        reportLayout.Add(_elementService.CreateSectionHeader("Site Equipment".ToUpper(), true,
                        ReportDataProperty("GroupSiteEquipmentVisibility"), EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));

                        // The stack is stored on the view model so CreateSiteEquipmentSection can
                        // fill it, and can be called again later against the same stack.
                        _reportModel.StackSiteEquipment =
                        _elementService.CreateGroupStack(ReportDataProperty("GroupSiteEquipmentVisibility"));
                        CreateSiteEquipmentSection(_reportModel);

                        // The stack is added after CreateSiteEquipmentSection has filled it, so it
                        // already holds the sub-headers and items when it joins the layout.
                        reportLayout.Add(_reportModel.StackSiteEquipment);
                    }

                    //======== if prirodex
                    if (_reportModel.ReportData.ReportType == EnumReportTypes.Prirodex)
                    {
                        // At most one of the Prirodex, Garderen and Brabera blocks is added,
                        // because they are chained with else if. Other skilled types get none.
                        reportLayout.Add(_elementService.CreateSectionHeader("Prirodex Requirements"));
                        _stackJobDetails = _elementService.CreateGroupStack();
                        // The second choice uses Constants.STRING_PdfVersion. That is the same
                        // constant the CompareConverter below tests against, so choosing it is
                        // what reveals the email question.
                        _stackJobDetails.Add(_elementService.CreateMultipleButtonTextQuestion("How was the Risk Assessment Completed?",
                            ["In-Store System", Constants.STRING_PdfVersion], _reportModel.CommandPrirodexRiskTypeChoice));

                        // This media button passes true after MediaList, where the Garderen form
                        // photo passes false.
                        _stackJobDetails.Add(_elementService.CreateMediaButton("Risk Assessment Form Photo", Constants.FONT_ICON_Media, "Add Form Photo",
                            _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoPrirodex, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList, true));

                        // This question is shown only when Prirodex_HowRiskAssessmentComplete
                        // equals "PDF Version" exactly.
                        _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("A copy of the PDF also needs to be emailed to Contoso at the following email:" +
                            "\nservice-uk@contoso.example, has this been done?",
                            _reportModel.CommandYesNoButton,
                            ReportDataProperty("Prirodex_IsPDFEmailed"), null, -1, true,
                            ReportDataProperty("Prirodex_HowRiskAssessmentComplete"),
                            new CompareConverter() { ComparingValue = Constants.STRING_PdfVersion, ComparisonOperator = CompareConverter.OperatorType.Equal }));

                        // The requirements block is added just before the media section, so it
                        // follows the customer and site equipment sections.
                        reportLayout.Add(_stackJobDetails);
                    }

                    //========== garderen form
                    else if (_reportModel.ReportData.ReportType == EnumReportTypes.Garderen)
                    {
                        // The Garderen block pairs a form photo, whose flag after MediaList is
                        // false, with a free-text reason for when the photo cannot be attached.
                        reportLayout.Add(_elementService.CreateSectionHeader("Garderen Requirements"));
                        _stackJobDetails = _elementService.CreateGroupStack();

                        //------
                        _stackJobDetails.Add(_elementService.CreateMediaButton("Maintenance Form Photo", Constants.FONT_ICON_Media, "Add Form Photo",
                            _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoGarderenForm, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList, false));

                        // The required flag is false. Whether a reason is needed is left to the
                        // GarderenMaintenanceForm special validation registered against this view.
                        var _garderenImageReason = _elementService.CreateQuestionEntry("A photo of the Garderen Maintenance Form is Required, if it can not be added to this report, indicate a reason:",
                            ReportDataProperty("Garderen_FormReason"), false, null);

                        // Carrying the entry view lets the validation refer to this field.
                        specialValidations.Add(new SpecialValidationModel() { SpecialValidation = EnumSpecialValidations.GarderenMaintenanceForm, View = _garderenImageReason });
                        _stackJobDetails.Add(_garderenImageReason);

                        reportLayout.Add(_stackJobDetails);
                    }

                    //---------- brabera
                    else if (_reportModel.ReportData.ReportType == EnumReportTypes.Brabera)
                    {
                        // The count control binds Brabera_ListCount. It appends the text " Tills
                        // Inspected", whose leading space separates the count from the words.
                        reportLayout.Add(_elementService.CreateSectionHeader("Brabera Requirements"));
                        _stackJobDetails = _elementService.CreateGroupStack();

                        //------
                        _stackJobDetails.Add(_elementService.CreateSingleButtonCountWithText("Scanner Gun List by Tills", ReportDataProperty("Brabera_ListCount"),
                            " Tills Inspected",
                            _reportModel.CommandBraberaTillsInspection));

                        // The answer to this question also controls the PCB photo button below,
                        // through the Yes converter.
                        _stackJobDetails.Add(_elementService.CreateYesNoButtonQuestion("Is this an RX / TX board fault?", _reportModel.CommandYesNoButton,
                            ReportDataProperty("Brabera_RxTxFault")));

                        // The PCB photo (media id 12, no job detail index) is shown only when
                        // Brabera_RxTxFault converts to yes.
                        _stackJobDetails.Add(_elementService.CreateMediaButton("Provide photo of affected PCB", Constants.FONT_ICON_Chip, "Add PCB Photo",
                            _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, 12, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList, true,
                            -1, ReportDataProperty("Brabera_RxTxFault"), new TrueIfBtnIntYesConverter()));

                        // Each requirements block is an uncollapsible stack created without a
                        // path. Its header is created with the title alone.
                        reportLayout.Add(_stackJobDetails);
                    }

                    //------ parent section for images
                    reportLayout.Children.Add(_elementService.CreateSectionHeader("PHOTOS & VIDEOS", true,
                        ReportDataProperty("GroupMediaVisibility"), EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));

                    // The media section is reached only by skilled reports that have at least one
                    // equipment type. The unskilled shape builds its own smaller one.
                    _stackJobDetails = _elementService.CreateGroupStack(ReportDataProperty("GroupMediaVisibility"));

                    // Any Mirovo report that reaches this point has asbestos present, because
                    // Mirovo without asbestos took the aborted branch. So the last argument is
                    // true exactly for Mirovo reports here.
                    if (_reportModel.ReportData.IsAsbestosPresent)
                    { 
                        _stackJobDetails.Add(_elementService.CreateMediaButton("Photo of Asbestos Register", Constants.FONT_ICON_Asbestos, "Add Asbestos Photo",
                            _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoAsbestos, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList,
                            _reportModel.ReportData.ReportType == EnumReportTypes.Mirovo));
                    }

                    // Job photos, setting screens and video are added for every skilled report, in
                    // that order, after the optional asbestos photo.
                    _stackJobDetails.Add(_elementService.CreateMediaButton("Job Photos (up to 8)", Constants.FONT_ICON_Image, "Add Job Photos",
                        _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoJob, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList));

                    _stackJobDetails.Add(_elementService.CreateMediaButton("System Setting Screens Photos (up to 4)", "\uE917", "Add Screen Photos",
                        _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.PhotoSystemSetting, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList));

                    _stackJobDetails.Add(_elementService.CreateMediaButton("Add Video (up to 10 seconds long)", Constants.FONT_ICON_Video, "Add Short Video",
                        _reportModel.CommandMediaAdd, _reportModel.CommandMediaEdit, EnumReportMediaTypes.Video, _reportModel.ReportData.CsoNumber, _reportModel.ReportData.MediaList));

                    //--------
                    reportLayout.Add(_stackJobDetails);
                }
            }

            //--------
            reportLayout.Add(_elementService.CreateVerifyReportButton(ReportDataProperty("ReportVerifiedText"), _reportModel.CommandSubmitReport));
            // Both the aborted report and the full skilled report end here, with the verify button
            // bound to ReportVerifiedText and CommandSubmitReport.
            return (reportLayout, specialValidations);
        }

        //================================================
        public void CreateSiteEquipmentSection(ReportViewModel reportModel)
        {
            // StackSiteEquipment must be assigned before this runs. The method only appends to
            // that stack and never clears it, so running it on a stack that still holds children
            // adds a second copy. Exactly one of the opening reminder and the closing yes/no
            // question is added.
            if (reportModel.ReportData.RequestSiteEquipment)
            {
                reportModel.StackSiteEquipment.Add(_elementService.CreateReminderLabel("An inventory of the following types of site equipment has been requested"));
            }

            // Type ids are shown in this fixed order from 1 to 5. An id with no matching option
            // adds nothing, and ids outside this range never appear.
            AddSiteEquipmentSubHeaderWithSummary(reportModel, 1); // aisle monitor
            AddSiteEquipmentSubHeaderWithSummary(reportModel, 2); // antenna
            AddSiteEquipmentSubHeaderWithSummary(reportModel, 3); // deactivation
            AddSiteEquipmentSubHeaderWithSummary(reportModel, 4); // dms
            AddSiteEquipmentSubHeaderWithSummary(reportModel, 5); // gateways

            //--------------
            if (!reportModel.ReportData.RequestSiteEquipment)
            {
                // This question appears only when no inventory was requested. It asks whether the
                // listed equipment changed, rather than asking for a full count.
                reportModel.StackSiteEquipment.Add(_elementService.CreateYesNoButtonQuestion("Has equipment quantities or type changed?",
                    reportModel.CommandYesNoButton, ReportDataProperty("SiteEquipmentChanged")));
            }
        }

        //================================================
        private void AddSiteEquipmentSubHeaderWithSummary(ReportViewModel reportModel, int equipmentTypeId)
        {
            // The section is skipped when no option carries this type id, even if SiteEquipments
            // holds items with that id.
            if (reportModel.ReportData.SiteEquipmentOptions.Any(x => x.EquipmentTypeId == equipmentTypeId))
            {
                // The title comes from the first matching option. The Add and Edit buttons both
                // carry this title in their SiteEquipmentButtonModel.
                var headerTitle = reportModel.ReportData.SiteEquipmentOptions.First(x => x.EquipmentTypeId == equipmentTypeId).EquipmentName;
                // Example: items with quantities 2, 1 and 4 give a header of "Title (7)". With no
                // items, the header is the plain title. Items are sorted by Type, and Index on
                // each Edit button is the position in this sorted, filtered array, not in
                // SiteEquipments.
                var siteEquipments = reportModel.ReportData.SiteEquipments.Where(x => x.EquipmentTypeId == equipmentTypeId).OrderBy(x => x.Type).ToArray();

                //------
                reportModel.StackSiteEquipment.Add(_elementService.CreateSectionSubHeaderWithButton<SiteEquipmentButtonModel>(
                    siteEquipments.Length == 0 ? headerTitle : $"{headerTitle} ({siteEquipments.Sum(x => x.Quantity)})",
                    STRING_Add, Constants.ICON_Add,
                    reportModel.SiteEquipmentOnOpenActionCommand,
                    new SiteEquipmentButtonModel() { EquipmentTypeId = equipmentTypeId, IsEdit = false, Title = headerTitle }
                    ));

                //--------------
                for (int i = 0; i < siteEquipments.Length; i++)
                {
                    // For type 1 the body reads Location, then "Aisle Width 900mm" when Option01
                    // is 900, then "Door Type " plus Option02, each on its own line. Other types
                    // show Location and "Connected " plus Option01, with no Option02 line.
                    reportModel.StackSiteEquipment.Add(_elementService.CreateInfoEditorWithClickableTitle<SiteEquipmentButtonModel>(
                        $"{siteEquipments[i].Type} (qty. {siteEquipments[i].Quantity})",
                        siteEquipments[i].Location +
                        Environment.NewLine + (equipmentTypeId == 1 ? "Aisle Width " + siteEquipments[i].Option01 + "mm" :
                        STRING_Connected + " " + siteEquipments[i].Option01) +
                        (equipmentTypeId == 1 ? Environment.NewLine + "Door Type " + siteEquipments[i].Option02 : string.Empty),
                        true, STRING_Edit, Constants.ICON_Edit, reportModel.SiteEquipmentOnOpenActionCommand,
                        new SiteEquipmentButtonModel() 
                        { EquipmentTypeId = equipmentTypeId, IsEdit = true, Title = headerTitle, Index = i }
                        ));
                }
            }
        }

        //================================================
        private static string ReportDataProperty(string property)
        {
            // Returns a binding path rooted at the view model. For example, "CsoNumber" gives
            // "ReportData.CsoNumber". Because nameof is used, renaming ReportData updates every
            // path built here.
            return nameof(ReportViewModel.ReportData) + "." + property;
        }

        //************************************************
        private static string ReportDataJobDetailsIndexProperty(string property, int index)
        {
            // For ("SystemTested", 1) this gives "ReportData.JobDetails[1].SystemTested". That
            // indexer path binds to the entry at that position when the binding resolves.
            return ReportDataProperty(nameof(ReportViewModel.ReportData.JobDetails)) + $"[{index}]." + property;
        }
    }
}

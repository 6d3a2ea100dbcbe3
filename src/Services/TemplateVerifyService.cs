/*
 * Builds the read-through verification page for a service report as a tree of MAUI layouts. It
 * reads a ReportViewModel and asks the injected element service for each control. LoadReport wraps
 * what ProcessReport returns in a ScrollView. ProcessReport adds, in order, a warning and header
 * block, one section per chosen equipment type, resolution, RMA, a requirements section for the
 * report type, media and approval. Every control binds by a path string that the two static
 * helpers build under ReportData, so the paths resolve against the view model. Building the page
 * also changes the model: it syncs JobDetails with the selected equipment types and may set
 * ReportVerifiedText.
 */
using CommunityToolkit.Maui.Converters;
using telbevo.Converters;
using telbevo.Data;
using telbevo.ViewModels;

namespace telbevo.Services;

/// <summary>
/// Its only dependency is the element service; all other members are constants or static, so each
/// call builds a new, separate control tree.
/// </summary>
public class TemplateVerifyService(IElementService elementService) : ITemplateVerifyService
{
	private readonly IElementService _elementService = elementService;

	/// <summary>
	/// StyleClass takes a list of class names, so these one-item arrays are reused for the labels
	/// and border of the job duration box.
	/// </summary>
	private readonly static string[] CLASS_Entry = ["Entry"];
	private readonly static string[] CLASS_Question = ["Question"];
	private const string STRING_Optional = "(optional)";
	private const string STRING_Add = "Add";
	private const string STRING_Edit = "Edit";
	private const string STRING_Antennas = "Antennas";
	private const string STRING_Deactivations = "Deactivations";
	private const string STRING_Connected = "Connected";
	private const string STRING_Position = "Position";
	/// <summary>
	/// Gives the abbreviated day name, the day without a leading zero, the abbreviated month and
	/// 24-hour time, with no year.
	/// </summary>
	private const string FORMAT_DateTimeJobDuration = "ddd, d MMM HH:mm";

	/// <summary>
	/// Which sections and controls exist is decided once here from the model's current values;
	/// bindings only toggle visibility, so structural changes such as a new equipment selection
	/// show up only when this is called again.
	/// </summary>
	public ScrollView LoadReport(ReportViewModel _reportModel) =>
		new()
		{
			StyleClass = Constants.CLASS_Default,
			Content = ProcessReport(_reportModel)
		};

	/// <summary>
	/// Every section goes into one outer stack that is returned. Unskilled reports skip straight to
	/// approval, and a report with no equipment type chosen returns early with no approval at all.
	/// </summary>
	private VerticalStackLayout ProcessReport(ReportViewModel _reportModel)
	{
		VerticalStackLayout stack = _elementService.CreateGroupStack();

		// A Mirovo report without asbestos is treated as an aborted call; the same test recurs
		// below to skip the equipment check and the job duration reminder.
		if (_reportModel.ReportData.ReportType == EnumReportTypes.Mirovo && !_reportModel.ReportData.IsAsbestosPresent)
			stack.Add(_elementService.CreateWarningLabel("ABORTED MAINTENANCE CALL"));

		// Unskilled reports get no customer, job, resolution, RMA or media sections, only the
		// approval block further down.
		if (_reportModel.ReportData.ReportType != EnumReportTypes.Unskilled)
		{
			// ReportDataProperty turns the name into the path "ReportData.CsoNumber".
			stack.Add(_elementService.CreateQuestionEntry("Cso Reference No", ReportDataProperty(nameof(ReportData.CsoNumber))));
			stack.Add(_elementService.CreateQuestionEntry("Customer Name", ReportDataProperty(nameof(ReportData.CustomerName))));
			stack.Add(_elementService.CreateQuestionEntry("Customer Location", ReportDataProperty(nameof(ReportData.CustomerLocation))));
			stack.Add(_elementService.CreateQuestionEditor("Address", ReportDataProperty(nameof(ReportData.CustomerAddress))));

			stack.Add(_elementService.CreateSectionHeader("JOB DETAILS"));
			VerticalStackLayout group = _elementService.CreateGroupStack();
			group.Add(_elementService.CreateTextPickerRequest("Scope of Works", ReportDataProperty(nameof(ReportData.ScopeOfWorks)), pickerType: EnumPickerTypes.ScopeOfWorks));
			// This multi-choice picker feeds EquipmentType and EquipmentType_Items, which drive
			// the per-type sections built below.
			group.Add(_elementService.CreateTextPickerRequest("Equipment Type", ReportDataProperty(nameof(ReportData.EquipmentType)), pickerType: EnumPickerTypes.EquipmentType, null, -1, true, true));

			// This early return ends the page here, so nothing below it is built, the approval
			// section and signatures included, until at least one equipment type is chosen. An
			// aborted call has no equipment and goes on to the approval.
			if (_reportModel.ReportData.EquipmentType.Length == 0 && !(_reportModel.ReportData.ReportType == EnumReportTypes.Mirovo && !_reportModel.ReportData.IsAsbestosPresent))
			{
				group.Add(_elementService.CreateReminderLabel("Select at least one Equipment Type to continue."));
				stack.Add(group);
				return stack;
			}

			// Keeps JobDetails in step with the selected items, matched by text: it adds an entry
			// for a newly selected type and removes the entry of a deselected one, and entries for
			// types still selected keep their answers. New entries go at the end. Example: items
			// A, B, C with A and C selected and JobDetails holding [B]: i=0 adds A to give [B, A],
			// i=1 removes B to give [A], i=2 adds C to give [A, C].
			for (int i = 0; i < _reportModel.ReportData.EquipmentType_Items.Length; i++)
			{
				bool isSelected = _reportModel.ReportData.EquipmentType_Items[i].Selected;
				// Any runs at once, so the lambda sees the current value of the loop variable.
				bool isJobDetails = _reportModel.ReportData.JobDetails.Any(x => _reportModel.ReportData.EquipmentType_Items[i].Text == x.EquipmentType);

				if (isSelected && !isJobDetails)
					_reportModel.ReportData.JobDetails.Add(new JobDetailsPerEquipmentTypeViewModel
					{
						EquipmentType = _reportModel.ReportData.EquipmentType_Items[i].Text
					});
				else if (!isSelected && isJobDetails)
					_reportModel.ReportData.JobDetails.Remove(_reportModel.ReportData.JobDetails.First(x => x.EquipmentType == _reportModel.ReportData.EquipmentType_Items[i].Text));
			}

			// The sync above has to run first, because every binding path here embeds the list
			// position, for example "ReportData.JobDetails[1].SectionVisible", and the positions
			// must match the entries being drawn.
			for (int i = 0; i < _reportModel.ReportData.JobDetails.Count; i++)
			{
				string JobDetailsIndexVisible = ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SectionVisible), i);

				#region BASIC_INFO
				// The header toggles this entry's SectionVisible through CommandSectionShowHide,
				// and the sub-group below binds its visibility to the same path, so each equipment
				// section collapses on its own.
				group.Add(_elementService.CreateSectionHeader(_reportModel.ReportData.JobDetails[i].EquipmentType, true, JobDetailsIndexVisible, toggleType: EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));
				VerticalStackLayout subGroup = _elementService.CreateGroupStack(JobDetailsIndexVisible);
				subGroup.Add(_elementService.CreateQuestionEntry("Equipment Make and Model", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.EquipmentMakeAndModel), i)));
				subGroup.Add(_elementService.CreateTextPickerRequest("System Configuration", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemConfiguration), i), pickerType: EnumPickerTypes.SystemConfiguration, groupIndex: i));
				subGroup.Add(_elementService.CreateQuestionEntry("Location of Equipment", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.LocationOfEquipment), i)));

				
				#region NEDAP_INFO
				// Only these two types get a system ID entry. The prompt depends on which of the
				// two it is, and the entry is marked optional both in its text and by isRequired.
				if (_reportModel.ReportData.JobDetails[i].EquipmentType == Constants.STRING_NedapOst ||
					_reportModel.ReportData.JobDetails[i].EquipmentType == Constants.STRING_NedapISense)
				{
					string textEntryNedap = _reportModel.ReportData.JobDetails[i].EquipmentType == Constants.STRING_NedapOst ? "Enter the Easinet Store ID" : "Enter the Device Management System ID";
					subGroup.Add(_elementService.CreateQuestionEntry($"{textEntryNedap} {STRING_Optional}", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.NedapSystemId), i), isRequired: false));
				}
				
				// Although it sits inside the region, this editor is outside the if, so every
				// equipment type gets the network settings field.
				subGroup.Add(_elementService.CreateQuestionEditor("Network Settings : IP, SubNet, Gateway, and Proxies (if known)", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemNetworkSettings), i), false));
				#endregion

				subGroup.Add(_elementService.CreateYesNoButtonQuestion("Have any Settings been changed?", command: null, ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.HasSettingsBeenChanged), i), groupIndex: i));
				// The reminder's visibility binds to the same HasSettingsBeenChanged path as the
				// question above it, through TrueIfBtnIntYesConverter, so it follows the answer
				// without a rebuild.
				subGroup.Add(_elementService.CreateReminderLabel($"A photo of the new settings is required and can be attached at the end of the report.", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.HasSettingsBeenChanged), i), new TrueIfBtnIntYesConverter()));

				#region NEDAP_STORE_INFO
				// This matches any equipment type whose text begins with the prefix, and it is a
				// broader test than the two exact comparisons above. Within it, the NCF question
				// is asked only for the NedapOst type.
				if (_reportModel.ReportData.JobDetails[i].EquipmentType.StartsWith("Nedap"))
				{
					if (_reportModel.ReportData.JobDetails[i].EquipmentType == Constants.STRING_NedapOst)
					{
						subGroup.Add(_elementService.CreateYesNoButtonQuestion("Has a new NCF been completed?",
							command: null, 
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.HasNewNCFCompleted), i), groupIndex: i));
					}
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("Has the Firmware been updated?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.NedapHasFirmwareBeenUpdated), i), groupIndex: i));
					// Two items are required, and the control is shown only while the
					// firmware-updated answer converts to true.
					subGroup.Add(_elementService.CreateMediaButton("Firmware Version Photos",
						Constants.FONT_ICON_Image, "Add Before & After Update",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.NedapFirmwareUpdates,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList,
						isRequired: true,
						groupIndex: i,
						bindVisibilityTo: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.NedapHasFirmwareBeenUpdated), i),
						bindVisibilityToConverter: new TrueIfBtnIntYesConverter(),
						minimumItemsRequired: 2));
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("Is Deactivation Installed?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.DeactivationInstalled), i), groupIndex: i));
					// This question and the till count below both bind their visibility to
					// DeactivationInstalled, so they appear and disappear together.
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("Deactivation Tested and All Working?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.DeactivationTestedWorking), i), groupIndex: i,
							bindVisibilityTo: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.DeactivationInstalled), i),
							converterVisibility: new TrueIfBtnIntYesConverter()));
					subGroup.Add(_elementService.CreateQuestionEntry("Number of Tills:",
						ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.NumberOfTills), i),
						keyboard: Microsoft.Maui.Keyboard.Numeric,
						bindingVisibility: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.DeactivationInstalled), i),
						convertVisibilty: new TrueIfBtnIntYesConverter()));
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("System Tested?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemTested), i), groupIndex: i));
					// Unlike most visibility bindings here, this one goes through
					// TrueIfBtnIntNoConverter on SystemTested.
					subGroup.Add(_elementService.CreateReminderLabel("Provide more details in the Engineer Comment section (steps taken, advice requested – resolved or revisit required and why).", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemTested), i), new TrueIfBtnIntNoConverter()));
					// The questions form a chain: the SystemOnline answer controls whether System
					// Verified shows, and the SystemVerified answer controls the reminder, the
					// verification photo and the store rep question that follow.
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("System Online?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemOnline), i), groupIndex: i));
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("System Verified?",
							command: null,
							ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemVerified), i), groupIndex: i,
							bindVisibilityTo: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemOnline), i),
							converterVisibility: new TrueIfBtnIntYesConverter()));
					subGroup.Add(_elementService.CreateReminderLabel("Provide more details in the Engineer Comment section (steps taken, advice requested – resolved or revisit required and why).", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemVerified), i), new TrueIfBtnIntNoConverter()));
					subGroup.Add(_elementService.CreateMediaButton("System Online Verified Photo",
						Constants.FONT_ICON_Image, "Add Verification Photo",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.NedapSystemVerified,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList,
						isRequired: true,
						groupIndex: i,
						bindVisibilityTo: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemVerified), i),
						bindVisibilityToConverter: new TrueIfBtnIntYesConverter()));
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("System Working and Online Confirmed by Store Rep?",
						command: null,
						ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemVerifiedByStoreRep), i), groupIndex: i,
						bindVisibilityTo: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.SystemVerified), i),
						converterVisibility: new TrueIfBtnIntYesConverter()));
				}
				#endregion

				#region RFID_INFO
				// Only the RFID type gets the overhead reader question, and the count of secured
				// units is shown only when that answer converts to true.
				if (_reportModel.ReportData.JobDetails[i].EquipmentType == Constants.STRING_RFID)
				{
					subGroup.Add(_elementService.CreateYesNoButtonQuestion("Does the system have overhead readers?", null, ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.RFID_HaveOverheadReaders), i), groupIndex: i));
					subGroup.Add(_elementService.CreateQuestionEntry("Check all units that safety clip or lanyard is secure, and enter the number of units checked",
						ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.RFID_NumberLanyardSecured), i), horizontalTextAlignment: TextAlignment.Center,
						keyboard: Microsoft.Maui.Keyboard.Numeric,
						bindingVisibility: ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.RFID_HaveOverheadReaders), i),
						convertVisibilty: new TrueIfBtnIntYesConverter()));
				}
				#endregion 

				// Every equipment section ends with this picker, whatever the type.
				subGroup.Add(_elementService.CreateTextPickerRequest("Works / Fault Reported", ReportDataJobDetailsIndexProperty(nameof(JobDetailsPerEquipmentTypeViewModel.Works_FaultReported), i), pickerType: EnumPickerTypes.WorksFaultReported, groupIndex: i));
				#endregion

				group.Add(subGroup);
			}

			stack.Add(group);

			#region RESOLUTION
			// The header and the group both bind to GroupResolutionVisibility, so the header's
			// toggle command shows and hides the whole group.
			stack.Add(_elementService.CreateSectionHeader("RESOLUTION", true, ReportDataProperty(nameof(ReportData.GroupResolutionVisibility)), toggleType: EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));
			group = _elementService.CreateGroupStack(ReportDataProperty(nameof(ReportData.GroupResolutionVisibility)));
			group.Add(_elementService.CreateTextPickerRequest("Works / Job Status", ReportDataProperty(nameof(ReportData.Work_JobStatus)), pickerType: EnumPickerTypes.WorksJobStatus));
			group.Add(_elementService.CreateQuestionEditor("Engineer Comments", ReportDataProperty(nameof(ReportData.EngineerComments))));
			stack.Add(group);
			#endregion

			#region RMA_INFO
			// This header passes a checkbox binding and no command. The literal "RMA_Collections"
			// path also drives the reminder and most fields below, so they follow the checkbox.
			stack.Add(_elementService.CreateSectionHeader("RMA / COLLECTIONS", false, ReportDataProperty(nameof(ReportData.GroupRmaVisibility)), toggleType: EnumSectionTypeToggles.ShowHide, checkboxBinding: ReportDataProperty("RMA_Collections")));
			group = _elementService.CreateGroupStack(ReportDataProperty(nameof(ReportData.GroupRmaVisibility)));
			group.Add(_elementService.CreateReminderLabel("A photo of the RMA part and its serial number should be attached to the report.", ReportDataProperty("RMA_Collections")));
			group.Add(_elementService.CreateQuestionEntry("CSO Reference No", ReportDataProperty(nameof(ReportData.RMA_CSOReferenceNo)),
				keyboard: Microsoft.Maui.Keyboard.Numeric, bindingVisibility: ReportDataProperty("RMA_Collections"), isRequired: false));
			group.Add(_elementService.CreateQuestionEntry("Equipment", ReportDataProperty(nameof(ReportData.RMA_Equipment)), bindingVisibility: ReportDataProperty("RMA_Collections"), isRequired: false));
			group.Add(_elementService.CreateQuestionEntry("Serial No", ReportDataProperty(nameof(ReportData.RMA_SerialNo)), bindingVisibility: ReportDataProperty("RMA_Collections"), isRequired: false));
			group.Add(_elementService.CreateYesNoButtonQuestion("Equipment Removed from Site?", command: null, ReportDataProperty(nameof(ReportData.RMA_EquipmentRemoved)), bindVisibilityTo: ReportDataProperty("RMA_Collections")));
			// This entry's visibility binds to the RMA_EquipmentRemoved answer through
			// TrueIfBtnIntNoConverter, not to the collections checkbox.
			group.Add(_elementService.CreateQuestionEntry("Location in-Store", ReportDataProperty(nameof(ReportData.RMA_LocationInStore)),
				bindingVisibility: ReportDataProperty("RMA_EquipmentRemoved"), convertVisibilty: new TrueIfBtnIntNoConverter(), isRequired: false));
			group.Add(_elementService.CreateYesNoButtonQuestion("RMA (Pink Label) Completed and attached to Equipment Box", command: null, ReportDataProperty(nameof(ReportData.RMA_PinkLabelCompleted)), bindVisibilityTo: ReportDataProperty("RMA_Collections")));
			stack.Add(group);
			#endregion

			#region PRIRODEX_INFO
			// At most one of the Prirodex, Garderen and Brabera blocks is added, chosen by report
			// type; the #region lines between the branches are preprocessor directives and do not
			// break the if/else chain.
			if (_reportModel.ReportData.ReportType == EnumReportTypes.Prirodex)
			{
				stack.Add(_elementService.CreateSectionHeader("Prirodex Requirements"));
				group = _elementService.CreateGroupStack();
				// No binding is passed for this choice, but the email question below binds its
				// visibility to Prirodex_HowRiskAssessmentComplete.
				group.Add(_elementService.CreateMultipleButtonTextQuestion("How was the Risk Assessment Completed?", ["In-Store System", Constants.STRING_PdfVersion]));
				group.Add(_elementService.CreateMediaButton("Risk Assessment Form Photo",
					Constants.FONT_ICON_Media, "Add Form Photo",
					commandAdd: null,
					commandMediaEditTapped: null,
					mediaType: EnumReportMediaTypes.PhotoPrirodex,
					csoNumber: _reportModel.ReportData.CsoNumber,
					photoItems: _reportModel.ReportData.MediaList,
					isRequired: true));
				// The toolkit's CompareConverter returns true only when the bound value equals
				// ComparingValue, so this question appears only when the PDF option is the stored
				// answer.
				group.Add(_elementService.CreateYesNoButtonQuestion("A copy of the PDF also needs to be emailed to Northwind Service at the following email:\nservice@northwind.example, has this been done?",
					command: null, ReportDataProperty(nameof(ReportData.Prirodex_IsPDFEmailed)),
					bindVisibilityTo: ReportDataProperty(nameof(ReportData.Prirodex_HowRiskAssessmentComplete)),
					isRequired: true,
					converterVisibility: new CompareConverter()
					{
						ComparingValue = Constants.STRING_PdfVersion,
						ComparisonOperator = CompareConverter.OperatorType.Equal,
					}));
				stack.Add(group);
			}
			#endregion

			#region GARDEREN_INFO
			else if (_reportModel.ReportData.ReportType == EnumReportTypes.Garderen)
			{
				stack.Add(_elementService.CreateSectionHeader("Garderen Requirements"));
				group = _elementService.CreateGroupStack();
				// No isRequired is passed here, and the reason entry below is optional, so neither
				// demands input.
				group.Add(_elementService.CreateMediaButton("Maintenance Form Photo",
					Constants.FONT_ICON_Media, "Add Form Photo",
					commandAdd: null,
					commandMediaEditTapped: null,
					mediaType: EnumReportMediaTypes.PhotoGarderenForm,
					csoNumber: _reportModel.ReportData.CsoNumber,
					photoItems: _reportModel.ReportData.MediaList));
				Border plainEntry = _elementService.CreateQuestionEntry("A photo of the Garderen Maintenance Form is Required, if it can not be added to this report, indicate a reason:", ReportDataProperty(nameof(ReportData.Garderen_FormReason)), isRequired: false);
				group.Add(plainEntry);
				stack.Add(group);
			}
			#endregion

			#region BRABERA_INFO
			else if (_reportModel.ReportData.ReportType == EnumReportTypes.Brabera)
			{
				stack.Add(_elementService.CreateSectionHeader("Brabera Requirements"));
				group = _elementService.CreateGroupStack();
				// A count control whose number is stored in Brabera_ListCount and shown with the
				// given suffix.
				group.Add(_elementService.CreateSingleButtonCountWithText("Scanner Gun List by Tills", ReportDataProperty(nameof(ReportData.Brabera_ListCount)), " Tills Inspected"));
				group.Add(_elementService.CreateYesNoButtonQuestion("Is this an RX / TX board fault?", command: null, ReportDataProperty(nameof(ReportData.Brabera_RxTxFault))));
				group.Add(_elementService.CreateMediaButton("Provide photo of affected PCB",
					Constants.FONT_ICON_Chip, "Add PCB Photo",
					commandAdd: null,
					commandMediaEditTapped: null,
					mediaType: EnumReportMediaTypes.PhotoBraberaRxTxFault,
					csoNumber: _reportModel.ReportData.CsoNumber,
					photoItems: _reportModel.ReportData.MediaList,
					isRequired: true,
					bindVisibilityTo: ReportDataProperty(nameof(ReportData.Brabera_RxTxFault)),
					bindVisibilityToConverter: new TrueIfBtnIntYesConverter()));
				stack.Add(group);
			}
			#endregion

			#region MEDIA_INFO
			stack.Children.Add(_elementService.CreateSectionHeader("PHOTOS & VIDEOS", true, ReportDataProperty(nameof(ReportData.GroupMediaVisibility)), toggleType: EnumSectionTypeToggles.ShowHide, _reportModel.CommandSectionShowHide));
			group = _elementService.CreateGroupStack(ReportDataProperty(nameof(ReportData.GroupMediaVisibility)));

			// Each media button below is added only when MediaList already holds at least one item
			// of its type, and the asbestos one also needs IsAsbestosPresent. With no media
			// attached the group stays empty under its header. The asbestos photo is required only
			// for Mirovo reports.
			if (_reportModel.ReportData.IsAsbestosPresent)
			{
				if (_reportModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.PhotoAsbestos))
				{
					group.Add(_elementService.CreateMediaButton("Photo of Asbestos Register",
						Constants.FONT_ICON_Asbestos, "Add Asbestos Photo",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.PhotoAsbestos,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList,
						isRequired: _reportModel.ReportData.ReportType == EnumReportTypes.Mirovo));
				}
			}
			if (_reportModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.PhotoJob))
			{
				group.Add(
					_elementService.CreateMediaButton("Job Photos (up to 8)",
						Constants.FONT_ICON_Image, "Add Job Photos",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.PhotoJob,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList));

			}
			if (_reportModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.PhotoSystemSetting))
			{
				group.Add(
					_elementService.CreateMediaButton("System Setting Screens Photos (up to 4)",
						Constants.FONT_ICON_Image, "Add Screen Photos",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.PhotoSystemSetting,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList));

			}
			if (_reportModel.ReportData.MediaList.Any(x => x.MediaType == EnumReportMediaTypes.Video))
			{
				group.Add(
					_elementService.CreateMediaButton("Add Video (up to 10 seconds long)",
						Constants.FONT_ICON_Video, "Add Short Video",
						commandAdd: null,
						commandMediaEditTapped: null,
						mediaType: EnumReportMediaTypes.Video,
						csoNumber: _reportModel.ReportData.CsoNumber,
						photoItems: _reportModel.ReportData.MediaList));

			}

			stack.Add(group);
			#endregion
		}

		#region SIGNATURE_INFO
		// The approval block is built for every report type, but it is reached only if the early
		// return above did not fire.
		stack.Children.Add(_elementService.CreateSectionHeader("APPROVAL"));

		VerticalStackLayout group2 = _elementService.CreateGroupStack();

		// Days are folded into hours so durations over a day still add up. Example: 09:15 to 11:05
		// the next day is 1 day, 1 hour and 50 minutes, so hours = 25 and the text is "25 hours
		// and 50 mins". Zero or one hour reads "hour", and an end before the start gives negative
		// numbers.
		TimeSpan duration = (_reportModel.ReportData.DateOfEventsEnd - _reportModel.ReportData.DateOfEventsStart);
		int hours = (duration.Days * 24) + duration.Hours;
		string timeDiff = $"{hours} hour{(hours > 1 ? "s" : string.Empty)} and {duration.Minutes:D2} mins";

		// The box is built once and added in whichever branch runs, between the reminder and the
		// approval signature.
		Border border = new()
		{
			StyleClass = CLASS_Entry,
			Content = new VerticalStackLayout()
			{
				new Label() { StyleClass = CLASS_Question, Text = "Job Duration" },
				new Label() { StyleClass = CLASS_Entry, HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center, Text = $"{_reportModel.ReportData.DateOfEventsStart.ToString(FORMAT_DateTimeJobDuration)} to {_reportModel.ReportData.DateOfEventsEnd.ToString(FORMAT_DateTimeJobDuration)}\n\n{timeDiff}", FontSize = 16 }
			}
		};

		// Non-Unskilled reports add an engineer signature first and skip the duration reminder on
		// aborted calls; Unskilled reports always show the reminder. Both branches pass 9 and the
		// tap command for the final signature.
		if (_reportModel.ReportData.ReportType != EnumReportTypes.Unskilled)
		{
			group2.Add(_elementService.CreateSignatureRequest("Engineer Signature", 8, _reportModel.ReportData.MediaList));
			
			if (_reportModel.ReportData.ReportType != EnumReportTypes.Mirovo || _reportModel.ReportData.IsAsbestosPresent)
				group2.Add(_elementService.CreateReminderLabel(_reportModel.ReportData.JobDurationReminderText, ReportDataProperty(nameof(_reportModel.ReportData.JobDurationReminderVisible))));

			group2.Add(border);
			group2.Add(_elementService.CreateSignatureRequest("Customer Signature of Approval", 9, _reportModel.ReportData.MediaList, _reportModel.CommandSignatureTapped));
		}
		else
		{
			group2.Add(_elementService.CreateReminderLabel(_reportModel.ReportData.JobDurationReminderText, ReportDataProperty(nameof(_reportModel.ReportData.JobDurationReminderVisible))));

			group2.Add(border);
			group2.Add(_elementService.CreateSignatureRequest("Servicer Signature of Approval", 9, _reportModel.ReportData.MediaList, _reportModel.CommandSignatureTapped));
		}

		// Takes the filename of the first customer signature item; null or an empty name means no
		// signature yet.
		string? sigCheck = _reportModel.ReportData.MediaList.Where(x => x.MediaType == EnumReportMediaTypes.SignatureCustomer).Select(x => x.Filename).FirstOrDefault();
		
		// Only once that signature has a filename is the verified text set on the model and the
		// submit button added, bound to that text and to CommandSubmitVerifiedReport.
		if ((sigCheck?.Length ?? 0) > 0)
		{
			_reportModel.ReportData.ReportVerifiedText = "Service report has been reviewed & approved";
			group2.Add(_elementService.CreateVerifyReportButton(ReportDataProperty(nameof(ReportData.ReportVerifiedText)), _reportModel.CommandSubmitVerifiedReport));
		}
		#endregion

		stack.Add(group2);
		return stack;
	}

	/// <summary>
	/// Prefixes a ReportData member name with the view model property, for example
	/// "ReportData.EngineerComments".
	/// </summary>
	static string ReportDataProperty(string property) => $"{nameof(ReportViewModel.ReportData)}.{property}";

	/// <summary>
	/// Builds an indexed path into JobDetails, for example "ReportData.JobDetails[0].SystemTested",
	/// so the index must match the entry's current position in the list.
	/// </summary>
	static string ReportDataJobDetailsIndexProperty(string property, int index) => $"{ReportDataProperty(nameof(ReportData.JobDetails))}[{index}].{property}";
}

/*
 * Walks the user through creating a report as a series of steps, each of which replaces the page
 * content: pick a report type, pick a scope of work, answer the asbestos question, then enter a
 * Cso number. Unskilled reports get a fixed scope list and jump straight to the Cso step. Cloud
 * reports start at the asbestos question. Answering it saves the report and the on-device Cso list
 * in the background and queues a mark-as-downloaded request. Successful paths end in
 * LoadReportAsync, which navigates to ReportPage with the same ReportData. Each command and the
 * title icon act only when BusyHelper.IsBusy() returns false.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Input;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

using Label = Microsoft.Maui.Controls.Label;

namespace telbevo.Views;

public class CreateReportPage : BasePage<CreateReportViewModel>
{
	#region Declarations

	readonly IDataService _dataService;
	readonly IElementService _elementService;
	readonly IJsonService _jsonService;
	readonly IServerQueueService _serverQueueService;
	readonly IValidationService _validationService;

	const string STRING_IndexStart = "ReportTypes[";
	const string STRING_IndexEnd = "].";
	const string STRING_Create = "Create";
	const string ERROR_Default = "Unable to save/load report locally, please re-open the app to try again.";
	const string ERROR_LoadList = "Unable to load list of customer templates.";

	/// <summary>
	/// Style class lists reused by every item the report type template builds.
	/// </summary>
	readonly string[] CLASS_CreateReport;
	readonly string[] CLASS_CreateReportImage;

	#endregion

	#region Constructors

	public CreateReportPage(IDataService dataService, IElementService elementService, IJsonService jsonService,
		IThemeService themeService, IServerQueueService serverQueueService, IValidationService validationService) : base(themeService)
	{
		_dataService = dataService;
		_elementService = elementService;
		_jsonService = jsonService;
		_serverQueueService = serverQueueService;
		_validationService = validationService;

		CLASS_CreateReport = ["CreateReport"];
		CLASS_CreateReportImage = ["CreateReportImage"];
	}

	#endregion

	#region Overrides

	protected override async Task BuildContentAsync()
	{
		// This page's required fields belong to no validation list (0 records nothing), so they
		// do not land in the report's.
		_elementService.ValidationListType = 0;

		// Local reports begin by choosing a report type, while cloud reports go straight to the
		// asbestos question.
		if (!ViewModel.IsCloud)
		{
			await ShowStatusAsync("Loading...");
			// The report type list is read off the UI thread while the loading status is shown.
			await Task.Run(() =>
			{
				ViewModel.ReportTypes = _dataService.LoadReportTypeList();
			});
			// A non-empty list passes an empty message, and an empty list passes ERROR_LoadList.
			await UpdateStatusPopupForDismisalAsync(ViewModel.ReportTypes.Length > 0 ? string.Empty : ERROR_LoadList);

			var collectionView = new CollectionView
			{
				StyleClass = Constants.CLASS_Default,
				ItemsSource = ViewModel.ReportTypes,
				ItemTemplate = new DataTemplate(() =>
				{
					var image = new Image
					{
						StyleClass = CLASS_CreateReportImage,
					};
					image.SetBinding(Image.SourceProperty, nameof(ReportTypeListViewModel.ImageUrl));

					var border = new Border
					{
						StyleClass = CLASS_CreateReportImage,
						Content = image
					};

					var label = new Label
					{
						StyleClass = CLASS_CreateReport,
					};
					label.SetBinding(Label.TextProperty, nameof(ReportTypeListViewModel.Name));

					var box = new BoxView
					{
						StyleClass = CLASS_CreateReport,
					};

					var tapGestureRecognizer = new TapGestureRecognizer
					{
						Command = SelectionChangedCommand
					};
					// The "." path binds the parameter to the item itself, so
					// SelectionChangedCommand receives that row's ReportTypeListViewModel.
					tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

					var grid = new Grid
					{
						StyleClass = CLASS_CreateReport,
						Children = { label, border, box }
					};
					grid.GestureRecognizers.Add(tapGestureRecognizer);
					return grid;
				})
			};
			// ItemsSource is also bound through BindingContext to the view model's ReportTypes
			// property, not only set once from it.
			collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(CreateReportViewModel.ReportTypes));
			collectionView.BindingContext = ViewModel;

			await AddContentAsync(collectionView);
		}
		else
		{
			await UpdateStatusPopupForDismisalAsync("If unknown at this time, click the back arrow to exit.");
			await Step3AsbestosAsync();
		}
	}

	protected override async Task ExecuteTitleIconTappedAsync()
	{
		if (!BusyHelper.IsBusy())
		{
			bool success = false;
			// Content is expected to be a Grid whose third child is the stack added by
			// Step4CsoNumberAsync. The second child of that stack is the Border of the Cso
			// question holding the Entry.
			var border = (Border)((VerticalStackLayout)((Grid)Content).Children[2]).Children[1];
			((Entry)((VerticalStackLayout)border.Content).Children[1]).Unfocus();
			// For example, "12a" fails parsing, and "0" or "-3" fails the range check. A number
			// already used by a report on this device fails the lookup. Only a positive, unused
			// number is stored and opens the report.
			if (!int.TryParse(ViewModel.CsoNumber, out int cso))
			{
				_validationService.ApplyFailedValidationOnView(border, "Cso must be numerical only");
			}
			else if (cso <= 0)
			{
				_validationService.ApplyFailedValidationOnView(border, "Cso must be greater then 0");
			}
			else if (_dataService.CheckIfCsoExists(cso))
			{
				_validationService.ApplyFailedValidationOnView(border, "Cso is already assigned to a report on this device, either submit first or delete it.");
			}
			else
			{
				success = true;
				ViewModel.ReportData.CsoNumber = cso;

				await ShowStatusAsync("Processing...");
				await LoadReportAsync();
			}

			// The busy flag is released here only on failure, and on success navigation follows
			// with it still held.
			if (!success)
			{
				BusyHelper.IsNotBusyNow();
			}

			await UpdateStatusPopupForDismisalAsync(string.Empty);
		}
	}

	protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
	{
		// StrongReferenceMessenger keeps strong references to its recipients, so every
		// registration for this page is dropped on leaving.
		StrongReferenceMessenger.Default.UnregisterAll(this);
		base.OnNavigatedFrom(args);
	}

	#endregion

	#region Helpers

	async Task Step2ScopeOfWorksAsync()
	{
		if (ViewModel.ReportData.ReportType == EnumReportTypes.Unskilled)
		{
			// Unskilled reports get a fixed three-item scope and skip both the scope question and
			// the asbestos question.
			ViewModel.ReportData.ScopeOfWorks_Items = [
				new () { Text = Constants.STRING_KitDeinstallation },
				new () { Text = Constants.STRING_KitRemoval },
				new () { Text = Constants.STRING_KitDelivery }
			];

			await Step4CsoNumberAsync();
		}
		else
		{
			await RemoveContentAsync();

			var vs = new VerticalStackLayout
			{
				StyleClass = Constants.CLASS_Default,
				Children = {
					_elementService.CreateMultipleButtonTextQuestion("Select Scope of Work",
						ViewModel.ReportData.ScopeOfWorks_Items.Select(x => x.Text).ToArray(), ScopeOfWorksCommand)
				}
			};

			await AddContentAsync(vs);
		}
	}

	async Task Step3AsbestosAsync()
	{
		await RemoveContentAsync();

		var vs = new VerticalStackLayout
		{
			StyleClass = Constants.CLASS_Default,
			Children = {
				_elementService.CreateYesNoButtonQuestion("Is Asbestos Register Present?", AsbestosCommand,
					nameof(CreateReportViewModel.IntAsbestosPresent))
			}
		};

		await AddContentAsync(vs);
	}

	async Task Step4CsoNumberAsync()
	{
		await RemoveContentAsync();

		var vs = new VerticalStackLayout
		{
			StyleClass = Constants.CLASS_Default,
			Children = {
				new Label
				{
					Text = "Cso Number can not be changed once entered.",
					HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center
				},
				_elementService.CreateQuestionEntry("Enter Cso Number", nameof(CreateReportViewModel.CsoNumber), true,
					horizontalTextAlignment: Microsoft.Maui.TextAlignment.Center, keyboard: Microsoft.Maui.Keyboard.Numeric
				)
			}
		};

		// The photo prompt is added only when the asbestos answer was yes.
		if (ViewModel.ReportData.IsAsbestosPresent)
		{
			vs.Add(_elementService.CreateMediaButton(
				"Don't forget to take a photo of the asbestos register with your signature when requested.", "\uE91C", "Abestos Photo",
				null, null, 0, 0, [], false));
		}

		// Shows the Save title icon, whose tap runs ExecuteTitleIconTappedAsync to validate the
		// number.
		ViewModel.TitleViewIconText = "Save";
		ViewModel.TitleViewIcon = Constants.ICON_Check;
		ViewModel.TitleViewIconVisible = true;

		await AddContentAsync(vs);

		((Entry)((VerticalStackLayout)((Border)vs.Children[1]).Content).Children[1]).Focus();
	}

	async Task LoadReportAsync()
	{
		// The new ReportViewModel is given the same ReportData object, so every choice made on
		// this page carries over.
		var parameters = CreateNavParameters(new ReportViewModel(_jsonService, _validationService)
		{
		    ReportData = ViewModel.ReportData
		});
		await Shell.Current.GoToAsync($"//{nameof(ReportPage)}", parameters);
	}

	async Task UpdateReportAsync()
	{
		await ShowStatusAsync("Processing...");
		// The report file and the Cso list are written off the UI thread. The result is true only
		// when both saves succeed.
		if (await Task.Run(async () =>
		{
		    var success = true;
		    if (!_dataService.SaveReportCsoFile(ViewModel.ReportData))
		    {
		        success = false;
		    }
		    else
		    {
		        var csoListOnApp = _dataService.LoadCsoListOnApp();
		        for (int i = 0; i < csoListOnApp.Count; i++)
		        {
		            // Only the first entry with a matching Cso is changed. With no match, the list
		            // is saved back as loaded.
		            if (csoListOnApp[i].CsoNumber == ViewModel.ReportData.CsoNumber)
		            {
		                // only set the values on the list we need as we should only be editing very simple values that are quick tp check in other areas such as in the report history page
		                csoListOnApp[i].ConfirmedCloudAsbestos = true;
		                csoListOnApp[i].IsCloudReport = false;
		                // The report date is taken from the entry's scheduled visit date.
		                csoListOnApp[i].ReportDate = csoListOnApp[i].ScheduledVisitDate;
		                break;
		            }
		        }

		        if (!_dataService.SaveCsoListOnAppFile(csoListOnApp))
		        {
		            success = false;
		        }
		        else
		        {
		            // The mark-as-downloaded request is queued only after the Cso list has been
		            // saved.
		            await _serverQueueService.AddToAndProcessQueueAsync(ViewModel.ReportData.CsoNumber, EnumQueueTypes.MarkAsDownloaded);
		        }

		    }

		    return success;
		}))
		{
		    await LoadReportAsync();
		}
		else
		{
		    // The alert is shown on the main thread, and busy is released because no navigation
		    // follows.
		    await MainThread.InvokeOnMainThreadAsync(async () => await DisplayAlert("Error", ERROR_Default, "Ok"));
		    BusyHelper.IsNotBusyNow();
		}
		await UpdateStatusPopupForDismisalAsync("");
	}

	#endregion

	#region Commands

	ICommand SelectionChangedCommand => new Command<ReportTypeListViewModel>(async (x) =>
	{
		if (!BusyHelper.IsBusy())
		{
			// The customer name is kept only for types above Generic other than JobLog. For any
			// other type it is cleared.
			ViewModel.ReportData.CustomerName = x.Id > EnumReportTypes.Generic && x.Id != EnumReportTypes.JobLog ? x.Name : string.Empty;
			// An Id of 19 is stored as Unskilled, so it takes the Unskilled shortcut in
			// Step2ScopeOfWorksAsync.
			ViewModel.ReportData.ReportType = x.Id == 19 ?
				EnumReportTypes.Unskilled : x.Id;

			await Step2ScopeOfWorksAsync();

			BusyHelper.IsNotBusyNow();
		}
	});


	ICommand ScopeOfWorksCommand => new Command<CommandButtonModel>(async (x) =>
	{
		if (!BusyHelper.IsBusy())
		{
			ViewModel.ReportData.ScopeOfWorks = x.Value;
			// First throws if no scope item has the pressed button's text. Otherwise the matching
			// item is flagged Selected alongside the stored ScopeOfWorks text.
			ViewModel.ReportData.ScopeOfWorks_Items.First(y => y.Text == x.Value).Selected = true;

			await Step3AsbestosAsync();

			BusyHelper.IsNotBusyNow();
		}
	});


	ICommand AsbestosCommand => new Command<CommandButtonModel>(async (x) =>
	{
		if (!BusyHelper.IsBusy())
		{
			// The answer is true only when the button text equals Constants.BtnTextYes.
			ViewModel.ReportData.IsAsbestosPresent = x.Value == Constants.BtnTextYes;

			// On the cloud path busy is released only inside UpdateReportAsync, and only when
			// saving fails.
			if (!ViewModel.IsCloud)
			{
				await Step4CsoNumberAsync();
				
				BusyHelper.IsNotBusyNow();
			}
			else
			{
				await UpdateReportAsync();
			}
		}
	});

	#endregion
}

/*
 * Loads the current van stock from the server and lets it be entered and submitted once.
 * BuildContentAsync fetches the equipment list on a background thread, then draws each item with
 * its name, SKU and quantity. The quantity can be edited until the PREF_VanStockSetup preference
 * is set, and is read-only after that. The title icon submits the list, sets that preference only
 * when this call posted the data, and rebuilds the whole page if the submission fails.
 */
using System.Collections.ObjectModel;
using telbevo.Data;
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Helpers;

namespace telbevo.Views;

public class VanStockPage : BasePage<VanStockViewModel>
{
	readonly IVanstockService _vanstockService;

	public VanStockPage(
		IThemeService themeService,
		IVanstockService vanstockService) : base(themeService)
	{
		_vanstockService = vanstockService;
	}

	protected override async Task BuildContentAsync()
	{
		// StatusPopUp
		await ShowStatusAsync("Loading...", false);

		// The fetch runs off the UI thread. A null result leaves ViewModel.List as it was.
		await Task.Run(async () =>
		{
			var vanStockGroup = await _vanstockService.GetVanStockFromSMSAsync();
			if (vanStockGroup != null)
			{
				ViewModel.List = new ObservableCollection<EngAppCurrentVanStockViewModel>(vanStockGroup.Equipments);
			}
		});

		// PREF_VanStockSetup is set after a successful submission, and from then on quantities are
		// shown read-only and saving is blocked.
		var readOnly = Preferences.Get(Constants.PREF_VanStockSetup, false);

		var collectionView = new CollectionView
		{
			StyleClass = Constants.CLASS_Default,
			ItemsSource = ViewModel.List,
			ItemTemplate = new DataTemplate(() =>
			{
				var labelSKU = new Label();
				labelSKU.StyleClass = CLASS_Vanstock;
				labelSKU.SetBinding(Label.TextProperty, nameof(EngAppCurrentVanStockViewModel.SKU));

				var labelName = new Label();
				labelName.StyleClass = CLASS_VanstockName;
				labelName.SetBinding(Label.TextProperty, nameof(EngAppCurrentVanStockViewModel.EquipmentName));

				// The quantity view is chosen once per row: a Label when read-only, otherwise an
				// Entry whose Text binding writes typed quantities back to the item.
				View? viewStockQty = null;

				if (readOnly)
				{
					var labelQty = new Label();
					labelQty.StyleClass = CLASS_VanstockQty;
					viewStockQty = labelQty;
					viewStockQty.SetBinding(Label.TextProperty, nameof(EngAppCurrentVanStockViewModel.Quantity));
				}
				else
				{
					var entryQty = new Entry();
					entryQty.StyleClass = CLASS_VanstockQty;
					viewStockQty = entryQty;
					viewStockQty.SetBinding(Entry.TextProperty, nameof(EngAppCurrentVanStockViewModel.Quantity));
				}

				var verticalStackLayout = new VerticalStackLayout
				{
					Children =
					{
						labelName,
						labelSKU
					}
				};

				var line = new BoxView();
				line.StyleClass = Constants.CLASS_Default;

				var gridContent = new Grid
				{
					StyleClass = CLASS_Vanstock,

					Children =
					{
						verticalStackLayout,
						viewStockQty,
						line
					}
				};

				// The separator spans both grid columns, under the name and the quantity.
				gridContent.SetColumnSpan(line, 2);

				return gridContent;
			})
		};
		collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(VanStockViewModel.List), BindingMode.Default);
		collectionView.BindingContext = ViewModel;

		await AddContentAsync(
			collectionView
			);

		// Three messages: items present and read-only asks the user to report discrepancies, no
		// items means the fetch failed, and otherwise the user is asked to enter stock and Save.
		await UpdateStatusPopupForDismisalAsync(ViewModel.List.Count > 0 && readOnly ? "If there are any discrepancies, contact Fabrikam for update instructions" : ViewModel.List.Count == 0 ? "Unable to Get Van Stock from Server, check network connection and try again" : "Enter your current Van Stock below, click Save when done");
	}

	protected override async Task ExecuteTitleIconTappedAsync()
	{
		// Once PREF_VanStockSetup is true, the save icon does nothing, so stock is submitted only
		// once.
		if (BusyHelper.IsBusy() || Preferences.Get(Constants.PREF_VanStockSetup, false))
			return;

		await ShowStatusAsync("Submitting Van Stock...", false);

		// The submission runs off the UI thread and returns flags, read as result[0] and
		// result[1].
		var result = await Task.Run(async () =>
		{
			return await _vanstockService.SubmitVanStockAsync(ViewModel.List);
		});
		// result[0] reports whether the submission started, and result[1] whether this call posted
		// the data. A result that already existed also counts as success and leaves, but does not
		// set PREF_VanStockSetup.
		if (result[0]) // init success
		{
			var msg = string.Empty;
			if (result[1])			// post success
			{
				msg = "Van stock was submitted successfully.";
				Preferences.Set(Constants.PREF_VanStockSetup, true);
			}
			else					// already posted
			{
				msg = "Van stock already exists on server.";
			}
			CallDisplayAlertFromMainThread("Success", msg, "Ok");
			await Shell.Current.GoToAsync("..");
		}
		else						// init fail
		{
			// repopulate with old numbers
			await RemoveContentAsync();
			// Rebuilding runs the server fetch again, so the rows show what the server returns
			// rather than the values just typed.
			await BuildContentAsync();
			CallDisplayAlertFromMainThread("Error", "Unable to submit.", "Ok");
		}
		// Runs on both the success and the failure path, after the navigation or the rebuild.
		BusyHelper.IsNotBusyNow();
	}

	/// <summary>
	/// Style class arrays for the row grid, the name label and the quantity view.
	/// </summary>
	static readonly string[] CLASS_Vanstock = ["Vanstock"];
	static readonly string[] CLASS_VanstockName = ["VanstockName"];
	static readonly string[] CLASS_VanstockQty = ["VanstockQty"];
}

/*
 * Lets the user record how much van stock was used on a report, against the current stock list
 * fetched from the server. BuildContentAsync fetches that list and pre-fills each row with the
 * quantity already saved on the report for the same equipment id. The rows are shown in a
 * collection view with an editable quantity entry. Saving through the title icon writes the parsed
 * quantities back into the report's van stock data and navigates back with the view model. Leaving
 * compares entered against saved quantities, and if they differ the user chooses between saving
 * and leaving.
 */
using CommunityToolkit.Mvvm.Input;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;
using System.Collections.ObjectModel;

namespace telbevo.Views;

public class ReportVanStockUsagePage :
    BasePage<ReportVanStockUsageViewModel>
{
    public ReportVanStockUsagePage(
        IComparerService comparerService,
        IThemeService themeService,
        IValidationService validationService,
        IVanstockService vanstockService) : base(themeService)
    {
        _comparerService = comparerService;
        _validationService = validationService;
        _vanstockService = vanstockService;

        VanStockDataOriginal = new EngAppVanStockWithCsoIdsModel();
    }

    protected override async Task BuildContentAsync()
    {
        await RemoveContentAsync();
        await ShowStatusAsync("Loading...");

        // Keeps the report's van stock reference so leaving without saving can put it back on the
        // view model.
        VanStockDataOriginal = ViewModel.VanStockData;

        await Task.Run(async () =>
        {
            EngAppCurrentVanStockGroupModel? result = await _vanstockService.GetVanStockFromSMSAsync();
            if (result is not null)
            {
                // Builds one row per server equipment item, matching saved usage by
                // InventoryEquipmentId. Example: server id 7 with quantity 5 and saved usage 2
                // gives SKU "Remaining: 5" and Quantity "2". With no saved entry, FirstOrDefault
                // yields 0 and the entry is left blank.
                var list = result.Equipments.Select(x => new ReportVanStockListItemViewModel
                {
                    InventoryEquipmentId = x.InventoryEquipmentId,
                    EquipmentName = x.EquipmentName,
                    SKU = $"{STRING_Remaining}{x.Quantity}",
                    Quantity = ViewModel.VanStockData.EquipmentList
                        .Where(y => y.InventoryEquipmentId == x.InventoryEquipmentId)
                        .Select(y => y.Quantity).FirstOrDefault() == 0 ? string.Empty 
                        : ViewModel.VanStockData.EquipmentList
                        .Where(y => y.InventoryEquipmentId == x.InventoryEquipmentId)
                        .Select(y => y.Quantity).FirstOrDefault().ToString(),
                });

                // If the fetch returns null the list stays empty, and saving keeps the usage saved
                // before.
                ViewModel.List = new ObservableCollection<ReportVanStockListItemViewModel>(list);
            }
        });

        // Each row stacks name over remaining stock, puts the quantity entry beside it, and has a
        // BoxView spanning both columns. The entry's Text binding writes typed values back into
        // the row's Quantity string.
        ViewModel.CV = new CollectionView
        {
            StyleClass = Constants.CLASS_Default,
            ItemsSource = ViewModel.List,
            ItemTemplate = new DataTemplate(() =>
            {
                var sku = new Label { StyleClass = CLASS_Vanstock };
                sku.SetBinding(Label.TextProperty, nameof(ReportVanStockListItemViewModel.SKU));
                var name = new Label { StyleClass = CLASS_VanstockName };
                name.SetBinding(Label.TextProperty, nameof(ReportVanStockListItemViewModel.EquipmentName));
                var qty = new Entry { StyleClass = CLASS_VanstockQty };
                qty.SetBinding(Entry.TextProperty, nameof(ReportVanStockListItemViewModel.Quantity));


                VerticalStackLayout nameSkuLayout = new VerticalStackLayout()
                    {
                        Children =
                        {
                            name,
                            sku
                        }
                    };

                var boxView = new BoxView { StyleClass = Constants.CLASS_Default };

                var grid = new Grid { StyleClass = CLASS_Vanstock };
                grid.Children.Add(nameSkuLayout);
                grid.Children.Add(qty);
                grid.Children.Add(boxView);

                grid.SetColumnSpan(boxView, 2);
                return grid;
            })
        };
        // Besides the direct ItemsSource assignment, the source is bound to List with the view
        // model as context.
        ViewModel.CV.SetBinding(ItemsView.ItemsSourceProperty, nameof(ViewModel.List));
        ViewModel.CV.BindingContext = ViewModel;

        await AddContentAsync(ViewModel.CV);
        await UpdateStatusPopupForDismisalAsync(STATUS_HowTo);
    }

    /// <summary>
    /// Saving needs the busy flag clear. Values that do not parse as int, including blank entries,
    /// are stored as 0.
    /// </summary>
    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            await ShowStatusAsync("Saving...");
            // model refers to the view model's own VanStockData, so assigning EquipmentList below
            // changes the data passed back on navigation.
            EngAppVanStockWithCsoIdsModel model = ViewModel.VanStockData;

            List<EngAppEquipmentList> equipList = await Task.Run(() =>
            {
                return ViewModel.List.Select(x => new EngAppEquipmentList
                {
                    InventoryEquipmentId = x.InventoryEquipmentId,
                    Quantity = int.TryParse(x.Quantity, out int result) ? result : 0
                }).ToList();
            });

            // With no list from the server (the fetch failed) the saved usage is kept.
            if (equipList.Count > 0)
                model.EquipmentList = equipList;

            await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, nameof(ReportVanStockUsagePage)));
            await UpdateStatusPopupForDismisalAsync("");
        }
    }

    /// <summary>
    /// Always returns false. Leaving is carried out here by saving or by navigating back directly.
    /// </summary>
    protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            // Both sides are sorted by equipment id before comparing. With no saved usage, the
            // original is taken as all zeros of the same length, so an untouched new list counts
            // as unchanged. Example: entries [0, 3] against none give [0, 0] vs [0, 3], which
            // differ.
            var saveChanges = !await Task.Run(() =>
            {
                var newVals = ViewModel.List.OrderBy(x => x.InventoryEquipmentId).Select(x => int.TryParse(x.Quantity, out int result) ? result : 0).ToArray();
                var originalVals = ViewModel.VanStockData.EquipmentList.OrderBy(x => x.InventoryEquipmentId).Select(x => x.Quantity).ToArray();
                if (originalVals.Length == 0)
                {
                    originalVals = new int[newVals.Length];
                }
                return _comparerService.AreIntArraysEqual(originalVals, newVals);
            });

            if (saveChanges)
            {
                // The alert returns true for "Leave", so saveChanges stays true only when the user
                // picks "Save".
                saveChanges = !await DisplayAlert("Confirm", "Leave without saving changes?", "Leave", "Save");
            }

            if (saveChanges)
            {
                // Clears the busy flag at once so the save call's busy check does not skip the
                // save.
                BusyHelper.IsNotBusyImmediately();
                await ExecuteTitleIconTappedAsync();
            }
            else
            {
                ViewModel.VanStockData = VanStockDataOriginal;
                await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, nameof(ReportVanStockUsagePage)));
            }
        }

        return false;
    }

    /// <summary>
    /// Returning true stops the default back navigation; the confirmation runs on the main thread
    /// through BackButtonLeaveConfirmAsync.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await BackButtonLeaveConfirmAsync();
        });

        return true;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
    }

    private readonly IComparerService _comparerService;
    private readonly IValidationService _validationService;
    private readonly IVanstockService _vanstockService;


    private const string EVENT_Focused = nameof(Entry.Focused);
    private const string EVENT_Unfocused = nameof(Entry.Unfocused);
    private const string STATUS_HowTo = "Enter van stock quantity used on the right.";
    private const string STRING_Remaining = "Remaining: ";
    private const string STRING_0 = "0";
    /// <summary>
    /// Van stock reference captured when content is built and restored when the user leaves without
    /// saving.
    /// </summary>
    private EngAppVanStockWithCsoIdsModel VanStockDataOriginal;


    private static readonly string[] CLASS_Vanstock = new string[] { "Vanstock" };
    private static readonly string[] CLASS_VanstockName = new string[] { "VanstockName" };
    private static readonly string[] CLASS_VanstockQty = new string[] { "VanstockQty" };
}

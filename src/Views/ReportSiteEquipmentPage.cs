/*
 * Edit page for one site equipment item whose fields are bound to the view model's SelectedItem.
 * PreContentBuiltAsync loads the global lists, snapshots the item as JSON and writes any picker
 * page result into Type, Location, Option01 or Option02. BuildContentAsync builds the fields for
 * the item's equipment type and registers their validations with the element service. Saving
 * validates and goes back with RefreshReport set, deleting goes back with Id set to -1, and
 * leaving compares the snapshot with the current item to decide whether to prompt.
 */
using System.Linq;

using telbevo.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

public class ReportSiteEquipmentPage : BasePage<ReportSiteEquipmentViewModel>, IQueryAttributable
{
    // Services

    readonly IComparerService _comparerService;
    readonly IDataService _dataService;
    readonly IElementService _elementService;
    readonly IJsonService _jsonService;
    readonly IValidationService _validationService;

    /// <summary>
    /// Points at the element service's site equipment validation list after each build; it is
    /// checked on save.
    /// </summary>
    RegularValidationSiteEquipmentModel ValidationList = new();

    // Constants

    const string STRING_Type = "Type";
    const string STRING_Location = "Location";
    const string STRING_Quantity = "Quantity";
    const string STRING_AisleWidth = "Aisle Width (mm)";
    const string STRING_Connected = "Connected";
    const string STRING_DoorType = "Door Type";

    readonly string[] CLASS_Group = ["Group"];
    readonly string[] CLASS_Question = ["Question"];

    // Business

    string OriginalItem = string.Empty;

    public ReportSiteEquipmentPage(IComparerService comparerService, IDataService dataService, IElementService elementService, IJsonService jsonService, IThemeService themeService, IValidationService validationService) : base(themeService)
    {
        _comparerService = comparerService;
        _dataService = dataService;
        _elementService = elementService;
        _jsonService = jsonService;
        _validationService = validationService;

        // Set once here, before any fields are created in BuildContentAsync.
        _elementService.ValidationListType = EnumValidationListTypes.SiteEquipment;
    }

    // Events

    protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
    {
        ViewModel.SiteEquipmentGlobals = _dataService.LoadSiteEquipmentGlobalList();
        ViewModel.TitleViewDelIconVisible = ViewModel.IsEdit;

        // Taken before the picker result below is applied, so a selection made on the picker page
        // counts as an unsaved change.
        OriginalItem = _jsonService.TrySerializeModel(ViewModel.SelectedItem);

        if (query.TryGetValue("PickerPage", out object? result))
        {
            if (result is PickerViewModel model)
            {
                // Append 'other' to picker selections?

                PickerItemViewModel? pickerItem = model.PassedItems.Where(x => x.TextOther.Length > 0).FirstOrDefault();

                if (pickerItem != null)
                {
                    pickerItem.Text = "(" + pickerItem.TextOther + ")";
                }

                // Prepare picker items in a format we can store

                string items = string.Join(", ", model.PassedItems.Where(x => x.Selected == true || x.TextOther.Length > 0).Select(x => x.Text));

                // Picker types not listed here leave the item unchanged.
                switch (model.PickerType)
                {
                    case EnumPickerTypes.SiteAntennaType:
                    case EnumPickerTypes.SiteDeactivationType:
                    {
                        ViewModel.SelectedItem.Type = items;

                        break;
                    }
                    case EnumPickerTypes.SiteGlobalAntennaLocation:
                    case EnumPickerTypes.SiteGlobalDeactivationLocation:
                    case EnumPickerTypes.SiteGlobalOthersLocation:
                    {
                        ViewModel.SelectedItem.Location = items;

                        break;
                    }
                    case EnumPickerTypes.SiteGlobalOthersConnected:
                    {
                        ViewModel.SelectedItem.Option01 = items;

                        break;
                    }
                    case EnumPickerTypes.SiteGlobalAntennaDoorType:
                    {
                        ViewModel.SelectedItem.Option02 = items;

                        break;
                    }
                }
            }
        }

        return Task.CompletedTask;
    }

    // Build

    protected override async Task BuildContentAsync()
    {
        // Cleared first because each rebuild creates the fields, and so their validations, again.
        _elementService.ValidationListSiteEquipment.Validations.Clear();

        // Build

        int equipmentType = ViewModel.SelectedItem.EquipmentTypeId switch
        {
            EnumSiteEquipmentType.Antenna => EnumPickerTypes.SiteGlobalAntennaLocation,
            EnumSiteEquipmentType.Deactivation => EnumPickerTypes.SiteGlobalDeactivationLocation,
            _ => EnumPickerTypes.SiteGlobalOthersLocation // Other
        };

        // The type picker always uses SiteAntennaType, whatever the equipment type.
        var type = _elementService.CreateTextPickerRequest(ViewModel.SiteEquipmentOptions.EquipmentName, STRING_Type, EnumPickerTypes.SiteAntennaType, ViewModel.CommandOnPickerFocused, -1, true, false, "Make a selection...", true);
        var location = _elementService.CreateTextPickerRequest(STRING_Location, STRING_Location, equipmentType, ViewModel.CommandOnPickerFocused);
        // Quantity takes digits only and is converted from text to an integer.
        var quantity = _elementService.CreateQuestionEntry(STRING_Quantity, STRING_Quantity, maxLength: 3900, keyboard: Keyboard.Numeric, convertEntryText: new StringToIntConverter());

        var list = new List<Border>
        {
            type,
            location,
            quantity
        };

        if (ViewModel.SelectedItem.EquipmentTypeId == EnumSiteEquipmentType.Antenna)
        {
            // This is a 'main switchboard'

            // AISLE WIDTH

            list.Add(_elementService.CreateQuestionEntry(STRING_AisleWidth, nameof(SiteEquipmentViewModel.Option01),
                maxLength: 3900, keyboard: Keyboard.Numeric));

            // DOOR TYPE

            list.Add(_elementService.CreateTextPickerRequest(STRING_DoorType, nameof(SiteEquipmentViewModel.Option02), EnumPickerTypes.SiteGlobalAntennaDoorType, ViewModel.CommandOnPickerFocused));
        }
        else
        {
            // Otherwise this is a 'sub' or 'other' type

            list.Add(_elementService.CreateTextPickerRequest(STRING_Connected, nameof(SiteEquipmentViewModel.Option01), EnumPickerTypes.SiteGlobalOthersConnected, ViewModel.CommandOnPickerFocused));
        }

        ViewModel.SV = new()
        {
            StyleClass = Constants.CLASS_Default,
            Content = GetOuterBorder(list)
        };

        await AddContentAsync(ViewModel.SV);

        ValidationList = _elementService.ValidationListSiteEquipment;
    }

    // Interface

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            // Validation runs against the whole view model; on failure busy state is reset and the
            // page stays open.
            if (_validationService.CheckRegularValidation(ValidationList.Validations, ViewModel))
            {
                await ShowStatusAsync("Submitting...", false);

                // Tells the previous page to refresh the report after the item is passed back.
                ViewModel.RefreshReport = true;

                await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "ReportSiteEquipmentPage"));
            }
            else
            {
                BusyHelper.IsNotBusyNow();
            }
        }
    }

    protected override async Task ExecuteTitleDelIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            if (await DisplayAlert("Confirm", "Permanently remove this item?", "Remove", "Cancel"))
            {
                await ShowStatusAsync("Submitting...", false);

                ViewModel.RefreshReport = true;
                ViewModel.SelectedItem.Id = -1; // We use this to flag a deletion

                await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "ReportSiteEquipmentPage"));
            }
            else
            {
                BusyHelper.IsNotBusyNow();
            }
        }
    }

    protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            (bool areModelsEqual, var original) = await Task.Run(() =>
            {
                var original = _jsonService.TryDeserializeModel<SiteEquipmentViewModel>(OriginalItem);
                bool areModelsEqual = _comparerService.AreModelsEqual(original, ViewModel.SelectedItem);

                return (areModelsEqual, original);
            });

            // Only a changed item with Save chosen stays to save; an unchanged item or Leave
            // restores the snapshot and goes back.
            if (areModelsEqual == false && await DisplayAlert("Confirm", "Leave without saving changes?", "Leave", "Save") == false)
            {
                // Try and save changes

                BusyHelper.IsNotBusyImmediately();

                await ExecuteTitleIconTappedAsync();
            }
            else
            {
                // Undo any updates

                ViewModel.SelectedItem = original!;

                await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "ReportSiteEquipmentPage"));
            }
        }

        // Returns false on every path; any navigation is done inside this method.
        return false;
    }

    /// <summary>
    /// Returning true consumes the back press, and the confirmation flow is queued on the main
    /// thread since this override cannot await.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await BackButtonLeaveConfirmAsync();
        });

        return true;
    }

    // Helpers

    VerticalStackLayout GetOuterBorder(List<Border> borders)
    {
        var vsl = new VerticalStackLayout { StyleClass = Constants.CLASS_DefaultSpacing };

        for (int i = 0; i < borders.Count; i++)
        {
            borders[i].BindingContext = ViewModel.SelectedItem;

            vsl.Add(borders[i]);
        }

        return vsl;
    }
}

/*
 * Drives the site equipment editor in a report. When a picker field gains focus, it builds the
 * options, opens the picker page with them and resets that field's validation look. Options come
 * from SiteEquipmentGlobals or from the JSON names in SiteEquipmentOptions. An option is marked
 * selected when it matches SelectedItem.Type, and Other is moved last. SiteEquipmentGlobals,
 * SiteEquipmentOptions and SelectedItem must be set before a picker opens.
 */
using System.Text.Json.Serialization;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using telbevo.Data;
using telbevo.Models;
using telbevo.Services;

namespace telbevo.ViewModels;

public class ReportSiteEquipmentViewModel : BaseViewModel
{
    private readonly IJsonService _jsonService;
    private readonly IValidationService _validationService;
    /// <summary>
    /// Picker types that read from the global list. A type in this set, minus diff, gives the
    /// global Type to match, so picker 104 lists globals of Type 4.
    /// </summary>
    private static readonly int[] GlobalArray = [101, 102, 104, 103, 105];
    private const int diff = 100;

    private SiteEquipmentViewModel _SelectedItem;

    public SiteEquipmentGlobalListForAppModel[] SiteEquipmentGlobals { get; set; } = [];

    public ReportSiteEquipmentViewModel(IJsonService jsonService, IValidationService validationService)
    {
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        TitleViewIconVisible = true;
        RequiresBackArrow = true;
        GoBackNeedsLeaveWarning = true;
        TitleViewUseDeleteBar = true;
        _jsonService = jsonService;
        _validationService = validationService;
    }

    public bool IsEdit { get; set; }
    public bool RefreshReport { get; set; }

    public ScrollView SV { get; set; }
    public SiteEquipmentOptionModel SiteEquipmentOptions { get; set; }

    public SiteEquipmentViewModel SelectedItem
    {
        get => _SelectedItem;
        set => SetProperty(ref _SelectedItem, value);
    }

    public ICommand CommandOnPickerFocused => new Command<CommandPickerModel>(async model
        =>
    {
        var vm = new PickerViewModel(GetArrayForPicker(model.PickerType, SelectedItem.Type))
        {
            PickerType = model.PickerType,
            IsMultiSelect = model.IsMultiselect,
            TitleViewTitle = model.Title
        };

        await Shell.Current.GoToAsync("//ReportPage/ReportSiteEquipmentPage/PickerPage",
            CreateNavParameters(vm, "model"));

        // Runs once the navigation task completes. The view's grandparent must be a Border, or the
        // cast throws.
        _validationService.ResetValidationOnView((Border)model.View.Parent.Parent);
    });

    private PickerItemViewModel[] GetArrayForPicker(int pickerType, string selectedValue)
    {
        var resolved = GlobalArray.Contains(pickerType)
            ? SiteEquipmentGlobals
                .Where(x => x.Type == pickerType - diff)
                .Select(x => new PickerItemViewModel
                {
                    Text = x.Item,
                    Selected = x.Item == selectedValue
                })
                .ToArray()
            : _jsonService.TryDeserializeArray<string>(SiteEquipmentOptions.Names)
                .Select(x => new PickerItemViewModel { Text = x, Selected = x == selectedValue })
                .ToArray();

        MoveOtherToLastPosition(resolved);

        return resolved;
    }

    /// <summary>
    /// Shifts every item after Other one place left and puts Other last, keeping the rest in order,
    /// so [A, Other, B, C] becomes [A, B, C, Other]. Arrays without Other, or with it already last,
    /// are left unchanged.
    /// </summary>
    private static void MoveOtherToLastPosition(PickerItemViewModel[] arr)
    {
        var otherItem = arr.FirstOrDefault(x => x.Text == Constants.STRING_Other);
        if (otherItem == null) return;

        var index = Array.IndexOf(arr, otherItem);
        if (index == -1 || index == arr.Length - 1) return;

        for (var i = index; i < arr.Length - 1; i++)
        {
            arr[i] = arr[i + 1];
        }

        arr[^1] = otherItem;
    }
}

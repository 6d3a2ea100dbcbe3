/*
 * Represents one row of van stock usage. SKU, Quantity and ReadOnly notify bound views when set,
 * while InventoryEquipmentId and EquipmentName are plain properties that do not. Quantity is held
 * as text.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Maui.Core;

namespace telbevo.ViewModels;

public class ReportVanStockListItemViewModel : BaseSimpleViewModel
{
    public int InventoryEquipmentId { get; set; }

    public string EquipmentName { get; set; } = string.Empty;

    private string _SKU = string.Empty;

    public string SKU
    {
        get => _SKU;
        set => SetProperty(ref _SKU, value);
    }

    private string _Quantity = string.Empty;

    public string Quantity
    {
        get => _Quantity;
        set => SetProperty(ref _Quantity, value);
    }

    private bool _ReadOnly;

    public bool ReadOnly
    {
        get => _ReadOnly;
        set => SetProperty(ref _ReadOnly, value);
    }
}

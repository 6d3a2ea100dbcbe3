namespace telbevo.ViewModels;

/// <summary>
/// One item of the engineer's current van stock, as the server sends it. Quantity is edited in
/// place while the initial stock is being set.
/// </summary>
public class EngAppCurrentVanStockViewModel : BaseSimpleViewModel
{
    public int InventoryEquipmentId { get; set; }

    public string EquipmentName { get; set; } = string.Empty;

    public string SKU { get; set; } = string.Empty;

    private int _Quantity;

    public int Quantity
    {
        get => _Quantity;
        set => SetProperty(ref _Quantity, value);
    }
}

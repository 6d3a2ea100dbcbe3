using System.Collections.ObjectModel;
using System.Net;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services;

/// <summary>
/// Reads the engineer's current van stock from the server and submits the initial stock count.
/// </summary>

public class VanstockService : IVanstockService
{
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;
    private const string API_GetVanStock = "VanStock/GetCurrentVanStock";
    private const string API_SubmitVanStock = "VanStock/PostInitialVanStock";

    public VanstockService(IJsonService jsonService, IRestService restService)
    {
        _jsonService = jsonService;
        _restService = restService;
    }

    /// <summary>
    /// Returns null when the stock could not be read.
    /// </summary>
    public async Task<EngAppCurrentVanStockGroupModel> GetVanStockFromSMSAsync()
    {
        try
        {
            var response = await _restService.GetResponseAsync(API_GetVanStock);

            if (response.IsSuccessStatusCode)
            {
                return _jsonService.TryDeserializeModel<EngAppCurrentVanStockGroupModel>(await response.Content.ReadAsStringAsync());
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// [0] is true when the server took the request, [1] when this call stored the stock; a
    /// Conflict answer means the stock was already set.
    /// </summary>
    public async Task<bool[]> SubmitVanStockAsync(ObservableCollection<EngAppCurrentVanStockViewModel> vanStockCollection)
    {
        var model = new EngAppVanStockModel
        {
            EngineerId = Preferences.Get(Constants.PREF_EngineerId, 0),
            EquipmentList = vanStockCollection.Select(x => new EngAppEquipmentList { InventoryEquipmentId = x.InventoryEquipmentId, Quantity = x.Quantity }).ToArray()
        };

        try
        {
            var response = await _restService.PostResponseAsync(API_SubmitVanStock, _jsonService.TrySerializeModel(model));

            return [response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Conflict, response.IsSuccessStatusCode];
        }
        catch
        {
            return [false, false];
        }
    }
}

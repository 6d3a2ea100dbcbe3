using System.Collections.ObjectModel;
using System.Threading.Tasks;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface IVanstockService
    {
        Task<EngAppCurrentVanStockGroupModel> GetVanStockFromSMSAsync();
        /// <summary>
        /// [0] is true when the server took the request, [1] when this call stored the stock.
        /// </summary>
        Task<bool[]> SubmitVanStockAsync(ObservableCollection<EngAppCurrentVanStockViewModel> vanStockCollection);
    }
}

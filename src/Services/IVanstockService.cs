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
        /// This returns one bool per submitted stock item.
        /// </summary>
        Task<bool[]> SubmitVanStockAsync(ObservableCollection<EngAppCurrentVanStockViewModel> vanStockCollection);
    }
}

/*
 * Sends a push token to the server and switches the subscription on or off.
 */
using System.Threading.Tasks;

namespace telbevo.Services
{
    public interface IPushService
    {
        Task<bool> UpdateTokenToServerAsync(string token);
        void ChangeSubscription(bool subscribe);
    }
}

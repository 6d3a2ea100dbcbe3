/*
 * Queues an item id for the server; queueType defaults to MarkAsDownloaded.
 */
using System.Threading.Tasks;

namespace telbevo.Services
{
    public interface IServerQueueService
    {
        Task AddToAndProcessQueueAsync(int itemId, int queueType = Data.EnumQueueTypes.MarkAsDownloaded);
    }
}

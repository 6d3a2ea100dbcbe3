/*
 * Integer queue item kinds; IServerQueueService defaults queueType to MarkAsDownloaded.
 */
namespace telbevo.Data
{
    internal static class EnumQueueTypes
    {
        internal const int MarkAsDownloaded = 1;
    }
}

/*
 * Keeps report ids waiting to be marked as downloaded as a JSON int array in the q2 preference,
 * and posts the whole array to CsoReport/MarkReportAsDownloaded. Each call may add one id and then
 * tries to send everything pending. Ids stay stored until a post succeeds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using telbevo.Data;

namespace telbevo.Services;

/// <summary>
/// Handles queue processing of report ids to be mark as downloaded
/// </summary>

public class ServerQueueService : IServerQueueService
{
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;
    private const string queuePendingMarkAsDownloaded = "q2";
    private const string API_MarkAsDownloaded = "MarkReportAsDownloaded";

    public ServerQueueService(IJsonService jsonService, IRestService restService)
    {
        _jsonService = jsonService;
        _restService = restService;
    }

    /// <summary>
    /// An id of zero or less adds nothing but still retries the pending list, and an id already
    /// queued is not added twice.
    /// </summary>
    public async Task AddToAndProcessQueueAsync(int itemId, int queueType = EnumQueueTypes.MarkAsDownloaded)
    {
	    string pendingString;

	    if (queueType == EnumQueueTypes.MarkAsDownloaded)
        {
		    pendingString = Preferences.Get(queuePendingMarkAsDownloaded, string.Empty);
	    }
        else
        {
            pendingString = string.Empty;
	    }

        //Add to queue
	    if (itemId > 0)
        {
		    // Example: stored "[5]" and id 9 become "[5,9]", which is both saved and posted.
		    List<int> reportIdList = _jsonService.TryDeserializeList<int>(pendingString);
		    if (!reportIdList.Contains(itemId))
            {
			    reportIdList.Add(itemId);
			    pendingString = _jsonService.TrySerializeModel(reportIdList);
			    Preferences.Set(queuePendingMarkAsDownloaded, pendingString);
		    }
	    }

        // An empty pending string means there is nothing to send, so no request is made.
        if (pendingString.Length > 0)
        {
		    bool isSuccessful;
		
		    try
            {
				var response = await _restService.PostResponseAsync($"CsoReport/{API_MarkAsDownloaded}", pendingString);

                isSuccessful = response.IsSuccessStatusCode;
			}
            catch
            {
				isSuccessful = false;
			}

            if (isSuccessful)
            {
				// Takes the ids sent off the queue; ids added by another call while this post was
				// in flight stay for the next call.
				List<int> pendingIds = _jsonService.TryDeserializeList<int>(Preferences.Get(queuePendingMarkAsDownloaded, string.Empty));
				pendingIds.RemoveAll(_jsonService.TryDeserializeList<int>(pendingString).Contains);
				Preferences.Set(queuePendingMarkAsDownloaded, pendingIds.Count > 0 ? _jsonService.TrySerializeModel(pendingIds) : string.Empty);
            }
	    }
		
	}
}

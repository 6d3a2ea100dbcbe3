/*
 * A per-report conflict flag and new start date, keyed by CSO number.
 */
namespace telbevo.Models;

public class DownloadableReportConflictModel
{
    public int      CsoNumber       {   get; set;   }
    public DateTime NewStartDate    {   get; set;   }
    public bool     IsConflict      {   get; set;   }
}

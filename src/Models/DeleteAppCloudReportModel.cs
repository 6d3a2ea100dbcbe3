/*
 * Identifies one report to delete by its CSO number and scheduled visit date.
 */
namespace telbevo.Models;

public class DeleteAppCloudReportModel
{
    public int      CsoNumber               {   get; set;   }
    public DateTime ScheduledVisitDate      {   get; set;   }
}

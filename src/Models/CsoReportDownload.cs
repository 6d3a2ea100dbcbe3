/*
 * Flat report record: customer, CSO number, report type, event dates, a single set of equipment,
 * fault and job fields, RMA_ and CD_ details, and site equipment as JSON text. Unlike
 * CsoReportServer, the equipment details are single fields here rather than a JobDetails list.
 * Strings start empty and DateTimes at DateTime.MinValue.
 */
namespace telbevo.Models;

public class CsoReportDownload
{
    /// <summary>
    /// Id and CsoNumber are separate ints; nothing here ties one to the other.
    /// </summary>
    public int          Id                      {   get; set;   }
    public bool         IsDownloaded            {   get; set;   }
    public string       CustomerName            {   get; set;   } = string.Empty;
    public string       CustomerLocation        {   get; set;   } = string.Empty;
    public string       CustomerAddress         {   get; set;   } = string.Empty;
    public string       CustomerEmail           {   get; set;   } = string.Empty;
    public int          CsoNumber               {   get; set;   }
    public bool         IsAsbestosPresent       {   get; set;   }
    public int          ReportType              {   get; set;   }
    /// <summary>
    /// With no initializer, the start and end dates stay DateTime.MinValue until set, and no check
    /// here keeps the start before the end.
    /// </summary>
    public DateTime     DateOfEventsStart       {   get; set;   }
    public DateTime     DateOfEventsEnd         {   get; set;   }
    public int          EngineerId              {   get; set;   }
    public string       ScopeOfWorks            {   get; set;   } = string.Empty;
    public string       EquipmentType           {   get; set;   } = string.Empty;
    public bool         RMA_Collections         {   get; set;   }
    public bool         RMA_EquipmentRemoved    {   get; set;   }
    public bool         RMA_PinkLabelCompleted  {   get; set;   }
    public string       RMA_CSOReferenceNo      {   get; set;   } = string.Empty;
    public string       RMA_Equipment           {   get; set;   } = string.Empty;
    public string       RMA_SerialNo            {   get; set;   } = string.Empty;
    public string       RMA_LocationInStore     {   get; set;   } = string.Empty;
    public string       EquipmentMakeAndModel   {   get; set;   } = string.Empty;
    public string       SystemConfiguration     {   get; set;   } = string.Empty;
    public string       LocationOfEquipment     {   get; set;   } = string.Empty;
    public string       Works_FaultReported     {   get; set;   } = string.Empty;
    public string       Work_JobStatus          {   get; set;   } = string.Empty;
    public string       EngineerComments        {   get; set;   } = string.Empty;
    public string       CD_Name                 {   get; set;   } = string.Empty;
    public bool         CD_HardCopyRequested    {   get; set;   }
    public string       CD_Position             {   get; set;   } = string.Empty;
    public string       CD_Phone                {   get; set;   } = string.Empty;
    public bool         RequestSiteEquipment    {   get; set;   }
    /// <summary>
    /// JSON held as text. When unset it is an empty string rather than ARRAY_Empty, unlike
    /// SiteEquipmentOptionModel.Names, so check it before parsing.
    /// </summary>
    public string       SiteEquipmentJson       {   get; set;   } = string.Empty;
}

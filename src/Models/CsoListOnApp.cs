namespace telbevo.Models;

/// <summary>
/// One job in the device's job list (the csolistapp file). The property names are the stored
/// names, so renaming one loses the saved value on devices already in use.
/// </summary>
public class CsoListOnApp
{
    public int      CsoNumber                   {   get; set;   }
    public int      EngineerId                  {   get; set;   }
    public string   DescriptionOfProblem        {   get; set;   } = string.Empty;
    /// <summary>
    /// Set while the job is only known from the server and its report has not been fetched.
    /// </summary>
    public bool     IsCloudReport               {   get; set;   }
    public bool     IsComplete                  {   get; set;   }
    public bool     IsUploaded                  {   get; set;   }
    public bool     ConfirmedCloudAsbestos      {   get; set;   }
    public bool     ReportAmendedAfterCustSign  {   get; set;   }
    public DateTime ReportDate                  {   get; set;   }
    public DateTime ScheduledVisitDate          {   get; set;   }
    public string   StoreName                   {   get; set;   } = string.Empty;
    public string   StoreLocation               {   get; set;   } = string.Empty;
    public string   AdditionalEngineerNotes     {   get; set;   } = string.Empty;
}

/// <summary>
/// A job the server offers for download.
/// </summary>
public class CsoListOnAppServer
{
    public int      CsoNumber                   {   get; set;   }
    public int      EngineerId                  {   get; set;   }
    public string   DescriptionOfProblem        {   get; set;   } = string.Empty;
    public bool     IsDownloaded                {   get; set;   }
    public DateTime ScheduledVisitDate          {   get; set;   }
    public string   StoreName                   {   get; set;   } = string.Empty;
    public string   StoreLocation               {   get; set;   } = string.Empty;
    public string   AdditionalEngineerNotes     {   get; set;   } = string.Empty;
}

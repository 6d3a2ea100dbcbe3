/*
 * Data shapes for an engineer's calendar. One received object groups the job, holiday and note
 * arrays, and two post models send a single holiday or note for a given engineer. Arrays and
 * strings start empty, so a new instance, or a field a deserializer leaves unset, holds an empty
 * array or string rather than null.
 */
namespace telbevo.Models;

/// <summary>
/// The engineer's calendar as the server sends it.
/// </summary>
public class CalendarDetailsByEngineerModel
{
    /// <summary>
    /// Empty by default, so callers can loop over Jobs, Holidays and Notes without a null check
    /// when the object is built without them.
    /// </summary>
    public CalendarJobServerGetModel[]      Jobs        {   get; set;   } = [];
    public CalendarHolidaysServerGetModel[] Holidays    {   get; set;   } = [];
    public CalendarNotesServerGetModel[]    Notes       {   get; set;   } = [];
}

public class CalendarJobServerGetModel
{
    public DateTime StartDate           {   get; set;   }
    public string   DetailSiteName      {   get; set;   } = string.Empty;
    public string   DetailSiteAddress1  {   get; set;   } = string.Empty;
    public string   DetailSiteCity      {   get; set;   } = string.Empty;
    public int      CsoNumber           {   get; set;   }
    public string   DetailJob           {   get; set;   } = string.Empty;
    public string   EngNames            {   get; set;   } = string.Empty;
}

public class CalendarHolidaysServerGetModel
{
    public DateTime HolidayDate         {   get; set;   }
}

/// <summary>
/// TimeRef is 1 for AM, 2 for PM and 3 for all day.
/// </summary>
public class CalendarNotesServerGetModel
{
    public DateTime Date                {   get; set;   }
    public string   Location            {   get; set;   } = string.Empty;
    public int      TimeRef             {   get; set;   }
}

public class CalendarHolidaysServerPostModel
{
    /// <summary>
    /// The post models name the engineer explicitly, while the get models arrive already grouped
    /// under one engineer's calendar.
    /// </summary>
    public int      EngineerId          {   get; set;   }
    public DateTime HolidayDate         {   get; set;   }
}

public class CalendarNotesServerPostModel
{
    public int      EngineerId          {   get; set;   }
    public DateTime Date                {   get; set;   }
    public string   Location            {   get; set;   } = string.Empty;
    public int      TimeReference       {   get; set;   }
}

namespace telbevo.Models;

/// <summary>
/// A server message for one report: the report id, a title and the text.
/// </summary>
public class ServerCommunicationModel
{
    public int      ReportId    {   get; set;   }
    public string   Title       {   get; set;   } = string.Empty;
    public string   Message     {   get; set;   } = string.Empty;
}

using System.Text.Json.Serialization;

namespace telbevo.Models;

/// <summary>
/// A report type from the server: an id, a name and an image URL, under JSON keys a, b and c.
/// </summary>
public class ReportTypeModel
{
    [JsonPropertyName("a")]
    public int      Id          {   get; set;   }
    [JsonPropertyName("b")]
    public string   Name        {   get; set;   } = String.Empty;
    [JsonPropertyName("c")]
    public string   ImageUrl    {   get; set;   } = string.Empty;
}

using System.Text.Json.Serialization;
namespace telbevo.Models;

/// <summary>
/// One global list entry: an int type and an item string, under JSON keys a and b.
/// </summary>
public class SiteEquipmentGlobalListForAppModel
{
    [JsonPropertyName("a")]
    public int      Type        {   get; set;   }
    [JsonPropertyName("b")]
    public String   Item        {   get; set;   } = string.Empty;
}

/*
 * An equipment option read from JSON keys a to c. Names holds a JSON array as text and starts as
 * ARRAY_Empty, so an unset value still parses as an empty array.
 */
using System.Text.Json.Serialization;
using telbevo.Data;
namespace telbevo.Models;

public class SiteEquipmentOptionModel
{
    [JsonPropertyName("a")]
    public int                      EquipmentTypeId     {   get; set;   }
    [JsonPropertyName("b")]
    public string                   EquipmentName       {   get; set;   } = string.Empty;
    [JsonPropertyName("c")]
    public string                   Names               {   get; set;   } = Constants.ARRAY_Empty;
}

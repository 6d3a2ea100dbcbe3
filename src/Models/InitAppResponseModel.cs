/*
 * Startup response body. The JSON keys are the letters a to d, so renaming a property leaves the
 * wire format unchanged, but the letters must match the incoming JSON. An absent key leaves its
 * array empty rather than null.
 */
using System.Text.Json.Serialization;

namespace telbevo.Models;

public class InitAppResponseModel
{
    [JsonPropertyName("a")]
    public bool                                 IsVanStockSetup         {   get; set;   }
    [JsonPropertyName("b")]
    public CsoListOnAppServer[]                 CsoListApp              {   get; set;   } = Array.Empty<CsoListOnAppServer>();
    [JsonPropertyName("c")]
    public SiteEquipmentGlobalListForAppModel[] GlobalList              {   get; set;   } = Array.Empty<SiteEquipmentGlobalListForAppModel>();
    [JsonPropertyName("d")]
    public ReportTypeModel[]                    ReportType              {   get; set;   } = Array.Empty<ReportTypeModel>();
}

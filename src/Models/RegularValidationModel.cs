/*
 * Describes checks tied to views. Each RegularValidationModel names a view and a validation code,
 * plus an optional property name, comparison value, minimum count, media type code and
 * equipment-picker flag. The three wrapper classes each hold a list of these.
 */
using Microsoft.Maui.Controls;
namespace telbevo.Models;

public class RegularValidationModel
{
    /// <summary>
    /// The null! initializer means this starts as null and must be assigned before use.
    /// </summary>
    public View     View                    {   get; set;   } = null!;
    public int      RegularValidation       {   get; set;   }
    public string   RequiredBtnYesProperty  {   get; set;   } = string.Empty;
    public string   CompareValue            {   get; set;   } = String.Empty;
    /// <summary>
    /// Starts at 1 unless a check sets another count.
    /// </summary>
    public int      MinimumItemRequired     {   get; set;   } = 1;
    public int      ReportMediaType         {   get; set;   }
    public bool     IsPickerEquipmentType   {   get; set;   }
}

public class RegularValidationCalendarAddEventModel
{
    public List<RegularValidationModel>
                    Validations             {   get; set;   } = new();
}

public class RegularValidationReportModel
{
    public List<RegularValidationModel>
                    Validations             {   get; set;   } = new();
}

public class RegularValidationSiteEquipmentModel
{
    public List<RegularValidationModel>
                    Validations             {   get; set;   } = new();
}

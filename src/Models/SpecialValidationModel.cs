using Microsoft.Maui.Controls;
namespace telbevo.Models;

/// <summary>
/// Ties a view to a special-validation code and the job index it checks.
/// </summary>
public class SpecialValidationModel
{
    public View View                        {   get; set;   } = null!;
    public int  SpecialValidation           {   get; set;   }
    public int  JobIndex                    {   get; set;   }
}

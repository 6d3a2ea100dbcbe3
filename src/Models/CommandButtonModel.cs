using Microsoft.Maui.Controls;
namespace telbevo.Models;

/// <summary>
/// The parameter of a button's command: the button's layout, the answer it gives, the property it
/// sets and the job it belongs to (-1 for none).
/// </summary>
public class CommandButtonModel
{
    public View     View            {   get; set;   } = null!;
    public string   Value           {   get; set;   } = string.Empty;
    public string   PropertyName    {   get; set;   } = string.Empty;
    public int      JobIndex        {   get; set;   } = -1;
}

/*
 * An engineer's int id and contact details: name, phone and email, each defaulting to empty.
 */
namespace telbevo.Models;

public class EngineerModel
{
    public int      Id      {   get; set;   }
    public string   Name    {   get; set;   } = string.Empty;
    public string   Phone   {   get; set;   } = string.Empty;
    public string   Email   {   get; set;   } = string.Empty;
}

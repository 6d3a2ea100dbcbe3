namespace telbevo.Models;

/// <summary>
/// Describes an equipment button: its type id, list index, title and edit flag. Title starts as
/// null until it is set.
/// </summary>
public class SiteEquipmentButtonModel
{
    public int      EquipmentTypeId {   get; set;   }
    public bool     IsEdit          {   get; set;   } = false;
    public int      Index           {   get; set;   }
    public string   Title           {   get; set;   } = null!;
}

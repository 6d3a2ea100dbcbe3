/*
 * Van stock shapes built from equipment id and quantity pairs. EngAppVanStockModel groups them per
 * engineer as an array, and EngAppVanStockWithCsoIdsModel per engineer and CSO as a list.
 * EngAppCurrentVanStockGroupModel groups current-stock view models under a NewList flag.
 */
using telbevo.ViewModels;

namespace telbevo.Models;

public class EngAppCurrentVanStockGroupModel
{
    public bool         NewList {   get; set;   }
    public List<EngAppCurrentVanStockViewModel>
                        Equipments  {   get; set;   } = new();
}

public class EngAppVanStockModel
{
    public int                      EngineerId      {   get; set;       }
    /// <summary>
    /// Starts as an empty array, so it is null only if null is assigned.
    /// </summary>
    public EngAppEquipmentList[]    EquipmentList   {   get; set;       } = Array.Empty<EngAppEquipmentList>();
}

public class EngAppVanStockWithCsoIdsModel
{
    public int                          EngineerId      {   get; set;   }
    public int                          Cso             {   get; set;   }
    public List<EngAppEquipmentList>    EquipmentList   {   get; set;   } = new();
}

public class EngAppEquipmentList
{
    public int  InventoryEquipmentId    {   get; set;   }
    public int  Quantity                {   get; set;   }
}

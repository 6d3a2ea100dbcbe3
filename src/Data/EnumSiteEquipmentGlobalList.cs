/*
 * Integer codes 1 to 5 for site-equipment global lists. The matching EnumPickerTypes SiteGlobal
 * codes are each 100 higher.
 */
namespace telbevo.Data
{
    internal static class EnumSiteEquipmentGlobalList
    {
        internal const int AntennaLocation = 1;
        internal const int AntennaDoorType = 2;
        internal const int DeactivationLocation = 3;
        internal const int OthersConnected = 4;
        internal const int OthersLocation = 5;
    }
}

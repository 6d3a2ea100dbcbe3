/*
 * Integer codes for picker lists. Report pickers use 1 to 11. The site-equipment global pickers
 * use 101 to 105, each 100 above the matching EnumSiteEquipmentGlobalList value; for example,
 * AntennaDoorType 2 becomes 102.
 */
namespace telbevo.Data
{
    internal static class EnumPickerTypes
    {
        internal const int ScopeOfWorks = 1;
        internal const int EquipmentType = 2;
        internal const int SystemConfiguration = 3;
        internal const int WorksFaultReported = 4;
        internal const int WorksJobStatus = 5;
        internal const int SiteAntennaType = 6;
        internal const int SiteDeactivationType = 7;
        internal const int SiteOtherKit01 = 8;
        internal const int SiteOtherKit02 = 9;
        internal const int SiteOtherKit03 = 10;
        internal const int UnskilledWorkDone = 11;

        internal const int SiteGlobalAntennaLocation = 101;
        internal const int SiteGlobalAntennaDoorType = 102;
        internal const int SiteGlobalDeactivationLocation = 103;
        internal const int SiteGlobalOthersConnected = 104;
        internal const int SiteGlobalOthersLocation = 105;
    }
}

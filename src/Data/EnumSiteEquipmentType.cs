/*
 * Integer codes 1 to 5 for site equipment kinds: antenna, deactivation and three other-kit slots.
 */
namespace telbevo.Data
{
    internal static class EnumSiteEquipmentType
    {
        internal const int Antenna = 1;
        internal const int Deactivation = 2;
        internal const int OtherKit01 = 3;
        internal const int OtherKit02 = 4;
        internal const int OtherKit03 = 5;
    }
}

/*
 * Integer codes whose three names match IElementService's three validation list properties.
 */
namespace telbevo.Data
{
    internal static class EnumValidationListTypes
    {
        internal const int Report = 1;
        internal const int CalendarAddEvent = 2;
        internal const int SiteEquipment = 3;
    }
}

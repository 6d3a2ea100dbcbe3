/*
 * Fixed display strings for a calendar entry's time of day.
 */
namespace telbevo.Data
{
    internal static class EnumCalendarTimeOfDayStringOptions
    {
        internal const string AM = "AM";
        internal const string PM = "PM";
        internal const string AllDay = "All day";
    }
}

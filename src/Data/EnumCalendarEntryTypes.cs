/*
 * Integer codes for calendar entry kinds: holiday, note and job.
 */
namespace telbevo.Data
{
    internal static class EnumCalendarEntryTypes
    {
        internal const int Holiday = 1;
        internal const int Note = 2;
        internal const int Job = 3;
    }
}

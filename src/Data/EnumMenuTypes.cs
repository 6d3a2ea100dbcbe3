/*
 * Integer codes that tell the main menu from the report menu.
 */
namespace telbevo.Data
{
    internal static class EnumMenuTypes
    {
        internal const int Main = 1;
        internal const int Report = 2;
    }
}

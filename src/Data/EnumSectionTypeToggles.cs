/*
 * Section header toggle kinds; CreateSectionHeader defaults its toggleType to ShowHide.
 */
namespace telbevo.Data
{
    internal static class EnumSectionTypeToggles
    {
        internal const int Checkbox = 0;
        internal const int ShowHide = 1;
    }
}

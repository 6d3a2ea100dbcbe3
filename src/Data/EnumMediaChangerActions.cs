/*
 * Integer codes for media item actions: nothing, change or remove.
 */
namespace telbevo.Data
{
    internal static class EnumMediaChangerActions
    {
        internal const int Nothing = 0;
        internal const int Change = 1;
        internal const int Remove = 2;
    }
}

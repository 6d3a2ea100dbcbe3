/*
 * Integer codes for entry validation kinds: plain text or email.
 */
namespace telbevo.Data
{
    internal static class EnumValidationTypes
    {
        internal const int Text = 0;
        internal const int Email = 1;
    }
}

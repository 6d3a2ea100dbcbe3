/*
 * String codes for three submit kinds; compare them as strings.
 */
namespace telbevo.Data;

internal static class EnumSubmitReportTypes
{
    internal const string Normal   = "a";
    internal const string Unskilled = "b";
    internal const string Verified = "c";
}

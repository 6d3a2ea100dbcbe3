namespace telbevo.Data;

/// <summary>
/// Single-letter codes that name the submit mode sent to the server.
/// </summary>
internal static class EnumSubmitReportTypes
{
    internal static string Normal   = "a";
    internal static string Unskilled = "b";
    internal static string Verified = "c";
}

/*
 * Integer codes for title button variants on the login and forgot-password pages.
 */
namespace telbevo.Data
{
    internal static class EnumTitleButtonTypes
    {
        internal const int LoginPage = 1;
        internal const int ForgotPasswordPage = 2;
    }
}

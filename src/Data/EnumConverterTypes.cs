/*
 * Integer codes for the two button-int converters, with 0 meaning none.
 */
namespace telbevo.Data
{
    internal static class EnumConverterTypes
    {
        internal const int None = 0;
        internal const int TrueIfBtnIntYesConverter = 1;
        internal const int TrueIfBtnIntNoConverter = 2;
    }
}

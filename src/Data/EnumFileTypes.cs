/*
 * Integer codes for the image formats PNG and JPG.
 */
namespace telbevo.Data
{
    internal static class EnumFileTypes
    {
        internal const int Png = 0;
        internal const int Jpg = 1;
    }
}

/*
 * Integer codes for media origin: gallery or camera.
 */
namespace telbevo.Data
{
    internal static class EnumMediaSources
    {
        internal const int Gallery = 0;
        internal const int Camera = 1;
    }
}

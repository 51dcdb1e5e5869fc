/*
 * Holds the latest version number as a single float constant.
 */
namespace Gsi.Framework
{
    public static class GsiVersion
    {
        public const float LatestVersion = 1.0f;
    }
}

/*
 * Holds IntegerScale, a single float constant for text code.
 */
namespace Gsi.Framework.Native
{
    public static class TextNativeMethods
    {
        public const float IntegerScale = 1000f;
    }
}

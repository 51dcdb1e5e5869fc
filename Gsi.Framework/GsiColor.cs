/*
 * Helpers for packed ARGB colours: constants, packing, and conversion to and from
 * System.Drawing.Color.
 */
namespace Gsi.Framework
{
    /// <summary>Colours as packed ARGB ints (0xAARRGGBB, as Color.ToArgb()).</summary>
    public static class GsiColor
    {
        /// <summary>
        /// unchecked is needed because these values exceed int.MaxValue; the bits are kept and the
        /// int is negative.
        /// </summary>
        public const int Black = unchecked((int)0xFF000000);
        public const int Red = unchecked((int)0xFFFF0000);
        public const int Green = unchecked((int)0xFF00FF00);
        public const int White = unchecked((int)0xFFFFFFFF);

        public static int FromArgb(int a, int r, int g, int b)
        {
            // Each channel is masked to 8 bits before shifting, so 256 becomes 0. Example:
            // (255,255,0,0) gives 0xFFFF0000, equal to Red.
            return (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public static System.Drawing.Color GetColor(int color)
        {
            return System.Drawing.Color.FromArgb(color);
        }

        public static int GetGsiColor(System.Drawing.Color color)
        {
            return color.ToArgb();
        }

        /// <summary>Red, green and blue channels, 0..255.</summary>
        public static void DecomposeColor(int color, out float r, out float g, out float b)
        {
            // The masks undo the sign extension of >> on a negative int; alpha is not returned.
            r = (color >> 16) & 0xFF;
            g = (color >> 8) & 0xFF;
            b = color & 0xFF;
        }
    }
}

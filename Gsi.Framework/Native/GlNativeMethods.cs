/*
 * Names OpenGL enum values as uint constants and uint-backed enums, so GL entry points can be
 * given them by name instead of bare numbers. MatrixMode lists only two matrix stacks and
 * DrawPrimitive only three primitive kinds.
 */
namespace Gsi.Framework.Native
{
    /// <summary>
    /// OpenGL constants (values from gl.h).
    /// </summary>
    public static class GlNativeMethods
    {
        public const uint GL_NO_ERROR = 0;
        public const uint GL_DEPTH_BUFFER_BIT = 0x00000100;
        public const uint GL_COLOR_BUFFER_BIT = 0x00004000;
        public const uint GL_FRONT = 0x0404;
        public const uint GL_LINE_STIPPLE = 0x0B24;
        public const uint GL_BLEND = 0x0BE2;
        public const uint GL_MAX_TEXTURE_SIZE = 0x0D33;
        public const uint GL_TEXTURE_2D = 0x0DE1;
        public const uint GL_UNSIGNED_BYTE = 0x1401;
        public const uint GL_LUMINANCE = 0x1909;
        /// <summary>
        /// Source alpha and one minus source alpha are the factor pair for ordinary alpha blending
        /// with GL_BLEND enabled.
        /// </summary>
        public const uint GL_SRC_ALPHA = 0x0302;
        public const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
        public const uint GL_REPLACE = 0x1E01;
        public const uint GL_NEAREST = 0x2600;
        public const uint GL_LINEAR = 0x2601;
        public const uint GL_TEXTURE_ENV_MODE = 0x2200;
        public const uint GL_TEXTURE_ENV = 0x2300;
        public const uint GL_TEXTURE_MAG_FILTER = 0x2800;
        public const uint GL_TEXTURE_MIN_FILTER = 0x2801;
        public const uint GL_TEXTURE_WRAP_S = 0x2802;
        public const uint GL_TEXTURE_WRAP_T = 0x2803;
        public const uint GL_REPEAT = 0x2901;
        public const uint GL_BGR = 0x80E0;
        public const uint GL_BGRA = 0x80E1;
    }

    /// <summary>
    /// Matrix stack selected by glMatrixMode.
    /// </summary>
    public enum MatrixMode : uint
    {
        GL_MODELVIEW = 0x1700,
        GL_PROJECTION = 0x1701
    }

    /// <summary>
    /// Primitive passed to glBegin.
    /// </summary>
    public enum DrawPrimitive : uint
    {
        /// <summary>
        /// uint-backed with gl.h values, so a cast gives the argument glBegin takes.
        /// </summary>
        GL_POINTS = 0,
        GL_LINES = 1,
        GL_QUADS = 7
    }
}

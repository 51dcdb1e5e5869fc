/*
 * Managed mirror of the Win32 pixel format descriptor, passed by ref to the gdi32 pixel format
 * calls, with enums for its flags, pixel type and layer type fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Gsi.Framework.Native
{
    /// <summary>
    /// Win32 PIXELFORMATDESCRIPTOR (40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PixelFormatDescriptor
    {
        /// <summary>
        /// Sequential layout means field order and widths must match the native struct exactly;
        /// Size should hold the struct's size, 40.
        /// </summary>
        public ushort Size;
        public ushort Version;
        /// <summary>
        /// A uint-backed flags enum, so it fills the same four bytes as the native flags field.
        /// </summary>
        public PixelFormatOptions PixelFormatOption;
        public byte PixelType;
        public byte ColorBits;
        public byte RedBits;
        public byte RedShift;
        public byte GreenBits;
        public byte GreenShift;
        public byte BlueBits;
        public byte BlueShift;
        public byte AlphaBits;
        public byte AlphaShift;
        public byte AccumBits;
        public byte AccumRedBits;
        public byte AccumGreenBits;
        public byte AccumBlueBits;
        public byte AccumAlphaBits;
        public byte DepthBits;
        public byte StencilBits;
        public byte AuxBuffers;
        /// <summary>
        /// Signed to match the native layer type; LayerTypeOptions is sbyte-backed for the same
        /// reason.
        /// </summary>
        public sbyte LayerType;
        public byte Reserved;
        public uint LayerMask;
        public uint VisibleMask;
        public uint DamageMask;
    }

    /// <summary>
    /// PFD_* flags of dwFlags.
    /// </summary>
    [Flags]
    public enum PixelFormatOptions : uint
    {
        DoubleBuffer = 0x1,
        DrawToWindow = 0x4,
        DrawToBitmap = 0x8,
        SupportOpenGL = 0x20,
        Generic = 0x40,
        GenericAcceleration = 0x1000
    }

    public enum PixelTypeOptions : byte
    {
        RgbaBased = 0,
        ColorIndexBased = 1
    }

    public enum LayerTypeOptions : sbyte
    {
        MainPlane = 0
    }
}

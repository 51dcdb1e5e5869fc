/*
 * Holds shared types: a shape kind enum, a delegate for selected-shape changes, and ImageClip, a
 * struct laid out for passing to unmanaged code.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Runtime.InteropServices;

namespace ZalmeFen.Controls.ControlCanvas
{
    public enum ShapeType
    {
        Rect,
        Circle,
        Line,
        Polyline
    }

    /// <summary>
    /// 图形改变事件 若没选中任何图形，外部代理bshape为空 则简单采用PrimShape
    /// </summary>
    /// <param name="rbase"></param>
    public delegate void SelectedShapeChange(PrimShape rbase);


    /// <summary>
    /// Fields keep declaration order, six 32-bit ints followed by two native pointers, so this
    /// order must match the native struct. The struct only holds the pointer values and never
    /// allocates or frees that memory.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageClip
    {
        [MarshalAs(UnmanagedType.I4)]
        public int maxsize;
        [MarshalAs(UnmanagedType.I4)]
        public int sImgW;
        [MarshalAs(UnmanagedType.I4)]
        public int sImgH;
        [MarshalAs(UnmanagedType.I4)]
        public int clipW;
        [MarshalAs(UnmanagedType.I4)]
        public int clipH;
        [MarshalAs(UnmanagedType.I4)]
        public int bits;
        public IntPtr sImgdata;
        public IntPtr dImgdata;
    }
}

using System;
namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    /// <summary>
    /// A bit flag set, so snap modes combine with a bitwise OR, and each new member needs its own
    /// unused bit.
    /// </summary>
    [Flags]
    public enum ObjectSnappingTypes
    {
        None = 0x0,

        /// <summary>
        /// 端点
        /// </summary>
        EndPoint = 1,
        /// <summary>
        /// This is the middle point of a segment.
        /// </summary>
        MidPoint = 2,

        /// <summary>
        /// 中心点
        /// </summary>
        Center = 4,

        /// <summary>
        /// 象限
        /// </summary>
        Quadrant = 8,

        /// <summary>
        /// 节点
        /// </summary>
        Node = 0x10,
        /// <summary>
        /// 0x20 is 32; the values keep doubling so no two flags overlap.
        /// </summary>
        Intersection = 0x20,
        Extension = 0x40,
        Tracking = 0x80,
        Nearest = 0x100
    }
}

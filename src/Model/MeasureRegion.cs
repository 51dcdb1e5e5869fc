/*
 * Holds two points, P0 and P1, which start at (0,0).
 */
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// 测量两点间的距离的区域定义。
    /// </summary>
    public class MeasureRegion : RegionBase
    {
        public Point P0 { set; get; }
        public Point P1 { set; get; }

    }
}

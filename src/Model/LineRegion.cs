using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// 查找线的区域定义
    /// </summary>
    public class LineRegion : RegionBase
    {
        /// <summary> 起点 </summary>
        public Point P0 { set; get; }
        /// <summary> 终点 </summary>
        public Point P1 { set; get; }
    }
}

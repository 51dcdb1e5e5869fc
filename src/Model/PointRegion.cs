using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// 查找单点中心的区域定义
    /// </summary>
   public class PointRegion: RegionBase
    {
        /// <summary> 圆心点坐标 </summary>
        public Point CenterPoint { set; get; }
        /// <summary> 半径 </summary>
        public double Radius { set; get; }
    }
}

using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// 矩形区域
    /// </summary>
    public class RectRegion : RegionBase
    {
        /// <summary> 中心点坐标 </summary>
        public Point CenterPoint { set; get; }
        /// <summary> 宽度 </summary>
        public double Width { set; get; }
        /// <summary> 高度 </summary>
        public double Height { set; get; }
        /// <summary> 角度：单位是弧度,逆时针为负 </summary>
        public double Angle { set; get; }
    }
}

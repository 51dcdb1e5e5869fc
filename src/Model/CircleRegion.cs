using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Plain data. Radius is never checked for sign.
    /// </summary>
    public class CircleRegion : RegionBase
    {
        /// <summary> 圆心点坐标 </summary>
        public Point CenterPoint { set; get; }
        /// <summary> 半径 </summary>
        public double Radius { set; get; }
    }
}

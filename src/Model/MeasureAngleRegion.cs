using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// The bounds are stored, not derived from PointList, so whoever changes the points must update
    /// them.
    /// </summary>
    public class MeasureAngleRegion : RegionBase
    {
        /// <summary>
        /// MinX, MinY, MaxX and MaxY are independent setters with no ordering enforced.
        /// </summary>
        public double MinX { set; get; }
        public double MinY { set; get; }
        public double MaxX { set;get; }
        public double MaxY { set; get; }
        /// <summary>
        /// 弧线开始点。
        /// </summary>
        public Point StartArcPoint { set; get; }
        /// <summary>
        /// 弧线结束点。
        /// </summary>
        public Point EndArcPoint { set; get; }

        /// <summary>
        /// 角度文本。
        /// </summary>
        public string AngleText { set; get; }

        ///<summary>
        /// 弧线尺寸。
        /// </summary>
        public Size Size { set; get; }

        /// <summary>
        /// 所有点坐标的集合。
        /// </summary>
        public List<Point> PointList { set; get; }

        /// <summary>
        /// 弧线方向。
        /// </summary>
        public SweepDirection Direction { set; get; }

        /// <summary>
        /// 是否显示大弧线。
        /// </summary>
        public bool IsLargeArc { set; get; }

    }
}

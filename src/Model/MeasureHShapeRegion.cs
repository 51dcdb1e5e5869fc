/*
 * Holds a point list, the two end points, a center point, a label text, a map from int keys to
 * distances, and the X and Y bounds of the region.
 */
using System.Collections.Generic;
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public class MeasureHShapeRegion : RegionBase
    {
        /// <summary>
        /// Only PointList and Sizes are created here, so EndPoints stays null until it is assigned
        /// and must be set before it is read.
        /// </summary>
        public MeasureHShapeRegion()
        {
            PointList = new List<Point>();
            Sizes = new Dictionary<int, double>();
        }
        /// <summary>
        /// 所有点坐标的集合。
        /// </summary>
        public List<Point> PointList { set; get; }
     
        /// <summary>
        /// 两个端点点坐标的集合。
        /// </summary>
        public List<Point> EndPoints { set; get; }


        /// <summary>
        /// 是否正在绘制。
        /// </summary>
        public bool IsDrawing { set; get; }

        /// <summary>
        /// 中心线中心点坐标。
        /// </summary>
        public Point CenterPoint { set; get; }

        /// <summary>
        /// 标注长度文本。
        /// </summary>
        public string LengthText { set; get; }

        /// <summary>
        /// 该端点距离集合。
        /// </summary>
        public Dictionary<int, double> Sizes { set; get; }

        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MinX { get; set; }
        public double MaxY { get; set; }
    }
}

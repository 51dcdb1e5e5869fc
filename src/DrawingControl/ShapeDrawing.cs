/*
 * Base data shared by the shape drawing classes: a position, a selection tolerance, a line width
 * and a brush.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Base class of all shape drawing
    /// </summary>
    public class ShapeDrawing
    {
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// Defaults to 10 until set.
        /// </summary>
        private double _range = 10;
        /// <summary>
        /// 选中图形的误差允许范围
        /// </summary>
        public double Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
            }
        }

        /// <summary>
        /// Starts as NaN rather than 0, so code can tell that a width was never assigned by
        /// checking double.IsNaN.
        /// </summary>
        private double _lineWidth = double.NaN;
        /// <summary>
        /// 线宽
        /// </summary>
        public double LineWidth
        {
            get { return _lineWidth; }
            set { _lineWidth = value; }
        }

        /// <summary>
        /// 图形颜色
        /// </summary>
        public Brush FillColor { get; set; }

    }
}

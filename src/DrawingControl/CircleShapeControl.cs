/*
 * Draws an ellipse outline on a CordControl from a centre point and separate X and Y radii, all
 * held as dependency properties. Changing either radius runs the shared callback, which calls the
 * inherited OnPropertyChange; CenterPoint is registered without a callback. OnRender scales the
 * stored values down by the control's ratios before drawing.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class CircleShapeControl : CordControl
    {
        #region 圆心坐标属性
        public static readonly DependencyProperty CenterPointProperty =
                DependencyProperty.Register("CenterPoint", typeof(Point), typeof(CircleShapeControl), new PropertyMetadata());
        public Point CenterPoint
        {
            set => SetValue(CenterPointProperty, value);
            get => (Point)GetValue(CenterPointProperty);
        }
        #endregion

        #region X半径属性
        public static readonly DependencyProperty RadiusXProperty =
            DependencyProperty.Register("RadiusX", typeof(double), typeof(CircleShapeControl), new PropertyMetadata(0.0, PropertyChangedCallback));
        public double RadiusX
        {
            get => (double)GetValue(RadiusXProperty);
            set => SetValue(RadiusXProperty, value);
        }
        #endregion

        #region Y半径属性
        public static readonly DependencyProperty RadiusYProperty =
            DependencyProperty.Register("RadiusY", typeof(double), typeof(CircleShapeControl), new PropertyMetadata(0.0, PropertyChangedCallback));
        public double RadiusY
        {
            get => (double)GetValue(RadiusYProperty);
            set => SetValue(RadiusYProperty, value);
        }
        #endregion

        /// <summary>
        /// Shared by RadiusX and RadiusY, so a change to either one calls OnPropertyChange on the
        /// owning control.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sample = d as CircleShapeControl;
            sample.OnPropertyChange();
        }

        /// <summary>
        /// 同时根据座标和长宽渲染图片
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The brush goes to the Pen and the fill is null, so only the outline is drawn. Each
            // stored value is divided by its ratio: centre (200,100) and radii 40 and 20, with
            // both ratios 2, give centre (100,50) and radii 20 and 10.
            drawingContext.DrawEllipse(null, new Pen(FillColor, GetScaledLineWidth(3, this.WidthRatio)),
                new Point(CenterPoint.X / (this.WidthRatio), CenterPoint.Y / (this.HeightRatio)),
                RadiusX / (this.WidthRatio), RadiusY / (this.HeightRatio));
        }
    }
}

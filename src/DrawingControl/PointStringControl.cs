/*
 * Draws a filled ellipse centred at (X, Y), with its radii set by Rang. Position, radii and pen
 * width are all divided by the inherited WidthRatio and HeightRatio, and any change to Rang runs
 * OnPropertyChange through the static callback.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 校准点显示
    /// </summary>
    public class PointStringControl : CordControl
    {
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty RangProperty = DependencyProperty.Register("Rang", typeof(double), typeof(PointStringControl), new PropertyMetadata(1.0, new PropertyChangedCallback(PropertyChangedCallback)));



        /// <summary>
        /// 大小
        /// </summary>
        public double Rang
        {
            get { return (double)GetValue(RangProperty); }
            set { SetValue(RangProperty, value); }
        }

        static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as PointStringControl;
            shape.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The horizontal radius uses WidthRatio and the vertical radius uses HeightRatio. For
            // example, Rang=4 with WidthRatio=2 and HeightRatio=1 gives radii of 2 and 4. The pen
            // width of 2 is scaled only by WidthRatio.
            drawingContext.DrawEllipse(FillColor,new Pen(FillColor,2/WidthRatio),
                new Point(X/WidthRatio, Y/HeightRatio), Rang/WidthRatio, Rang/HeightRatio);

        

        }
    }
}

/*
 * Renders a single straight line between (X, Y) and (X1, Y1), dividing the x coordinates by
 * WidthRatio and the y coordinates by HeightRatio, both inherited from CordControl.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class LineDrawControl : CordControl
    {
        #region 线段
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
               "X1", typeof(double), typeof(LineDrawControl), new PropertyMetadata(0D, PropertyChangedCallback));

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(
               "Y1", typeof(double), typeof(LineDrawControl), new PropertyMetadata(0D, PropertyChangedCallback));

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        /// <summary>
        /// X1 and Y1 share this callback, and each change is forwarded to the base
        /// OnPropertyChange.
        /// </summary>
        private static void PropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var item = d as LineDrawControl;
            item.OnPropertyChange();
        }
        #endregion
        protected override void OnRender(DrawingContext drawingContext)
        {
            // For example, X1 = 200 with WidthRatio 2 and Y1 = 90 with HeightRatio 3 puts the end
            // point at (100, 30). The pen width comes from GetScaledLineWidth with base 3 and
            // WidthRatio.
            drawingContext.DrawLine(new Pen(FillColor, GetScaledLineWidth(3, WidthRatio)), new Point(X / WidthRatio, Y / HeightRatio), new Point(X1 / WidthRatio, Y1 / HeightRatio));
        }
    }
}

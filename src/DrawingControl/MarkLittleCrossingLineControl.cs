/*
 * Draws a small plus-shaped marker centered at (X/WidthRatio, Y/HeightRatio), with arms reaching
 * Range units each way. A change to Range, Thickness or any base property invalidates the control
 * and redraws it.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class MarkLittleCrossingLineControl : CordControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding on Range writes changes back to its source
        /// without declaring a mode.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(double), typeof(MarkLittleCrossingLineControl),
                new FrameworkPropertyMetadata(0.00, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));
        public double Range { get { return (double)GetValue(RangeProperty); } set { SetValue(RangeProperty, value); } }

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(MarkLittleCrossingLineControl),
                        new FrameworkPropertyMetadata(3.0, PropertyChangedCallback));
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkLittleCrossingLineControl sender = d as MarkLittleCrossingLineControl;
            sender.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // LineWidth wins when it is set; otherwise Thickness is used. Each arm's pen width is
            // then divided by its own axis ratio unless that ratio is zero or below. With
            // Thickness 3, WidthRatio 2, X 100 and Range 5, the horizontal arm is 1.5 wide and
            // runs from x 45 to 55.
            double lineWidth = double.IsNaN(LineWidth) ? Thickness : LineWidth;
            double horizationalLineWidth = WidthRatio <= 0 ? lineWidth : lineWidth / WidthRatio;
            double verticalineWidth = HeightRatio <= 0 ? lineWidth : lineWidth / HeightRatio;

            drawingContext.DrawLine(new Pen(FillColor, horizationalLineWidth),
                new Point(X / WidthRatio - Range, Y / HeightRatio), new Point(X / WidthRatio + Range, Y / HeightRatio));

            drawingContext.DrawLine(new Pen(FillColor, verticalineWidth),
                new Point(X / WidthRatio, Y / HeightRatio - Range), new Point(X / WidthRatio, Y / HeightRatio + Range));
        }
    }
}

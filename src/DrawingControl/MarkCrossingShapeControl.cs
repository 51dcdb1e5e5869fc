/*
 * Draws a dashed lime cross centred in the control, with a horizontal arm RangeWidth long and a
 * vertical arm RangeHeight long; Thickness sets the pen width. Any change to the four registered
 * doubles is forwarded to the base OnPropertyChange.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 编辑器中测试区域控件
    /// </summary>
    public class MarkCrossingShapeControl : CordControl
    {
        /// <summary>
        /// Range, RangeWidth and RangeHeight bind two-way by default, so a binding without an
        /// explicit Mode writes values back to its source.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register(
                "Range",
                typeof(double),
                typeof(MarkCrossingShapeControl),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

        public double Range
        {
            get => (double)GetValue(RangeProperty);
            set => SetValue(RangeProperty, value);
        }

        public static readonly DependencyProperty RangeWidthProperty =
            DependencyProperty.Register(
                "RangeWidth",
                typeof(double),
                typeof(MarkCrossingShapeControl),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

        public double RangeWidth
        {
            get => (double)GetValue(RangeWidthProperty);
            set => SetValue(RangeWidthProperty, value);
        }

        public static readonly DependencyProperty RangeHeightProperty =
            DependencyProperty.Register(
                "RangeHeight",
                typeof(double),
                typeof(MarkCrossingShapeControl),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

        public double RangeHeight
        {
            get => (double)GetValue(RangeHeightProperty);
            set => SetValue(RangeHeightProperty, value);
        }

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(
                "Thickness",
                typeof(double),
                typeof(MarkCrossingShapeControl),
                new FrameworkPropertyMetadata(3D, PropertyChangedCallback));

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        private static void PropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var item = d as MarkCrossingShapeControl;
            item.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Pen width is inversely proportional to Thickness: the default of 3 gives a width of
            // 1, and a Thickness of 6 gives 0.5.
            Pen pen = new Pen(Brushes.Lime, 3 / Thickness);
            // WPF dash lengths are multiples of the pen width, and a one-entry array repeats as
            // both dash and gap. This gives dashes and gaps of 5 pen widths each.
            pen.DashStyle = new DashStyle(new System.Collections.Generic.List<double> { 5 }, 0);

            // The arm lengths use RangeWidth and RangeHeight as given, without the width or height
            // ratios. With ActualWidth 100, ActualHeight 60 and RangeWidth 40, this line runs from
            // (30, 30) to (70, 30).
            drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - RangeWidth / 2, ActualHeight / 2), new Point(ActualWidth / 2 + RangeWidth / 2, ActualHeight / 2));
            drawingContext.DrawLine(pen, new Point(ActualWidth / 2, ActualHeight / 2 - RangeHeight / 2), new Point(ActualWidth / 2, ActualHeight / 2 + RangeHeight / 2));
        }
    }
}

/*
 * Draws two pairs of parallel lines mirrored about the control's centre. The horizontal pair is
 * spaced HorizontalHeight / HeightRatio apart, and the vertical pair VerticalWidth / WidthRatio
 * apart. Each visibility property chooses whether its pair is drawn, and IsShowSolidLine switches
 * between a solid and a dashed pen. ParallelVirtualLineUseRect picks the layout. True draws every
 * visible line across the whole control. False, when both pairs are visible, stops each line where
 * it meets the other pair, so only the outline of the plus-shaped union of the two bands remains.
 * Changes to the spacings, visibilities and Thickness are forwarded to the base OnPropertyChange.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class ParallelVirtualLineControl : CordControl
    {
        public static readonly DependencyProperty HorizontalHeightProperty =
            DependencyProperty.Register(
                "HorizontalHeight",
                typeof(double),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(0d, PropertyChangedCallback));

        public double HorizontalHeight
        {
            get => (double)GetValue(HorizontalHeightProperty);
            set => SetValue(HorizontalHeightProperty, value);
        }

        public static readonly DependencyProperty HorizontalVisibilityProperty =
            DependencyProperty.Register(
                "HorizontalVisibility",
                typeof(Visibility),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(Visibility.Visible, PropertyChangedCallback));

        public Visibility HorizontalVisibility
        {
            get => (Visibility)GetValue(HorizontalVisibilityProperty);
            set => SetValue(HorizontalVisibilityProperty, value);
        }

        public static readonly DependencyProperty VerticalVisibilityProperty =
            DependencyProperty.Register(
                "VerticalVisibility",
                typeof(Visibility),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(Visibility.Visible, PropertyChangedCallback));

        public Visibility VerticalVisibility
        {
            get => (Visibility)GetValue(VerticalVisibilityProperty);
            set => SetValue(VerticalVisibilityProperty, value);
        }

        public static readonly DependencyProperty VerticalWidthProperty =
            DependencyProperty.Register(
                "VerticalWidth",
                typeof(double),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(0d, PropertyChangedCallback));

        public double VerticalWidth
        {
            get => (double)GetValue(VerticalWidthProperty);
            set => SetValue(VerticalWidthProperty, value);
        }

        private static void PropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var item = d as ParallelVirtualLineControl;
            item.OnPropertyChange();
        }

        /// <summary>
        /// No default is given, so Thickness starts at 0, the default for double, until it is set.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(
                "Thickness",
                typeof(double),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(ThicknessChangedCallback));

        public double Thickness
        {
            get => (double)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        private static void ThicknessChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var item = d as ParallelVirtualLineControl;
            item.OnPropertyChange();
        }

        /// <summary>
        /// This property, the colour and ParallelVirtualLineUseRect have no change callback, so
        /// setting them does not call OnPropertyChange. OnRender reads their current values
        /// whenever it runs.
        /// </summary>
        public static readonly DependencyProperty IsShowSolidLineProperty =
            DependencyProperty.Register(
                "IsShowSolidLine",
                typeof(bool),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(false));

        public bool IsShowSolidLine
        {
            get => (bool)GetValue(IsShowSolidLineProperty);
            set => SetValue(IsShowSolidLineProperty, value);
        }

        public static readonly DependencyProperty ParallelVirtualLineColorProperty =
            DependencyProperty.Register(
                "ParallelVirtualLineColor",
                typeof(Brush),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(Brushes.Lime));

        public Brush ParallelVirtualLineColor
        {
            get => (Brush)GetValue(ParallelVirtualLineColorProperty);
            set => SetValue(ParallelVirtualLineColorProperty, value);
        }

        /// <summary>
        /// 按照 使用矩形虚线
        /// </summary>
        public static readonly DependencyProperty ParallelVirtualLineUseRectProperty =
            DependencyProperty.Register(
                "ParallelVirtualLineUseRect",
                typeof(bool),
                typeof(ParallelVirtualLineControl),
                new PropertyMetadata(true));

        public bool ParallelVirtualLineUseRect
        {
            get { return (bool)GetValue(ParallelVirtualLineUseRectProperty); }
            set { SetValue(ParallelVirtualLineUseRectProperty, value); }
        }



        /// <summary>
        /// mhh and mvw are the scaled gaps within each pair. With ActualHeight 100,
        /// HorizontalHeight 40 and HeightRatio 2, mhh is 20, and the horizontal lines sit at y = 40
        /// and y = 60.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(ParallelVirtualLineColor, Thickness);
            double mhh = HorizontalHeight / HeightRatio;
            double mvw = VerticalWidth / WidthRatio;
            // The one-entry dash array gives equal dashes and gaps of 5 pen widths. When
            // IsShowSolidLine is true, the pen keeps its default solid style.
            if (!IsShowSolidLine) pen.DashStyle = new DashStyle(new System.Collections.Generic.List<double> { 5 }, 0);
            // In this mode each branch tests for Collapsed explicitly, so a Hidden value matches
            // no branch. Visible paired with Hidden, or both Hidden, draws nothing.
            if (ParallelVirtualLineUseRect == false)
            {

                if (HorizontalVisibility == Visibility.Visible && VerticalVisibility == Visibility.Collapsed)
                {
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 - mhh / 2), new Point(ActualWidth, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 + mhh / 2), new Point(ActualWidth, ActualHeight / 2 + mhh / 2));
                }

                if (VerticalVisibility == Visibility.Visible && HorizontalVisibility == Visibility.Collapsed)
                {
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - mvw / 2, 0), new Point(ActualWidth / 2 - mvw / 2, ActualHeight));
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 + mvw / 2, 0), new Point(ActualWidth / 2 + mvw / 2, ActualHeight));
                }

                // With both pairs visible, each vertical line is split into a part above the upper
                // horizontal line and a part below the lower one. Each horizontal line is split
                // into parts to the left and right of the vertical pair, and nothing is drawn
                // inside the central rectangle where the bands cross. With ActualWidth 200, mvw
                // 40, ActualHeight 100 and mhh 20, the left vertical line runs at x = 80 from y 0
                // to 40 and from y 100 to 60.
                if (VerticalVisibility == Visibility.Visible && HorizontalVisibility == Visibility.Visible)
                {
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - mvw / 2, 0), new Point(ActualWidth / 2 - mvw / 2, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 + mvw / 2, 0), new Point(ActualWidth / 2 + mvw / 2, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - mvw / 2, ActualHeight), new Point(ActualWidth / 2 - mvw / 2, ActualHeight / 2 + mhh / 2));
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 + mvw / 2, ActualHeight), new Point(ActualWidth / 2 + mvw / 2, ActualHeight / 2 + mhh / 2));

                    // The horizontal segments end at the vertical lines' x positions, which joins
                    // them to the vertical segments at the rectangle's corners.
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 - mhh / 2), new Point(ActualWidth / 2 - mvw / 2, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 + mhh / 2), new Point(ActualWidth / 2 - mvw / 2, ActualHeight / 2 + mhh / 2));
                    drawingContext.DrawLine(pen, new Point((ActualWidth / 2) + mvw / 2, ActualHeight / 2 - mhh / 2), new Point(ActualWidth, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point((ActualWidth / 2) + mvw / 2, ActualHeight / 2 + mhh / 2), new Point(ActualWidth, ActualHeight / 2 + mhh / 2));
                }
            }
            else
            {
                // Here each pair depends only on its own visibility, and the lines run across the
                // whole control. With both pairs visible, the lines cross and outline the central
                // rectangle.
                if (HorizontalVisibility == Visibility.Visible)
                {
                    //横上
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 - mhh / 2), new Point(ActualWidth, ActualHeight / 2 - mhh / 2));
                    drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2 + mhh / 2), new Point(ActualWidth, ActualHeight / 2 + mhh / 2));
                }
                if (VerticalVisibility == Visibility.Visible)
                {
                    //纵上
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - mvw / 2, 0), new Point(ActualWidth / 2 - mvw / 2, ActualHeight));
                    drawingContext.DrawLine(pen, new Point(ActualWidth / 2 + mvw / 2, 0), new Point(ActualWidth / 2 + mvw / 2, ActualHeight));
                }
            }
        }
    }
}

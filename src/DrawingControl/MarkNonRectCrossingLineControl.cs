/*
 * Draws a crosshair through the middle of the control's bounds, with a configurable brush,
 * thickness and solid or dashed style. Only Thickness and the inherited base properties redraw the
 * control when they change. IsCrossingLineSolid and CrossingLineColor register no change callback,
 * so their new values appear at the next render caused by something else.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class MarkNonRectCrossingLineControl : CordControl
    {
        public static readonly DependencyProperty IsCrossingLineSolidProperty = DependencyProperty.Register("IsCrossingLineSolid", typeof(bool), typeof(MarkNonRectCrossingLineControl),
                        new FrameworkPropertyMetadata(false));
        public bool IsCrossingLineSolid { get { return (bool)GetValue(IsCrossingLineSolidProperty); } set { SetValue(IsCrossingLineSolidProperty, value); } }

        public static readonly DependencyProperty CrossingLineColorProperty = DependencyProperty.Register("CrossingLineColor", typeof(Brush), typeof(MarkNonRectCrossingLineControl),
                        new FrameworkPropertyMetadata(Brushes.Lime));
        public Brush CrossingLineColor { get { return (Brush)GetValue(CrossingLineColorProperty); } set { SetValue(CrossingLineColorProperty, value); } }

        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(MarkNonRectCrossingLineControl),
                        new FrameworkPropertyMetadata(1.0, PropertyChangedCallback));
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkNonRectCrossingLineControl sender = d as MarkNonRectCrossingLineControl;
            sender.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(CrossingLineColor, Thickness);
            // A dash array with one entry gives equal dashes and gaps. WPF measures them in
            // multiples of the pen thickness, so Thickness 1 gives 5-unit dashes and gaps and
            // Thickness 2 gives 10-unit ones.
            if (!IsCrossingLineSolid) pen.DashStyle = new DashStyle(new List<double> { 5 }, 0);
            // Both lines share one pen, so they always have the same color, width and dash
            // pattern.
            drawingContext.DrawLine(pen, new Point(0, ActualHeight / 2), new Point(ActualWidth, ActualHeight / 2));
            drawingContext.DrawLine(pen, new Point(ActualWidth / 2, 0), new Point(ActualWidth / 2, ActualHeight));
        }
    }
}

/*
 * Draws one lime horizontal line across the vertical middle of the control.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class MarkSingleSolidLineControl : CordControl
    {
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register("Thickness", typeof(double), typeof(MarkSingleSolidLineControl),
                        new FrameworkPropertyMetadata(3.0, PropertyChangedCallback));
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkSingleSolidLineControl sender = d as MarkSingleSolidLineControl;
            sender.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            double middleY = ActualHeight / 2;
            // The pen width is 3 divided by Thickness, so a larger Thickness gives a thinner line.
            // The default of 3 gives a 1-unit line, and Thickness 6 gives 0.5.
            Pen pen = new Pen(Brushes.Lime, 3 / Thickness);

            // The line starts at -ActualWidth, so it reaches one full width to the left of the
            // control's origin as well as across the control.
            drawingContext.DrawLine(pen, new Point(-actualWidth, middleY), new Point(actualWidth, middleY));
        }
    }
}

/*
 * Draws a lime crosshair through the center of the control's own bounds, with one horizontal and
 * one vertical line spanning its full size.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class CrossingImageControl : CordControl
    {
        /// <summary>
        /// A plain property, so setting it does not trigger a redraw; the new value is used at the
        /// next render.
        /// </summary>
        public double Thickness { get; set; } = 3;
        public CrossingImageControl()
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(new Pen(Brushes.Lime, Thickness), new Point(0, ActualHeight / 2), new Point(ActualWidth, ActualHeight / 2));
            drawingContext.DrawLine(new Pen(Brushes.Lime, Thickness), new Point(ActualWidth / 2, 0), new Point(ActualWidth / 2, ActualHeight));
        }
    }
}

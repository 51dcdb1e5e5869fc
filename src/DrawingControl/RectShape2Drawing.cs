/*
 * Stores a rectangle as a centre, a half width, a half height and an angle, added to the
 * ShapeDrawing position, tolerance, line width and brush.
 */
namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of Rect
    /// </summary>
    public class RectShape2Drawing : ShapeDrawing
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double HalfWidth { get; set; }
        public double HalfHeigth { get; set; }
        public double Angle { get; set; }
    }
}

/*
 * Carries a centre point and separate X and Y radii on top of ShapeDrawing.
 */
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    public class CircleShapeDrawing : ShapeDrawing
    {
        public Point CenterPoint { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }
}

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// Shape of Polygon
    /// </summary>
    public class PolygonShapeDrawing : ShapeDrawing
    {
        /// <summary>
        /// Second point. The first point is the inherited X/Y.
        /// </summary>
        public double X1 { get; set; }
        public double Y1 { get; set; }
    }
}

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of Line
    /// </summary>
    public class LineShapeDrawing : ShapeDrawing
    {
        /// <summary>
        /// Second end point. The first end point is the inherited X/Y.
        /// </summary>
        public double X1 { get; set; }
        public double Y1 { get; set; }
    }
}

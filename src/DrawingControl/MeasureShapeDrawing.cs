namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of MeasureLine
    /// </summary>
    public class MeasureShapeDrawing : ShapeDrawing
    {
        /// <summary>
        /// Second end point. The first end point is the inherited X/Y.
        /// </summary>
        public double X1 { get; set; }
        public double Y1 { get; set; }
    }
}

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of Rect
    /// </summary>
    public class RectShapeDrawing : ShapeDrawing
    {
        /// <summary>
        /// Opposite corner. The first corner is the inherited X/Y.
        /// </summary>
        public double X1 { get; set; }
        public double Y1 { get; set; }
    }
}

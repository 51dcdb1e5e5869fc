namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of point
    /// </summary>
    public class PointShapeDrawing : ShapeDrawing
    {
    }
}

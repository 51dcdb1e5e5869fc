namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
     
    /// <summary>
    /// Shape of MeasureAngle
    /// </summary>
    public class MeasureAngleShapeDrawing : ShapeDrawing
    {
    }
}

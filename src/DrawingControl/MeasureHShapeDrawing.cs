namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// Shape of MeasureLine
    /// </summary>
    public class MeasureHShapeDrawing : ShapeDrawing
    {
    }
}

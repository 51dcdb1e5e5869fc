/*
 * Drawing modes handed to IShapeDrawCustom, with None fixed at zero.
 */
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum CanvasDrawingMode
    {
        None = 0,
        Grid,
        Axis,
        Layers,
        Actions,
        Snapping
    }
}

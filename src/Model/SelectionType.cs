// ReSharper disable CheckNamespace
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Specifies what to select.
    /// </summary>
    public enum SelectionType
    {
        /// <summary>
        /// Only one value applies at a time; ShapesFirstThenCustomShapes tries regular shapes
        /// before custom ones.
        /// </summary>
        None = 0,
        ShapesOnly,
        CustomShapesOnly,
        ShapesFirstThenCustomShapes,
    }
}

using System;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Specifies the drawing parts of the view which should be invalidated.
    /// </summary>
    [Flags]
    public enum InvalidateViewLevels
    {
        /// <summary>
        /// Combine levels to redraw several parts; All is 255, which covers every bit in the low
        /// byte, including bits not named.
        /// </summary>
        None = 0,
        ShapeLayers = 1,
        ActionLayers = 2,
        Rulers = 4,
        All = 255
    }
}

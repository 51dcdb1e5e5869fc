using System;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Specifies options that determine the way shapes are selected.
    /// </summary>
    [Flags]
    public enum SelectionMethods
    {
        /// <summary>
        /// Flags may be combined; All is 0x37.
        /// </summary>
        None = 0,
        ClickOnTheShape = 0x1,
        CrossingWindow = 0x2,
        ClickInsideTheShape = 0x4,
        ClickOnNothingFiresSelected = 0x8,
        PressSelectAllKey = 0x10,
        PressDeselectAllKey = 0x20,
        PressEnterKey = ClickOnNothingFiresSelected,
        PressDoubleClickInsideTheShapeArea = ClickInsideTheShape,
        WindowWithCrossingShapes = CrossingWindow,
        /// <summary>
        /// All leaves out ClickOnNothingFiresSelected, which must be added on its own when needed.
        /// </summary>
        All = (ClickOnTheShape | CrossingWindow | ClickInsideTheShape | PressSelectAllKey | PressDeselectAllKey)
    }
}

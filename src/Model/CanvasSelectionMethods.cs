using System;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Specifies options that determine the way selection is done
    /// </summary>
    [Flags]
    public enum CanvasSelectionMethods
    {
        /// <summary>
        /// Flags may be combined, for example ClickOnTheShape | CrossingWindow is 0x3.
        /// </summary>
        None = 0,
        ClickOnTheShape = 0x1,
        CrossingWindow = 0x2,
        ClickInsideTheShape = 0x4,
        /// <summary>
        /// Combining these two shift options is ambiguous; choose one.
        /// </summary>
        NoMultipleSelection = 0x8,
        ShiftToToggle = 0x10,
        ShiftToRemove = 0x20,
        ClearSelectionWhenNothingSelected = 0x40,
        ShiftToAdd = 0x80,
        MultipleSelectionEnabled = CrossingWindow,
        ClickOnNothingFiresSelected = ClearSelectionWhenNothingSelected,
    }
}

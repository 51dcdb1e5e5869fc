using System;

namespace ZalmeFen.Controls.ControlCanvas.Events
{
    /// <summary>
    /// How an action ended: terminated (cancelled) or not, and whether the selection is kept.
    /// </summary>
    public class ActionResultEventArgs : EventArgs
    {
        public ActionResultEventArgs(bool terminated = false, bool keepSelectedShapes = true)
        {
            TerminationOccurred = terminated;
            KeepSelectedShapes = keepSelectedShapes;
        }

        public bool TerminationOccurred { get; private set; }
        public bool KeepSelectedShapes { get; private set; }
    }
}

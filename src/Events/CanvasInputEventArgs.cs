using System;
using System.Windows.Forms;
using Gsi.Framework.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.Events
{
    /// <summary>
    /// A mouse event in real (document) coordinates; dispatch stops once Handled is set.
    /// </summary>
    public class CanvasMouseEventArgs : EventArgs
    {
        public CanvasMouseEventArgs(MouseButtons button, int clicks, int delta, GsiPoint location, Keys modifierKeys)
        {
            Button = button;
            Clicks = clicks;
            Delta = delta;
            X = location.X;
            Y = location.Y;
            ModifierKeys = modifierKeys;
        }

        public MouseButtons Button { get; private set; }
        public int Clicks { get; private set; }
        public int Delta { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }
        public Keys ModifierKeys { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// A key event; dispatch stops once Handled is set.
    /// </summary>
    public class CanvasKeyEventArgs : EventArgs
    {
        public CanvasKeyEventArgs(Keys keyCode, bool control, bool alt, bool shift)
        {
            KeyCode = keyCode;
            Control = control;
            Alt = alt;
            Shift = shift;
        }

        public Keys KeyCode { get; private set; }
        public bool Control { get; private set; }
        public bool Alt { get; private set; }
        public bool Shift { get; private set; }
        public bool Handled { get; set; }
    }
}

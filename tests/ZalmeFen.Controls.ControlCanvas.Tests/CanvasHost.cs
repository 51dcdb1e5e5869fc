using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Interface;

// WinForms and GL contexts are not to be shared across threads: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    /// <summary>
    /// A shown Form holding one BraleMex; drives its canvas with mouse events in pixel coordinates.
    /// </summary>
    public sealed class CanvasHost : IDisposable
    {
        private static readonly MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onMouseMove = typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onMouseUp = typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onMouseWheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onMouseDoubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

        public CanvasHost(int width = 400, int height = 300)
        {
            Form = new Form { ClientSize = new Size(width, height), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            Canvas = new BraleMex { Dock = DockStyle.Fill };
            Form.Controls.Add(Canvas);
            Form.Show();
            Pump();
        }

        public Form Form { get; private set; }
        public BraleMex Canvas { get; private set; }

        /// <summary>The OGLCanvas inside the BraleMex, which raises the mouse events BraleMex handles.</summary>
        public Control View
        {
            get { return Canvas.Controls[0]; }
        }

        /// <summary>Pixel position of a document point.</summary>
        public Point ToPixel(float x, float y)
        {
            GsiPoint p = ((IActionReceiver)Canvas).ToPixel(x, y);
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        /// <summary>A line between two pixel positions, in the inserting colour, not yet in the document.</summary>
        public GsiLine NewLine(int x1, int y1, int x2, int y2)
        {
            var receiver = (IActionReceiver)Canvas;
            return new GsiLine { StartPoint = receiver.ToReal(x1, y1), EndPoint = receiver.ToReal(x2, y2), Color = Canvas.Environment.InsertingShapeColor };
        }

        /// <summary>Adds a line between two pixel positions to the document.</summary>
        public GsiLine AddLine(int x1, int y1, int x2, int y2)
        {
            GsiLine line = NewLine(x1, y1, x2, y2);
            Canvas.AddNewShapes(line);
            return line;
        }

        public void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
            }
        }

        public void Move(Point p, MouseButtons button = MouseButtons.None)
        {
            Raise(onMouseMove, button, 0, p);
        }

        /// <summary>Press and release at p, with a move there first, as a real click gives.</summary>
        public void Click(Point p, MouseButtons button = MouseButtons.Left)
        {
            Move(p);
            Raise(onMouseDown, button, 1, p);
            Raise(onMouseUp, button, 1, p);
        }

        /// <summary>Press at from, move to to with the button held, release there.</summary>
        public void Drag(Point from, Point to, MouseButtons button = MouseButtons.Left)
        {
            Move(from);
            Raise(onMouseDown, button, 1, from);
            Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), button);
            Move(to, button);
            Raise(onMouseUp, button, 1, to);
        }

        public void DoubleClick(Point p)
        {
            Raise(onMouseDoubleClick, MouseButtons.Left, 2, p);
        }

        public void Wheel(Point p, int delta)
        {
            onMouseWheel.Invoke(View, new object[] { new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta) });
            Pump();
        }

        /// <summary>
        /// A key press on the canvas; keyData may carry Control, Shift or Alt. As in the message loop, the view's
        /// pre-processing comes first: a key it leaves to the dialog (arrow keys that are no input keys) never reaches OnKeyDown.
        /// </summary>
        public void Key(Keys keyData)
        {
            Message message = Message.Create(View.Handle, 0x0100 /* WM_KEYDOWN */, (IntPtr)(int)(keyData & Keys.KeyCode), IntPtr.Zero);
            if (View.PreProcessControlMessage(ref message) == PreProcessControlState.MessageProcessed)
            {
                return;
            }
            onKeyDown.Invoke(View, new object[] { new KeyEventArgs(keyData) });
            Pump();
        }

        /// <summary>The rendered client area, read back from the GL front buffer.</summary>
        public Bitmap Snapshot()
        {
            Canvas.Refresh();
            Pump();
            string file = System.IO.Path.GetTempFileName() + ".png";
            Canvas.Save2Picture(0, 0, View.ClientSize.Width, View.ClientSize.Height, file);
            using (var image = Image.FromFile(file))
            {
                var copy = new Bitmap(image);
                System.IO.File.Delete(file);
                return copy;
            }
        }

        private void Raise(MethodInfo method, MouseButtons button, int clicks, Point p)
        {
            method.Invoke(View, new object[] { new MouseEventArgs(button, clicks, p.X, p.Y, 0) });
            Pump();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}

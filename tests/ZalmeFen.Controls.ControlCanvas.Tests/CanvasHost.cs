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

        public CanvasHost(int width = 400, int height = 300)
        {
            Form = new Form { ClientSize = new Size(width, height), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            Canvas = new BraleMex { Dock = DockStyle.Fill };
            Form.Controls.Add(Canvas);
            Form.Show();
            // The image shown fills the client: ToPixel/ToReal and the GL projection then agree.
            ((OGLCanvas)View).UpdateUnitRatio(width, height);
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

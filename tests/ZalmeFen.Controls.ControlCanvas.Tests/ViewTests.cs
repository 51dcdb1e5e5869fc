/*
 * Checks the view side of a hosted canvas: zoom and pan, the point, length and angle getting
 * actions, overlay drawing, picture saving, custom shapes, masks and custom renderers. Run starts
 * a getting action on top of a RecordingAction and counts its completions. When the action
 * completes, Run takes both actions off the canvas, and the test reads the count through the
 * returned function. Input reaches the view through CanvasHost, or through cached MethodInfo
 * objects for protected Control handlers. Results are read through real/pixel conversions or
 * through Drawn, which looks for any non-background pixel near a point. The nested classes are
 * small implementations of the canvas interfaces that the tests exercise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Gsi.Framework;
using Gsi.Framework.Shapes;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.GettingAction;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    /// <summary>
    /// The view jobs of a hosted BraleMex: zoom and pan, the getting actions, overlay drawing,
    /// custom shapes, masks and custom renderers. Until an image is fitted one real unit is one pixel.
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// Protected Control handlers are looked up once and invoked through reflection to deliver
        /// events straight to a control.
        /// </summary>
        private static readonly MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);

        private static GsiLine AddLine(CanvasHost host, float x1, float y1, float x2, float y2)
        {
            var line = new GsiLine { StartPoint = new GsiPoint(x1, y1), EndPoint = new GsiPoint(x2, y2), Color = GsiColor.Red };
            host.Canvas.AddNewShapes(line);
            return line;
        }

        /// <summary>
        /// The range is inclusive: Near(150, 150.8f) passes and Near(150, 151.5f) fails with the
        /// default tolerance of 1.
        /// </summary>
        private static void Near(float expected, float actual, float tolerance = 1)
        {
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        /// <summary>True when a pixel within 2 of (x, y) differs from the top-left pixel, which the tests leave blank.</summary>
        private static bool Drawn(Bitmap shot, int x, int y)
        {
            // Callers must keep (x, y) at least 2 pixels inside the bitmap, or GetPixel throws.
            // The 5 x 5 window allows for line width and placement that is off by a pixel.
            Color background = shot.GetPixel(1, 1);
            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    if (shot.GetPixel(x + dx, y + dy) != background)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts a getting action as a host action does: on top of the host's own action, which keeps
        /// the left clicks from the base selection action. Counts the completions and takes both off then.
        /// </summary>
        private static Func<int> Run<T>(CanvasHost host, T action, Action<T> initialize) where T : IAction
        {
            int completed = 0;
            var owner = new RecordingAction();
            // Both actions come off the canvas inside the completion handler, so later clicks in
            // the same test go to the base action or to the next Run.
            action.ActionCompleted += (s, e) =>
            {
                completed++;
                host.Canvas.RemoveAction(action);
                host.Canvas.RemoveAction(owner);
            };
            // The owner is pushed first so that it sits beneath the getting action, and Initialize
            // runs only after both are pushed.
            host.Canvas.PushAction(owner);
            host.Canvas.PushAction(action);
            initialize(action);
            // The count is read through a closure, so it includes completions that happen after
            // Run returns.
            return () => completed;
        }

        private static NumericTextBox[] VisibleBoxes(CanvasHost host)
        {
            // Hidden boxes among the view's child controls are left out.
            return host.View.Controls.OfType<NumericTextBox>().Where(b => b.Visible).ToArray();
        }

        /// <summary>Types text into an on-screen value box key by key, then presses Enter.</summary>
        private static void Type(CanvasHost host, NumericTextBox box, string text)
        {
            // Selecting all first makes the typed text replace the old value, so a second Type on
            // the same box starts from empty text.
            box.SelectAll();
            foreach (char c in text)
            {
                var press = new KeyPressEventArgs(c);
                onKeyPress.Invoke(box, new object[] { press });
                // Invoking OnKeyPress does not insert text the way a real key press does, so an
                // unhandled character is inserted by hand. A character the box marked handled is
                // dropped.
                if (!press.Handled)
                {
                    box.SelectedText = c.ToString();
                }
            }

            // Enter is sent both as KeyDown and as the '\r' KeyPress. The loop is then pumped, so
            // any reaction to either event, including queued work, has run before the test checks.
            onKeyDown.Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
            onKeyPress.Invoke(box, new object[] { new KeyPressEventArgs('\r') });
            host.Pump();
        }

        /// <summary>Right-clicks and runs the context-menu item with the given text.</summary>
        private static void ChooseFromMenu(CanvasHost host, Point p, string text)
        {
            IList<ContextMenuItemInfo> menus = null;
            EventHandler<ContextMenuRequestedEventArgs> grab = (s, e) =>
            {
                menus = e.Menus;
                e.Handled = true;
            };
            host.Canvas.ContextMenuRequested += grab;
            host.Click(p, MouseButtons.Right);
            // The handler comes off right after the right click, so later requests in the test are
            // not captured. If no request was raised, menus stays null and Single throws.
            host.Canvas.ContextMenuRequested -= grab;
            menus.Single(m => m.Text == text).PerformClick();
        }

        [Fact]
        public void ZoomInAndOutStepTheZoomAndRedrawTheView()
        {
            using (var host = new CanvasHost())
            {
                var zooms = new List<float>();
                host.Canvas.ViewportChanged += (s, e) => zooms.Add(e.ZoomFactor);
                // With a step of 2, starting from factor 1, ZoomIn, ZoomIn and ZoomOut give 2, 4
                // and 2, and each one raises ViewportChanged once.
                host.Canvas.Environment.ZoomInOrOutStep = 2;
                AddLine(host, 20, 100, 80, 100);
                host.Canvas.ZoomIn();
                host.Canvas.ZoomIn();
                host.Canvas.ZoomOut();
                Assert.Equal(new[] { 2f, 4f, 2f }, zooms);
                Bitmap shot = host.Snapshot();
                // At zoom 2 the middle of the line, (50, 100), appears at (100, 200), and the
                // pixel where it sat unzoomed stays blank.
                Assert.True(Drawn(shot, 100, 200));
                Assert.False(Drawn(shot, 50, 100));
            }
        }

        [Fact]
        public void ZoomAllFitsTheDocumentInTheView()
        {
            using (var host = new CanvasHost())
            {
                AddLine(host, 10, 20, 110, 70);
                host.Canvas.ZoomAll();
                GsiPoint a = host.Canvas.ToPixel(10, 20);
                GsiPoint b = host.Canvas.ToPixel(110, 70);
                // Twice as wide as high in a 400 x 300 view: the width fills the view, centred.
                Near(0, a.X);
                Near(400, b.X);
                Near(150, (a.Y + b.Y) / 2);
                // The 100 x 50 box fills 400 pixels across, so the factor is 400 / 100 = 4. At
                // that factor its 50 units of height take 200 of the 300 rows, centred on row 150.
                Assert.Equal(4f, host.Canvas.ZoomFactor, 3);
                // The clipping rectangle is the visible area in real units. It runs from x 10 to
                // 110 and is 300 / 4 = 75 units tall, centred on y 45, halfway between 20 and 70.
                GsiRectangle view = host.Canvas.ClippingRectangle;
                Near(10, view.LowerLeftPoint.X, 0.1f);
                Near(110, view.UpperRightPoint.X, 0.1f);
                Near(45, view.Center.Y, 0.1f);
            }
        }

        [Fact]
        public void ZoomWindowZoomsToTheDraggedRectangle()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.ZoomWindow();
                // The dragged box is 100 x 50 pixels, twice as wide as high against a 4:3 view, so
                // its width sets the factor to 400 / 100 = 4 and its centre (150, 125) lands on
                // the middle row.
                host.Drag(new Point(100, 100), new Point(200, 150));
                Near(0, host.Canvas.ToPixel(100, 100).X);
                Near(400, host.Canvas.ToPixel(200, 150).X);
                Near(150, host.Canvas.ToPixel(150, 125).Y);
                float zoom = host.Canvas.ZoomFactor;
                // A second drag must leave the factor unchanged, so one ZoomWindow call zooms only
                // once.
                host.Drag(new Point(10, 10), new Point(20, 20));
                Assert.Equal(zoom, host.Canvas.ZoomFactor);
            }
        }

        [Fact]
        public void WheelZoomsAboutTheCursorAndDoubleClickResetsTheView()
        {
            using (var host = new CanvasHost())
            {
                var cursor = new Point(300, 200);
                int wheels = 0, ups = 0;
                host.Canvas.MouseWheel += (s, e) => wheels++;
                host.Canvas.MouseUp += (s, e) => ups++;
                GsiPoint before = host.Canvas.ToReal(cursor.X, cursor.Y);
                // One wheel notch of 120 must zoom by one step and must not be reported as a
                // mouse-up. The real point under the cursor stays in place within 0.01, so the
                // zoom is centred on the cursor.
                host.Wheel(cursor, 120);
                GsiPoint after = host.Canvas.ToReal(cursor.X, cursor.Y);
                Assert.Equal(new[] { 1, 0 }, new[] { wheels, ups });
                Assert.Equal(host.Canvas.Environment.ZoomInOrOutStep, host.Canvas.ZoomFactor, 3);
                Near(before.X, after.X, 0.01f);
                Near(before.Y, after.Y, 0.01f);
                host.DoubleClick(cursor);
                Assert.Equal(new[] { 0f, 0f, 1f }, new[] { host.Canvas.ViewOriginX, host.Canvas.ViewOriginY, host.Canvas.ZoomFactor });
            }
        }

        [Theory]
        [InlineData(MouseButtons.Left)]
        [InlineData(MouseButtons.Middle)]
        public void DragPansTheViewOnce(MouseButtons button)
        {
            using (var host = new CanvasHost())
            {
                // A left drag pans after Pan(); a middle drag pans by itself.
                if (button == MouseButtons.Left)
                {
                    host.Canvas.Pan();
                }

                Point from = new Point(100, 100), to = new Point(160, 130);
                // After the drag, the real point that was under the press must lie under the
                // release point within 0.01 units, so the content moves with the mouse.
                GsiPoint grabbed = host.Canvas.ToReal(from.X, from.Y);
                host.Drag(from, to, button);
                GsiPoint under = host.Canvas.ToReal(to.X, to.Y);
                Near(grabbed.X, under.X, 0.01f);
                Near(grabbed.Y, under.Y, 0.01f);
                float originX = host.Canvas.ViewOriginX;
                // Dragging back uses Drag's default button with no new Pan() call. The origin must
                // not move, so the first pan ends with its drag.
                host.Drag(to, from);
                Assert.Equal(originX, host.Canvas.ViewOriginX);
            }
        }

        [Fact]
        public void EscapeDuringAPanRestoresTheOrigin()
        {
            using (var host = new CanvasHost())
            {
                host.Move(new Point(100, 100));
                // The middle button is pressed directly through OnMouseDown and never released, so
                // the pan is still under way when Escape arrives.
                onMouseDown.Invoke(host.View, new object[] { new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0) });
                host.Move(new Point(160, 130), MouseButtons.Middle);
                Assert.NotEqual(0f, host.Canvas.ViewOriginX);
                host.Key(Keys.Escape);
                Assert.Equal(new[] { 0f, 0f }, new[] { host.Canvas.ViewOriginX, host.Canvas.ViewOriginY });
            }
        }

        [Fact]
        public void ClickGivesAPoint()
        {
            using (var host = new CanvasHost())
            {
                PointGettingAction action = host.Canvas.CreatePointGettingAction();
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas));
                host.Click(new Point(120, 80));
                // At the starting zoom of 1 with origin 0, the acquired real point equals the
                // clicked pixel.
                Assert.Equal(1, completed());
                Near(120, action.AcquiredPoint.X, 0.01f);
                Near(80, action.AcquiredPoint.Y, 0.01f);
            }
        }

        [Fact]
        public void TypedCoordinatesGiveAPoint()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.Environment.ShowOnscreenValueBoxes = true;
                PointGettingAction action = host.Canvas.CreatePointGettingAction();
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas));
                host.Move(new Point(150, 100));
                // With value boxes on, a move shows one box for X and one for Y. Typing only the
                // first does not complete the action, and the point is built from the typed
                // values, not from the mouse position.
                NumericTextBox[] boxes = VisibleBoxes(host);
                Assert.Equal(2, boxes.Length);
                Type(host, boxes[0], "12");
                Assert.Equal(0, completed());
                Type(host, boxes[1], "40");
                Assert.Equal(1, completed());
                Assert.Equal(new[] { 12f, 40f }, new[] { action.AcquiredPoint.X, action.AcquiredPoint.Y });
            }
        }

        [Fact]
        public void TwoClicksGiveALength()
        {
            using (var host = new CanvasHost())
            {
                LengthGettingAction action = host.Canvas.CreateLengthGettingAction();
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas));
                host.Click(new Point(100, 100));
                host.Click(new Point(130, 140));
                Assert.Equal(1, completed());
                // The clicks are 30 apart on x and 40 apart on y, so the length is sqrt(30^2 +
                // 40^2) = 50.
                Near(50, action.AcquiredLength, 0.01f);
            }
        }

        [Fact]
        public void TypedLengthIsValidatedThenTaken()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.Environment.ShowOnscreenValueBoxes = true;
                LengthGettingAction action = host.Canvas.CreateLengthGettingAction();
                EventHandler<LengthValidationEventArgs> upTo100 = (s, e) => e.LengthIsValid = e.Length <= 100;
                // The start point is given, so only one box appears. 150 fails the handler's limit
                // of 100 and leaves the action waiting; 30 then passes and is taken exactly.
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas, new GsiPoint(100, 100), upTo100));
                host.Move(new Point(120, 100));
                NumericTextBox box = VisibleBoxes(host).Single();
                Type(host, box, "150");
                Assert.Equal(0, completed());
                Type(host, box, "30");
                Assert.Equal(1, completed());
                Assert.Equal(30f, action.AcquiredLength);
            }
        }

        [Fact]
        public void ThreeClicksGiveAnAngle()
        {
            using (var host = new CanvasHost())
            {
                AngleGettingAction action = host.Canvas.CreateAngleGettingAction();
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas));
                // The clicks give the reference point, a start point to its right and an end point
                // straight below it in pixels, which is a quarter turn, pi / 2.
                host.Click(new Point(200, 150));
                host.Click(new Point(300, 150));
                host.Click(new Point(200, 250));
                Assert.Equal(1, completed());
                Near((float)Math.PI / 2, action.AcquiredAngle, 0.001f);

                // Given the reference, start and end points and a validator, one click gives the angle.
                AngleGettingAction seeded = host.Canvas.CreateAngleGettingAction();
                completed = Run(host, seeded, a => a.Initialize(host.Canvas, new GsiPoint(200, 150), new GsiPoint(300, 150), new GsiPoint(200, 250),
                    (s, e) => e.AngleIsValid = true));
                // With all three points given, the click at (100, 150) lies to the left of the
                // reference, which is half a turn from the start direction: pi.
                host.Click(new Point(100, 150));
                Assert.Equal(1, completed());
                Near((float)Math.PI, seeded.AcquiredAngle, 0.001f);
            }
        }

        [Fact]
        public void AngleTypedAfterEnterAngleFromTheMenuIsValidatedInRadians()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.Environment.ShowOnscreenValueBoxes = false;
                AngleGettingAction action = host.Canvas.CreateAngleGettingAction();
                EventHandler<AngleValidationEventArgs> upToRightAngle = (s, e) => e.AngleIsValid = e.Angle <= Math.PI / 2 + 0.001;
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas, new GsiPoint(200, 150), new GsiPoint(300, 150), upToRightAngle));
                host.Move(new Point(250, 200));
                // With boxes off, no box shows until Enter Angle is chosen from the menu. After
                // that, one box appears on the next move.
                Assert.Empty(VisibleBoxes(host));
                ChooseFromMenu(host, new Point(250, 200), "Enter Angle");
                host.Move(new Point(250, 210));
                NumericTextBox box = VisibleBoxes(host).Single();
                // The value is typed in degrees but the validator sees radians. 120 degrees is
                // about 2.09 rad and fails the pi / 2 limit; 45 then passes and gives pi / 4.
                Type(host, box, "120");
                Assert.Equal(0, completed());
                Type(host, box, "45");
                Assert.Equal(1, completed());
                Near((float)Math.PI / 4, action.AcquiredAngle, 0.001f);
            }
        }

        [Fact]
        public void OverlayMarksTextRectanglesAndCentreLinesAreDrawnUntilDeleted()
        {
            using (var host = new CanvasHost())
            {
                // Overlays are drawn into the image textures; each change makes new ones and deletes the old.
                host.Canvas.AddNewShapes(new GsiImage { Location = new GsiPoint(0, 280), ImageWidth = 20, ImageHeight = 20, ImageData = new Bitmap(8, 8) });
                host.Snapshot();
                // The count is taken after a first snapshot, so textures made by the first draw
                // are already in the baseline.
                int textures = LiveTextures();
                host.Canvas.DrawMark(100, 100, 20, 2);
                host.Canvas.DrawString(250, 60, "MARK", "Arial", FontStyle.Regular, 30);
                host.Canvas.DrawRect(100, 220, 60, 40, 0);
                // The centre line is given as two segments that cross at (300, 200), and the point
                // checked, (330, 200), lies on the horizontal one.
                host.Canvas.DrawCenterLine(new GsiPoint(250, 200), new GsiPoint(350, 200), new GsiPoint(300, 150), new GsiPoint(300, 250));
                Bitmap shot = host.Snapshot();
                Assert.True(Drawn(shot, 100, 90), "mark");
                // The text is looked for along row 54, near its given y of 60, over the 25 columns
                // starting at x 250.
                Assert.Contains(Enumerable.Range(250, 25), x => Drawn(shot, x, 54));
                Assert.True(Drawn(shot, 100, 200), "rectangle");
                Assert.True(Drawn(shot, 330, 200), "centre line");
                // The count must be unchanged after four overlays were drawn, so no drawing left
                // extra textures behind.
                Assert.Equal(textures, LiveTextures());
                host.Canvas.DeleteOtherShapes();
                shot = host.Snapshot();
                // After DeleteOtherShapes the mark, the text and the rectangle must all be gone.
                Assert.False(Drawn(shot, 100, 90), "mark");
                Assert.DoesNotContain(Enumerable.Range(250, 25), x => Drawn(shot, x, 54));
                Assert.False(Drawn(shot, 100, 200), "rectangle");
            }
        }

        /// <summary>
        /// glIsTexture comes from the system GL library and returns a GLboolean, one byte, which is
        /// nonzero when the name is a texture in the current context.
        /// </summary>
        [DllImport("libGL.so.1")]
        private static extern byte glIsTexture(uint texture);

        /// <summary>Texture names 1 to 32 in the current GL context, the last canvas drawn.</summary>
        private static int LiveTextures()
        {
            // Only names 1 to 32 are probed, so the count is meaningful only while fewer than 32
            // textures are in use.
            return Enumerable.Range(1, 32).Count(id => glIsTexture((uint)id) != 0);
        }

        [Fact]
        public void Save2PictureWritesTheGivenArea()
        {
            string file = Path.GetTempFileName() + ".png";
            // Later a directory with this file's name is created in its place, so writing the log
            // there fails.
            string log = Path.Combine(Path.GetTempPath(), "OGLCanvas.txt");
            using (var host = new CanvasHost())
            {
                AddLine(host, 0, 150, 400, 150);
                host.Snapshot();
                // GL rows count from the bottom: rows 140..159 from the bottom hold the line 10 rows down.
                host.Canvas.Save2Picture(100, 140, 50, 20, file);

                // A save that fails is logged and swallowed, even where the log cannot be written.
                File.Delete(log);
                Directory.CreateDirectory(log);
                try
                {
                    // The target folder has a random name that does not exist, so the save fails,
                    // and the call must return without throwing.
                    host.Canvas.Save2Picture(0, 0, 10, 10, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing.png"));
                }
                finally
                {
                    // The directory is removed in finally, so the log path is free again whatever
                    // happens.
                    Directory.Delete(log);
                }
            }

            using (var picture = new Bitmap(file))
            {
                // The picture is exactly the 50 x 20 area. The line shows at mid-height (25, 10),
                // while rows 1 and 18 both match each other as background.
                Assert.Equal(new Size(50, 20), picture.Size);
                Assert.True(Drawn(picture, 25, 10));
                Assert.Equal(picture.GetPixel(25, 1), picture.GetPixel(25, 18));
            }

            File.Delete(file);
        }

        [Fact]
        public void CustomShapeIsDrawnAndAClickOnItStartsItsEditingAction()
        {
            using (var host = new CanvasHost())
            {
                var shape = new SquareShape();
                host.Canvas.AddCustomShape(shape);
                Bitmap shot = host.Snapshot();
                // A positive draw count shows the canvas called DrawOnTopOfShapes during the
                // snapshot.
                Assert.True(shape.Draws > 0);
                Assert.True(Drawn(shot, 300, 200));
                // A click at the square's centre passes SelectShape. The canvas then starts the
                // square's editing action with itself as receiver, and later mouse moves reach
                // that action.
                host.Click(new Point(300, 200));
                Assert.Same(host.Canvas, shape.Editor.Receiver);
                host.Move(new Point(310, 210));
                Assert.True(shape.Editor.Moves > 0);
            }
        }

        [Fact]
        public void StoredShapeLayersImageIsDrawnBackAfterTheViewGrows()
        {
            using (var host = new CanvasHost())
            {
                // StoreShapeLayersImage belongs to OGLCanvas, so the view is cast. After the
                // document is replaced, the stored image is the only source of the line at row
                // 150.
                var view = (OGLCanvas)host.View;
                AddLine(host, 50, 150, 350, 150);
                host.Snapshot();
                view.StoreShapeLayersImage();
                host.Canvas.Document = new ShapeDocument();
                // The view grows to 500 pixels across, wider than the 400 pixels of the stored
                // image.
                host.Form.ClientSize = new Size(500, 300);
                // The X server resizes the window a moment later.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(50);
                    host.Pump();
                }

                // The custom shape draws the stored image over an empty document. The line must
                // show at (200, 150), with nothing at (200, 120) and nothing at (450, 150), which
                // lies beyond the image's 400 columns.
                host.Canvas.AddCustomShape(new SquareShape(g => view.DrawStoredShapeLayersImage()));
                Bitmap shot = host.Snapshot();
                Assert.True(Drawn(shot, 200, 150));
                Assert.False(Drawn(shot, 200, 120));
                Assert.False(Drawn(shot, 450, 150));
            }
        }

        [Fact]
        public void DrawingCallsDrawWhereTheyAreGiven()
        {
            using (var host = new CanvasHost())
            {
                // A white 20 x 20 bitmap is drawn with its corner at (300, 200), so the pixel
                // (310, 210) falls inside it.
                var bitmap = new Bitmap(20, 20);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                }

                host.Canvas.AddCustomShape(new SquareShape(g =>
                {
                    g.SetDrawingColor(GsiColor.Red);
                    // DrawPolyline takes flat x, y pairs after the closed flag: two points give
                    // one segment and three points give two.
                    g.DrawPolyline(false, 50f, 100f, 150f, 100f);
                    g.DrawPolyline(false, 50f, 200f, 150f, 200f, 150f, 250f);
                    host.Canvas.DrawBitmap(bitmap, 300, 200);
                }));
                Bitmap shot = host.Snapshot();
                Assert.True(Drawn(shot, 100, 100), "two-point polyline");
                Assert.True(Drawn(shot, 150, 230), "three-point polyline");
                Assert.True(Drawn(shot, 310, 210), "bitmap");
                Assert.False(Drawn(shot, 100, 50), "bitmap at the origin");
            }
        }

        [Fact]
        public void MaskedShapesAreHiddenUntilTheMasksAreCleared()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = AddLine(host, 50, 150, 350, 150);
                AddLine(host, 50, 250, 350, 250);
                // Only the first line is masked. The line at y 250 keeps drawing, and clearing the
                // masks brings the first line back.
                host.Canvas.AddToMaskedShapes(new[] { line });
                Bitmap shot = host.Snapshot();
                Assert.False(Drawn(shot, 200, 150));
                Assert.True(Drawn(shot, 200, 250));
                host.Canvas.ClearMaskedShapes();
                Assert.True(Drawn(host.Snapshot(), 200, 150));
            }
        }

        [Fact]
        public void DrawHandlerDrawsTheShapesItSupports()
        {
            using (var host = new CanvasHost())
            {
                AddLine(host, 50, 100, 350, 100);
                // The handler claims every GsiLine, so the line at y 100 is drawn only through the
                // handler, 100 units lower at y 200.
                host.Canvas.SetDrawHandler(new LowerLineDrawer());
                Bitmap shot = host.Snapshot();
                Assert.True(Drawn(shot, 200, 200));
                Assert.False(Drawn(shot, 200, 100));
            }
        }

        [Fact]
        public void ZoomIsClampedToTheEnvironmentLimits()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.Environment.MaximumZoomFactor = 1.2f;
                host.Canvas.Environment.MinimumZoomFactor = 0.8f;
                // ZoomIn from 1 stops at the 1.2 limit, and a two-notch wheel cannot go past it
                // either.
                host.Canvas.ZoomIn();
                Assert.Equal(1.2f, host.Canvas.ZoomFactor);
                host.Wheel(new Point(200, 150), 240);
                Assert.Equal(1.2f, host.Canvas.ZoomFactor);
                ((ICanvas)host.Canvas).UpdateViewport(0, 0, 0.1f);
                // UpdateViewport is reached through a cast to ICanvas. A request for 0.1 gives the
                // 0.8 floor, and ZoomOut stays at that floor.
                Assert.Equal(0.8f, host.Canvas.ZoomFactor);
                host.Canvas.ZoomOut();
                Assert.Equal(0.8f, host.Canvas.ZoomFactor);
            }
        }

        [Fact]
        public void ZeroSizedZoomBoxesLeaveTheViewAlone()
        {
            using (var host = new CanvasHost())
            {
                int changes = 0;
                host.Canvas.ViewportChanged += (s, e) => changes++;
                // The box has no width (x is 10 at both corners), and the only line has no height
                // (y is 20 at both ends). Neither gives an area to fit, so no ViewportChanged is
                // raised and the factor stays 1.
                host.Canvas.ZoomRectangle(new GsiPoint(10, 10), new GsiPoint(10, 50));
                AddLine(host, 10, 20, 110, 20);
                host.Canvas.ZoomAll();
                Assert.Equal(0, changes);
                Assert.Equal(1f, host.Canvas.ZoomFactor);
            }
        }

        [Fact]
        public void RejectedClickKeepsWaitingForAValidPoint()
        {
            using (var host = new CanvasHost())
            {
                PointGettingAction action = host.Canvas.CreatePointGettingAction();
                host.Canvas.Environment.ShowOnscreenValueBoxes = false;
                EventHandler<PointValidationEventArgs> leftHalf = (s, e) => e.PointIsValid = e.X < 200;
                Func<int> completed = Run(host, action, a => a.Initialize(host.Canvas, leftHalf));
                host.Move(new Point(100, 120));
                // x 300 fails the handler's X < 200 rule and the action keeps waiting. The click
                // at (150, 90) then completes with its exact coordinates.
                host.Click(new Point(300, 100));
                Assert.Equal(0, completed());
                host.Click(new Point(150, 90));
                Assert.Equal(1, completed());
                Assert.Equal(new[] { 150f, 90f }, new[] { action.AcquiredPoint.X, action.AcquiredPoint.Y });
            }
        }

        /// <summary>
        /// A 40 x 40 square around (300, 200), drawn on top of the shapes unless another drawing is given,
        /// that edits itself with a recording action.
        /// </summary>
        private sealed class SquareShape : ICustomShape
        {
            /// <summary>
            /// Public fields let a test read the editing action and the draw count straight from
            /// the shape.
            /// </summary>
            public readonly RecordingAction Editor = new RecordingAction();
            public int Draws;
            private readonly Action<IShapeDraw> draw;

            public SquareShape(Action<IShapeDraw> draw = null)
            {
                // Without a given drawing, the square from (280, 180) to (320, 220) is filled. A
                // given delegate replaces that fill entirely.
                this.draw = draw ?? (graphics =>
                {
                    graphics.SetDrawingColor(GsiColor.Green);
                    graphics.FillRectangle(280, 180, 320, 220);
                });
            }

            public void Initialize(IActionReceiver actReceiver)
            {
            }

            public void DrawOnTopOfShapes(IShapeDraw graphics)
            {
                Draws++;
                draw(graphics);
            }

            public void DrawOnTopOfSnapping(IShapeDraw graphics)
            {
            }

            public void DrawOnTopOfActions(IShapeDraw graphics)
            {
            }

            public void DrawOnTopOfAxis(IShapeDraw graphics)
            {
            }

            public void DrawOnTopOfGrid(IShapeDraw graphics)
            {
            }

            public void DrawOnBottom(IShapeDraw graphics)
            {
            }

            public IAction GetEditingAction()
            {
                // The same Editor is returned every time, so a test can inspect the action the
                // canvas started.
                return Editor;
            }

            public bool SelectShape(GsiPoint point)
            {
                // The bounds are inclusive: a point 20 away on both axes, such as (320, 220),
                // still selects the shape.
                return Math.Abs(point.X - 300) <= 20 && Math.Abs(point.Y - 200) <= 20;
            }
        }

        /// <summary>Records its start and mouse moves; takes the left clicks, as a host's action does.</summary>
        private sealed class RecordingAction : IAction
        {
            public IActionReceiver Receiver;
            public int Moves;

            public event EventHandler<ActionResultEventArgs> ActionCompleted;

            public void Initialize(IActionReceiver actReceiver)
            {
                Receiver = actReceiver;
            }

            public void MouseMove(CanvasMouseEventArgs mouseEventArgs)
            {
                Moves++;
            }

            public void Terminate()
            {
                // Reports completion with a true result to whoever listens to ActionCompleted.
                ActionCompleted?.Invoke(this, new ActionResultEventArgs(true));
            }

            public void Draw(IShapeDraw graphics)
            {
            }

            public void AppendToContextMenu(IList<ContextMenuItemInfo> menus)
            {
            }

            public void KeyDown(CanvasKeyEventArgs keyEventArgs)
            {
            }

            public void KeyUp(CanvasKeyEventArgs keyEventArgs)
            {
            }

            public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
            {
                // Only left-button presses are marked handled, so right clicks and middle drags
                // stay unhandled here.
                mouseEventArgs.Handled = mouseEventArgs.Button == MouseButtons.Left;
            }

            public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
            {
                mouseEventArgs.Handled = mouseEventArgs.Button == MouseButtons.Left;
            }

            public void MouseWheel(CanvasMouseEventArgs mouseEventArgs)
            {
            }
        }

        /// <summary>Draws every line 100 units lower than it is.</summary>
        private sealed class LowerLineDrawer : IShapeDrawCustom
        {
            public bool CustomDrawSupported(GsiShape shape)
            {
                // Only lines are claimed, and every other shape type is left to the canvas.
                return shape is GsiLine;
            }

            public void DrawShapeWithShapeColors(GsiShape shape, CanvasDrawingMode drawingMode, IShapeDraw graphics)
            {
                var line = (GsiLine)shape;
                // Both y values get 100 added, so a line at y 100 is drawn at y 200.
                graphics.DrawLine(line.StartPoint.X, line.StartPoint.Y + 100, line.EndPoint.X, line.EndPoint.Y + 100);
            }

            public void DrawShape(GsiShape shape, CanvasDrawingMode drawingMode, IShapeDraw graphics)
            {
                // Both drawing paths give the same result, and the drawing mode is ignored.
                DrawShapeWithShapeColors(shape, drawingMode, graphics);
            }
        }
    }
}

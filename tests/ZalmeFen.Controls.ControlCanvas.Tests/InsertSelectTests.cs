/*
 * Drives shape inserting and selecting on a hosted canvas through simulated clicks, keys and
 * drags, and also checks the environment settings and NumericTextBox validation. Insert runs an
 * insert action and then checks the promises every insert shares: one ShapesAdded report, the new
 * shape selected, and a single undo that empties the document. Shift and Ctrl are faked by writing
 * into the Mono X11 keyboard driver's key state table through reflection. ClickWith and the Ctrl+A
 * test therefore set the keys just before their input and release them in a finally block, so no
 * later input sees held keys. Private fields of NumericTextBox are read through reflection in the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Properties;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class InsertSelectTests
    {
        /// <summary>
        /// Maps a view pixel to real coordinates as the canvas does for clicks, so expected values
        /// follow whatever zoom and origin the canvas has.
        /// </summary>
        private static GsiPoint Real(CanvasHost host, Point p)
        {
            return ((IActionReceiver)host.Canvas).ToReal(p.X, p.Y);
        }

        /// <summary>
        /// Holds or releases Shift/Ctrl as Control.ModifierKeys reports them: under Mono that is the key
        /// state table of the X11 keyboard driver, which a real key press would set.
        /// </summary>
        private static void HoldKeys(Keys keys)
        {
            // Each step reflects into non-public members of the Mono System.Windows.Forms
            // assembly. If the driver type or a field is absent, GetType or GetField returns null
            // and the next call throws, failing the test.
            Type driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = driver.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var table = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // 16 and 17 are the values of Keys.ShiftKey and Keys.ControlKey, and a state byte with
            // the high bit 0x80 set reads as held. Both bytes are written on every call, so
            // HoldKeys(Keys.None) releases both keys.
            table[16] = (byte)((keys & Keys.Shift) != 0 ? 0x80 : 0);
            table[17] = (byte)((keys & Keys.Control) != 0 ? 0x80 : 0);
        }

        /// <summary>
        /// Holds the modifiers for this one click only. The finally block releases them even if the
        /// click throws.
        /// </summary>
        internal static void ClickWith(CanvasHost host, Keys keys, Point p)
        {
            HoldKeys(keys);
            try
            {
                host.Click(p);
            }
            finally
            {
                HoldKeys(Keys.None);
            }
        }

        /// <summary>Runs an insert with the given clicks and checks what every insert promises.</summary>
        private static T Insert<T>(CanvasHost host, InsertingAction type, params Point[] clicks) where T : GsiShape
        {
            // The handler is attached before the insert starts, so the report raised by the
            // finishing click is recorded.
            var added = new List<GsiShape>();
            host.Canvas.ShapesAdded += (s, e) => added.AddRange(e.Shapes);
            host.Canvas.StartInsertingNewShape(type);
            foreach (Point p in clicks)
            {
                host.Click(p);
            }
            // Single on both lists requires exactly one shape of type T in the document and
            // exactly one shape reported, and Assert.Same requires them to be the same object.
            T shape = host.Canvas.Document.OfType<T>().Single();
            Assert.Same(shape, added.Single());
            Assert.Same(shape, host.Canvas.SelectedShapes.Single());
            // One undo must take out the whole insert and leave nothing more to undo, so each
            // insert is a single undo step. The returned shape is no longer in the document, but
            // callers still read its coordinates.
            host.Canvas.UndoRedoStack.Undo();
            Assert.Empty(host.Canvas.Document.OfType<GsiShape>());
            Assert.False(host.Canvas.UndoRedoStack.CanUndo);
            return shape;
        }

        [Fact]
        public void ClickInsertsADot()
        {
            using (var host = new CanvasHost())
            {
                // The background is read at the click point itself, before anything is inserted
                // there.
                Color background = host.Snapshot().GetPixel(120, 80);
                GsiDot dot = Insert<GsiDot>(host, InsertingAction.Dot, new Point(120, 80));
                GsiPoint at = Real(host, new Point(120, 80));
                // The dot must sit exactly on the real point of the click: the coordinates are
                // compared with no tolerance.
                Assert.Equal(new[] { at.X, at.Y }, new[] { dot.X, dot.Y });
                // Redone, unselected: the dot (a cross about the point) in its own colour shows on the background.
                host.Canvas.UndoRedoStack.Redo();
                Bitmap shot = host.Snapshot();
                // Rows 70 to 90, ten either side of the click row, are searched for any pixel that
                // differs from the background.
                Assert.Contains(Enumerable.Range(70, 21), y => shot.GetPixel(120, y) != background);
            }
        }

        [Fact]
        public void TwoClicksInsertACircleOnTheDiameter()
        {
            using (var host = new CanvasHost())
            {
                GsiEllipticalArc circle = Insert<GsiEllipticalArc>(host, InsertingAction.Circle2Pt, new Point(100, 100), new Point(200, 100));
                GsiPoint a = Real(host, new Point(100, 100)), b = Real(host, new Point(200, 100));
                // (100, 100) and (200, 100) are the ends of a diameter. The centre is their
                // midpoint, the major length is half their distance (the radius), and a ratio of 1
                // makes the shape a circle.
                Assert.Equal((a.X + b.X) / 2, circle.CenterPoint.X, 3);
                Assert.Equal(a.Y, circle.CenterPoint.Y, 3);
                Assert.Equal(Math.Abs(b.X - a.X) / 2, circle.MajorLength, 3);
                Assert.Equal(1f, circle.RatioMinorMajor);
            }
        }

        [Fact]
        public void TwoClicksInsertAClosedRectangle()
        {
            using (var host = new CanvasHost())
            {
                GsiPolyline rect = Insert<GsiPolyline>(host, InsertingAction.Rectangle2Pt, new Point(250, 60), new Point(50, 200));
                GsiPoint a = Real(host, new Point(250, 60)), b = Real(host, new Point(50, 200));
                // The clicks are opposite corners, right one first. The expected vertices are
                // rebuilt from the minimum and maximum on each axis, so the vertex order must not
                // depend on which corner was clicked first.
                float minX = Math.Min(a.X, b.X), maxX = Math.Max(a.X, b.X), minY = Math.Min(a.Y, b.Y), maxY = Math.Max(a.Y, b.Y);
                Assert.True(rect.Closed);
                // Vertices are flattened into x, y pairs in the order (minX, minY), (maxX, minY),
                // (maxX, maxY), (minX, maxY). Exactly four pairs must match, so the first point is
                // not repeated at the end of a closed shape.
                Assert.Equal(new[] { minX, minY, maxX, minY, maxX, maxY, minX, maxY }, rect.Vertices.SelectMany(v => new[] { v.X, v.Y }));
            }
        }

        [Fact]
        public void ClicksAndEnterInsertAnOpenPolyline()
        {
            using (var host = new CanvasHost())
            {
                var clicks = new[] { new Point(50, 50), new Point(150, 60), new Point(150, 160) };
                var added = 0;
                // Counts events, not shapes: a total of one rules out a report for each clicked
                // vertex.
                host.Canvas.ShapesAdded += (s, e) => added++;
                host.Canvas.StartInsertingNewShape(InsertingAction.PolylinePoints);
                foreach (Point p in clicks)
                {
                    host.Click(p);
                }
                host.Key(Keys.Enter);
                GsiPolyline line = host.Canvas.Document.OfType<GsiPolyline>().Single();
                Assert.False(line.Closed);
                // Only X is compared, but the three vertices must follow the clicks in click
                // order.
                Assert.Equal(clicks.Select(p => Real(host, p).X), line.Vertices.Select(v => v.X));
                Assert.Equal(1, added);
                Assert.Same(line, host.Canvas.SelectedShapes.Single());
            }
        }

        [Fact]
        public void RightClickDuringPolylineInsertOffersCloseAndEnd()
        {
            using (var host = new CanvasHost())
            {
                ContextMenuRequestedEventArgs request = null;
                host.Canvas.ContextMenuRequested += (s, e) =>
                {
                    request = e;
                    e.Handled = true;
                };
                host.Canvas.StartInsertingNewShape(InsertingAction.PolylinePoints);
                host.Click(new Point(50, 50));
                host.Click(new Point(150, 50));
                host.Click(new Point(150, 150));
                // The right click comes after three vertices, so the request is made while a
                // polyline is under way.
                host.Click(new Point(160, 160), MouseButtons.Right);

                Assert.NotNull(request);
                Assert.Equal(new Point(160, 160), request.Point);
                string[] keys = request.Menus.Select(m => m.Key).ToArray();
                // Only keys starting with "Polyline" are compared, so other menu items may come
                // and go. These two must both appear, in this order.
                Assert.Equal(new[] { "PolylineInserting_Close", "PolylineInserting_EndPolyline" }, keys.Where(k => k.StartsWith("Polyline")));
                request.Menus.Single(m => m.Key == "PolylineInserting_Close").PerformClick();
                // Pumping runs any work the menu click left queued before the document is read.
                host.Pump();
                GsiPolyline line = host.Canvas.Document.OfType<GsiPolyline>().Single();
                Assert.True(line.Closed);
                // Closing keeps three vertices, so the right-click point (160, 160) is not added
                // as a vertex.
                Assert.Equal(3, line.Vertices.Count);
            }
        }

        [Fact]
        public void ClickInsertsADelayMarker()
        {
            using (var host = new CanvasHost())
            {
                GsiDelay delay = Insert<GsiDelay>(host, InsertingAction.Delay, new Point(100, 100));
                GsiPoint at = Real(host, new Point(100, 100));
                // A delay marker made by one click has both of its end points on the click's real
                // point.
                Assert.Equal(new[] { at.X, at.Y, at.X, at.Y }, new[] { delay.StartPoint.X, delay.StartPoint.Y, delay.EndPoint.X, delay.EndPoint.Y });
            }
        }

        [Theory]
        [InlineData(InsertingAction.Line2Pt)]
        [InlineData(InsertingAction.Circle2Pt)]
        [InlineData(InsertingAction.Rectangle2Pt)]
        public void ASecondClickOnTheFirstPointIsAskedAgain(InsertingAction type)
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.StartInsertingNewShape(type);
                host.Click(new Point(100, 100));
                // The second click repeats the first point. It adds nothing and the action keeps
                // waiting, so the third click at (200, 150) completes exactly one shape.
                host.Click(new Point(100, 100));
                Assert.Empty(host.Canvas.Document.OfType<GsiShape>());
                host.Click(new Point(200, 150));
                Assert.Single(host.Canvas.Document.OfType<GsiShape>());
            }
        }

        [Fact]
        public void EscWithOnePolylinePointCancelsTheInsert()
        {
            using (var host = new CanvasHost())
            {
                host.Canvas.StartInsertingNewShape(InsertingAction.PolylinePoints);
                host.Click(new Point(50, 50));
                // Escape after one vertex ends the insert completely, so the following click and
                // Enter must not produce a polyline.
                host.Key(Keys.Escape);
                host.Click(new Point(150, 50));
                host.Key(Keys.Enter);
                Assert.Empty(host.Canvas.Document.OfType<GsiShape>());
            }
        }

        [Fact]
        public void ClickSelectsTheNearestShapeAndSkipsHiddenOnes()
        {
            using (var host = new CanvasHost())
            {
                // The click at (200, 102) falls between the lines added at y 100 and y 110 and is
                // closer to the first, so a is expected.
                GsiLine a = host.AddLine(50, 100, 350, 100);
                host.AddLine(50, 110, 350, 110);
                GsiLine hidden = host.AddLine(50, 200, 350, 200);
                hidden.ShapeFlag = GsiShapeFlag.Hidden;
                IList<GsiShape> reported = null;
                host.Canvas.ShapesSelected += (s, e) => reported = e.Shapes;

                host.Click(new Point(200, 102));
                Assert.Same(a, host.Canvas.SelectedShapes.Single());
                Assert.Same(a, reported.Single());
                // A click on the hidden line selects nothing, and a click that hits nothing clears
                // the earlier selection.
                host.Click(new Point(200, 200));
                Assert.Empty(host.Canvas.SelectedShapes);

                // With inside clicks allowed, a closed shape on a hidden layer is still skipped.
                host.Canvas.Environment.SelectionMethod |= CanvasSelectionMethods.ClickInsideTheShape;
                var layer = new GsiLayer { LayerFlag = GsiLayerFlag.Hidden };
                host.Canvas.Document.LayerList.Add(layer);
                // The triangle's corners come from view pixels through Real, so the pixel (250,
                // 300) lies inside it whatever the view mapping is. At x 250 the slanted edge is
                // at y 325.
                layer.AddShapes(new GsiShape[] { new GsiPolyline { Closed = true, Vertices = { Real(host, new Point(100, 250)), Real(host, new Point(300, 250)), Real(host, new Point(300, 350)) } } });
                // This click is inside the triangle, away from its outline. While the layer is
                // hidden it selects nothing; once the flag is cleared, the same click selects the
                // triangle.
                host.Click(new Point(250, 300));
                Assert.Empty(host.Canvas.SelectedShapes);
                layer.LayerFlag = GsiLayerFlag.None;
                host.Click(new Point(250, 300));
                Assert.Single(host.Canvas.SelectedShapes);

                // The rules follow an environment object given later: inside clicks turned off there end.
                var environment = new CanvasEnvironmentVariables { SelectionMethod = host.Canvas.Environment.SelectionMethod };
                host.Canvas.Environment = environment;
                // The flag is cleared only after the object is assigned, so the empty result below
                // holds only if the canvas reads the rules from the object it holds at click time.
                environment.SelectionMethod &= ~CanvasSelectionMethods.ClickInsideTheShape;
                // Clicking empty space clears the selection first, so the selection checked
                // afterwards comes from the inside click alone.
                host.Click(new Point(200, 200));
                host.Click(new Point(250, 300));
                Assert.Empty(host.Canvas.SelectedShapes);
            }
        }

        [Theory]
        [InlineData(CanvasSelectionMethods.ShiftToToggle, 2, 1)]
        [InlineData(CanvasSelectionMethods.ShiftToRemove, 1, 0)]
        public void ShiftClickTogglesOrRemovesPerSelectionMethod(CanvasSelectionMethods shiftRule, int afterShiftOnOther, int afterShiftOnSelected)
        {
            using (var host = new CanvasHost())
            {
                // The selection method is set in full, so the result depends only on the shift
                // rule under test.
                host.Canvas.Environment.SelectionMethod = CanvasSelectionMethods.ClickOnTheShape | CanvasSelectionMethods.CrossingWindow | shiftRule;
                GsiLine a = host.AddLine(50, 100, 350, 100);
                GsiLine b = host.AddLine(50, 200, 350, 200);

                host.Click(new Point(120, 100));
                // With ShiftToToggle, shift on b adds it (2 selected) and shift on a removes a (1
                // left). With ShiftToRemove, shift on the unselected b adds nothing (1 selected)
                // and shift on a empties the selection.
                ClickWith(host, Keys.Shift, new Point(120, 200));
                Assert.Equal(afterShiftOnOther, host.Canvas.SelectedShapes.Count);
                ClickWith(host, Keys.Shift, new Point(120, 100));
                Assert.Equal(afterShiftOnSelected, host.Canvas.SelectedShapes.Count);
                Assert.DoesNotContain(a, host.Canvas.SelectedShapes);
            }
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void WindowLeftToRightTakesInsideShapesRightToLeftAlsoCrossing(bool rightToLeft, int expected)
        {
            using (var host = new CanvasHost())
            {
                GsiLine inside = host.AddLine(100, 100, 200, 100);
                host.AddLine(150, 150, 380, 150);
                host.AddLine(100, 280, 200, 280);
                // The window spans (80, 80) to (300, 200). The line at y 100 lies wholly inside,
                // the line at y 150 runs out to x 380 and only crosses the window, and the line at
                // y 280 is outside it.
                Point left = new Point(80, 80), right = new Point(300, 200);

                // A left-to-right drag takes only the inside line (1), and a right-to-left drag
                // also takes the crossing one (2). The line at y 280 is never taken.
                host.Drag(rightToLeft ? right : left, rightToLeft ? left : right);
                Assert.Equal(expected, host.Canvas.SelectedShapes.Count);
                Assert.Contains(inside, host.Canvas.SelectedShapes);
            }
        }

        [Fact]
        public void CtrlASelectsSelectableShapesAndEscDeselects()
        {
            using (var host = new CanvasHost())
            {
                GsiLine a = host.AddLine(50, 50, 350, 50);
                GsiLine b = host.AddLine(50, 100, 350, 100);
                // The hidden line and the non-selectable line must be left out, so Ctrl+A gives a
                // and b only, in document order.
                host.AddLine(50, 150, 350, 150).ShapeFlag = GsiShapeFlag.Hidden;
                host.AddLine(50, 200, 350, 200).ShapeFlag = GsiShapeFlag.NonSelectable;
                IList<GsiShape> reported = null;
                host.Canvas.ShapesSelected += (s, e) => reported = e.Shapes;

                // Ctrl is also held in the driver table, so code that reads Control.ModifierKeys
                // sees it as well as the key data.
                HoldKeys(Keys.Control);
                try
                {
                    host.Key(Keys.Control | Keys.A);
                }
                finally
                {
                    HoldKeys(Keys.None);
                }
                Assert.Equal(new GsiShape[] { a, b }, host.Canvas.SelectedShapes);
                host.Key(Keys.Escape);
                Assert.Empty(host.Canvas.SelectedShapes);
                // Escape must raise ShapesSelected with an empty list; if it raised nothing,
                // reported would still hold a and b from Ctrl+A.
                Assert.Empty(reported);
            }
        }

        [Fact]
        public void LocalizeStringReplacesTextAndUnknownKeysThrow()
        {
            using (var host = new CanvasHost())
            {
                // The handler wraps the key in angle brackets, so the result shows the handler's
                // string was returned.
                host.Canvas.LocalizeString += (s, e) => e.LocalizedString = "<" + e.Key + ">";
                Assert.Equal("<DotLocationTooltip>", host.Canvas.GetLocalizeString("DotLocationTooltip"));
                // Debugger.Break runs first; with no debugger attached Mono goes on to the throw.
                Assert.Throws<ArgumentException>(() => host.Canvas.GetLocalizeString("NoSuchKey"));
            }
        }

        [Fact]
        public void EnvironmentSurvivesASerializeRoundTrip()
        {
            var env = new CanvasEnvironmentVariables
            {
                ZoomInOrOutStep = 3.5f,
                SelectionPixelDistance = 7,
                AllowDeletion = false,
                NudgeDistanceInReal = 0.25f,
                SelectionMethod = CanvasSelectionMethods.ClickOnTheShape | CanvasSelectionMethods.ShiftToToggle,
            };
            var stream = new MemoryStream();
            env.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            var copy = new CanvasEnvironmentVariables();
            copy.Deserialize(new BinaryReader(stream));

            // Position equal to Length shows that Deserialize read exactly the bytes Serialize
            // wrote.
            Assert.Equal(stream.Length, stream.Position);
            // 7f is a float because boxed values are compared with Equals, and an int 7 would not
            // equal a float SelectionPixelDistance.
            Assert.Equal(new object[] { 3.5f, 7f, false, 0.25f, env.SelectionMethod },
                new object[] { copy.ZoomInOrOutStep, copy.SelectionPixelDistance, copy.AllowDeletion, copy.NudgeDistanceInReal, copy.SelectionMethod });
        }

        [Theory]
        [InlineData(CanvasSelectionMethods.NoMultipleSelection | CanvasSelectionMethods.ShiftToRemove)]
        [InlineData(CanvasSelectionMethods.ShiftToAdd | CanvasSelectionMethods.ShiftToRemove)]
        public void SelectionMethodRejectsExclusiveFlags(CanvasSelectionMethods value)
        {
            var env = new CanvasEnvironmentVariables();
            CanvasSelectionMethods before = env.SelectionMethod;
            var changed = false;
            env.EnvironmentChanged += (s, e) => changed = true;
            // Each value combines rules that exclude one another. The setter must throw before
            // changing anything: the old value stays and EnvironmentChanged is not raised.
            Assert.Throws<ArgumentException>(() => env.SelectionMethod = value);
            Assert.Equal(before, env.SelectionMethod);
            Assert.False(changed);
        }

        private static string ErrorOf(NumericTextBox box)
        {
            // The ErrorProvider sits in the private field errorProvider, and GetError returns the
            // message set for this box.
            var provider = (ErrorProvider)typeof(NumericTextBox).GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            return provider.GetError(box);
        }

        [Theory]
        [InlineData("", "Empty")]
        [InlineData("abc", "Decimal")]
        [InlineData("1.5", "Integer")]
        [InlineData("-2", "Negative")]
        [InlineData("0", "Zero")]
        [InlineData("20", "Range")]
        public void NumericTextBoxNamesWhatIsWrongWithTheValue(string text, string rule)
        {
            // With a range of -5 to 10, each input except "20" fails only on its own rule. "-2"
            // and "0" lie inside the range, and "1.5" is rejected only while integers alone are
            // allowed.
            using (var box = new NumericTextBox { MinimumAllowed = -5, MaximumAllowed = 10 })
            {
                // Only the flag named by the rule is turned on, so each row expects exactly one
                // message.
                box.AllowIntegersOnly = rule == "Integer";
                box.NegativeNotAllowed = rule == "Negative";
                box.ZeroNotAllowed = rule == "Zero";
                box.Text = text;
                // The range message is formatted with the limits -5 and 10 as strings.
                var messages = new Dictionary<string, string>
                {
                    { "Empty", LocalizingResources.ValueCannotBeEmptyMsg },
                    { "Decimal", LocalizingResources.EnterDecimalValueMsg },
                    { "Integer", LocalizingResources.EnterIntegerValueMsg },
                    { "Negative", LocalizingResources.NegativeValuesAreNotAllowedMsg },
                    { "Zero", LocalizingResources.ValueCannotBeZeroMsg },
                    { "Range", string.Format(LocalizingResources.ValueGreaterThanEqualMinAndLessThanEqualMax, "-5", "10") },
                };
                // A false result must come with the error text that ErrorOf reads back.
                Assert.False(box.IsValueValidAndSetError());
                Assert.Equal(messages[rule], ErrorOf(box));
            }
        }

        [Theory]
        [InlineData("5", true)]
        [InlineData("0", false)]
        public void NumericTextBoxFinishesOnlyAValidEntry(string text, bool finished)
        {
            using (var box = new NumericTextBox { ZeroNotAllowed = true })
            {
                var events = new List<string>();
                box.ValueEnteringStarted += (s, e) => events.Add("started");
                box.ValueEnteringFinished += (s, e) => events.Add("finished");
                box.ValueEnteringCanceled += (s, e) => events.Add("canceled");
                // OnKeyPress is protected on Control, so it is invoked through reflection. One key
                // press with the text's first character comes before the text is set, as typing
                // would.
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs(text[0]) });
                box.Text = text;
                // Finishing must raise ValueEnteringFinished for "5" and ValueEnteringCanceled for
                // "0", which ZeroNotAllowed rejects, each after the start event.
                NumericTextBox.PerformValueEnteringFinishOnTextBoxes(box);
                Assert.Equal(new[] { "started", finished ? "finished" : "canceled" }, events);
            }
        }
    }
}

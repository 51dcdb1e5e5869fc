/*
 * Drives a hosted BraleMex with simulated clicks, drags and keys, then checks the document, the
 * selection, the raised events and the undo stack after each editing job. Positions go in as
 * pixels, converted to document points by AddLine and Real, and come out as pixels through Ends,
 * so every expectation reads in the client area's pixel grid. Each test builds its own host and
 * disposes it at the end. Several tests count undo steps by undoing until CanUndo turns false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    /// <summary>Editing jobs of a hosted BraleMex: add/delete, hotspots, move, rotate, nudge, explode, clipboard, undo.</summary>
    public class EditTests
    {
        /// <summary>
        /// Converts a pixel position to a document point through the canvas's IActionReceiver view
        /// of itself.
        /// </summary>
        private static GsiPoint Real(CanvasHost host, int x, int y)
        {
            return ((IActionReceiver)host.Canvas).ToReal(x, y);
        }

        /// <summary>Start and end of every line in the document, in pixels, in document order.</summary>
        private static Point[] Ends(CanvasHost host)
        {
            // ToPixel rounds to whole pixels, so small float errors from the round trip vanish and
            // exact Point comparisons hold; each line adds its start and then its end, so two
            // lines give four points.
            return host.Canvas.Document.OfType<GsiLine>()
                .SelectMany(l => new[] { host.ToPixel(l.StartPoint.X, l.StartPoint.Y), host.ToPixel(l.EndPoint.X, l.EndPoint.Y) }).ToArray();
        }

        private static Point[] Pts(params int[] xy)
        {
            // Pairs a flat x,y list into points, for example Pts(1,2,3,4) gives (1,2),(3,4); with
            // an odd count the last value is dropped by the integer division.
            return Enumerable.Range(0, xy.Length / 2).Select(i => new Point(xy[2 * i], xy[2 * i + 1])).ToArray();
        }

        [Fact]
        public void ShapesAddedAndDeletedFromCodeRaiseTheirEvents()
        {
            using (var host = new CanvasHost())
            {
                var added = new List<ShapeEventArgs>();
                var deleted = new List<ShapeEventArgs>();
                host.Canvas.ShapesAdded += (s, e) => added.Add(e);
                host.Canvas.ShapesDeleted += (s, e) => deleted.Add(e);
                GsiLine kept = host.AddLine(10, 10, 100, 10);
                var pair = new List<GsiShape> { host.NewLine(10, 50, 100, 50), host.NewLine(10, 90, 100, 90) };
                host.Canvas.AddNewShapes(pair);

                // A single shape and a list of two each raise exactly one ShapesAdded, carrying
                // one and two shapes, and both events name the current layer.
                Assert.Equal(new[] { 1, 2 }, added.Select(e => e.Shapes.Count));
                Assert.All(added, e => Assert.Same(host.Canvas.CurrentLayer, e.Layer));
                host.Canvas.DeleteShapes(pair);
                // Deleting the pair raises one ShapesDeleted that holds both shapes in the given
                // order.
                Assert.Equal(pair, deleted.Single().Shapes);
                Assert.Same(kept, host.Canvas.Document.Single());
            }
        }

        [Fact]
        public void DeleteShapesSkipsLockedShapesAndRejectsShapesNotInTheDocument()
        {
            using (var host = new CanvasHost())
            {
                GsiLine locked = host.AddLine(10, 10, 100, 10);
                // The lock is set after the line is added, so it is the delete call that must
                // respect the flag.
                locked.ShapeFlag |= GsiShapeFlag.Locked;
                GsiLine free = host.AddLine(10, 50, 100, 50);
                // No exception is raised here: the locked line is passed over silently and only
                // the free one goes.
                host.Canvas.DeleteShapes(new GsiShape[] { locked, free });
                Assert.Same(locked, host.Canvas.Document.Single());
                // A line made by NewLine was never added, and handing it to DeleteShapes throws
                // rather than being ignored.
                Assert.Throws<ArgumentException>(() => host.Canvas.DeleteShapes(new GsiShape[] { host.NewLine(0, 0, 5, 5) }));
            }
        }

        [Fact]
        public void EndHotspotMovesTheLineEndInOneUndoStep()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(100, 150, 300, 150);
                int changed = 0;
                // Only events whose shape list includes this line are counted, so the total shows
                // how many change events the hotspot move raised.
                host.Canvas.ShapePropertyChanged += (s, e) => changed += e.Shapes.Count(x => x == line);
                // Under Mono a move with the focused value boxes shown hangs in TextBoxBase's scroll timer.
                host.Canvas.Environment.ShowOnscreenValueBoxes = false;
                // (140,150) lies on the line between x 100 and 300, so this click selects it
                // rather than starting a window.
                host.Click(new Point(140, 150));
                Assert.Same(line, host.Canvas.SelectedShapes.Single());

                // A press picks the hotspot up (a point-getting action follows the mouse); the next press drops it.
                host.Click(new Point(300, 150));
                // The drop lands the end at (320,200); a count of one means the press–move–press
                // sequence raised a single change event.
                host.Click(new Point(320, 200));
                Assert.Equal(Pts(100, 150, 320, 200), Ends(host));
                Assert.Equal(1, changed);
                // The line stays in editing: its moved end hotspot is picked again without a new selection.
                host.Click(new Point(320, 200));
                host.Click(new Point(340, 220));
                Assert.Equal(Pts(100, 150, 340, 220), Ends(host));
                // Each hotspot move undoes on its own, and after two undos the stack is empty, so
                // adding the line itself left no undo step.
                host.Canvas.UndoRedoStack.Undo();
                Assert.Equal(Pts(100, 150, 320, 200), Ends(host));
                host.Canvas.UndoRedoStack.Undo();
                Assert.Equal(Pts(100, 150, 300, 150), Ends(host));
                Assert.False(host.Canvas.UndoRedoStack.CanUndo);
            }
        }

        [Fact]
        public void DraggingOneOfTwoSelectedShapesMovesBothInOneUndoStep()
        {
            using (var host = new CanvasHost())
            {
                GsiLine a = host.AddLine(50, 100, 150, 100);
                GsiLine b = host.AddLine(50, 200, 150, 200);
                host.Canvas.SelectShapes(new GsiShape[] { a, b });
                // The drag offset is (+30, −20), so every end moves by it: for example (50,100)
                // goes to (80,80) and (150,200) goes to (180,200−20).
                host.Drag(new Point(80, 100), new Point(110, 80));
                Assert.Equal(Pts(80, 80, 180, 80, 80, 180, 180, 180), Ends(host));
                host.Canvas.UndoRedoStack.Undo();
                Assert.Equal(Pts(50, 100, 150, 100, 50, 200, 150, 200), Ends(host));
                Assert.False(host.Canvas.UndoRedoStack.CanUndo);
                // Undo clears the selection and puts copies back. The canvas draws y downward, so Down moves both shapes to a larger y.
                host.Canvas.SelectShapes(host.Canvas.Document.ToArray());
                host.Key(Keys.Down);
                // With the default nudge setting, one Down press is expected to add 4 pixels to
                // every y.
                Assert.Equal(Pts(50, 104, 150, 104, 50, 204, 150, 204), Ends(host));
            }
        }

        [Fact]
        public void RotationHandleTurnsTheLineAboutItsMiddle()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(100, 150, 300, 150);
                host.Canvas.SelectShapes(new[] { line });
                // The handle sits two hotspot sizes right of the middle; a click straight above the middle is 90 degrees.
                host.Click(new Point(220, 150));
                host.Click(new Point(200, 100));
                // Turning 90° about (200,150) sends (100,150) to (200,250) and (300,150) to
                // (200,50).
                Assert.Equal(Pts(200, 250, 200, 50), Ends(host));
            }
        }

        [Fact]
        public void RotateOperationTakesAReferencePointThenAnAngle()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(100, 150, 300, 150);
                int changed = 0;
                host.Canvas.ShapePropertyChanged += (s, e) => changed++;
                host.Canvas.SelectShapes(new[] { line });
                host.Canvas.StartOperation(CanvasOperation.Rotate);
                // The reference point is the line's start. The second click, straight above it,
                // gives 90°, so the 200-pixel line ends at (100,−50), above the client area;
                // ToPixel does not clip.
                host.Click(new Point(100, 150));
                host.Click(new Point(100, 50));
                Assert.Equal(Pts(100, 150, 100, -50), Ends(host));
                // This handler counts every event, not only those with this line, so the whole
                // rotate operation raised exactly one.
                Assert.Equal(1, changed);
            }
        }

        [Fact]
        public void ArrowKeysNudgeTheSelectionOneUndoStepPerKey()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(100, 150, 300, 150);
                host.Canvas.Environment.NudgeDistanceInReal = 2;
                host.Canvas.Environment.NudgeDistanceInPixels = 5;
                host.Canvas.SelectShapes(new[] { line });
                host.Key(Keys.Right);
                // NudgeDistanceInReal 2 moving the line by 2 pixels shows one document unit per
                // pixel in the host's starting view.
                Assert.Equal(Pts(102, 150, 302, 150), Ends(host));
                // Ctrl (x8) and Shift (/4) are read from Control.ModifierKeys, not from the key event, so only plain keys are driven here.
                host.Canvas.Environment.NudgeMode = NudgeMode.Pixel;
                host.Key(Keys.Left);
                // In pixel mode the 5-pixel distance applies, so Left takes 102 back to 97.
                Assert.Equal(Pts(97, 150, 297, 150), Ends(host));
                host.Canvas.UndoRedoStack.Undo();
                // One undo reverses only the last key, which shows each nudge is its own undo
                // step.
                Assert.Equal(Pts(102, 150, 302, 150), Ends(host));
                host.Canvas.SelectShapes(host.Canvas.Document.ToArray());
                host.Key(Keys.Up);
                // Up moves toward smaller y, the mirror of the Down case above.
                Assert.Equal(Pts(102, 145, 302, 145), Ends(host));
            }
        }

        [Fact]
        public void DeleteKeyAndDeleteRemoveTheSelection()
        {
            using (var host = new CanvasHost())
            {
                GsiLine a = host.AddLine(10, 10, 100, 10);
                GsiLine b = host.AddLine(10, 50, 100, 50);
                var deleted = new List<GsiShape>();
                host.Canvas.ShapesDeleted += (s, e) => deleted.AddRange(e.Shapes);
                host.Canvas.SelectShapes(new[] { a });
                // The key path clears the selection along with the shape.
                host.Key(Keys.Delete);
                Assert.Empty(host.Canvas.SelectedShapes);
                host.Canvas.SelectShapes(new[] { b });
                ((ICanvas)host.Canvas).Delete();
                // The key and ICanvas.Delete both raise ShapesDeleted, so the collected list holds
                // a and then b.
                Assert.Equal(new[] { a, b }, deleted);
                Assert.Empty(host.Canvas.Document);
            }
        }

        [Fact]
        public void ExplodeTurnsARectangleIntoLinesInOneUndoStep()
        {
            using (var host = new CanvasHost())
            {
                var rectangle = new GsiPolyline { Closed = true };
                // Four corners of a closed polyline give four sides, and so four lines after
                // exploding.
                rectangle.Vertices.AddRange(new[] { Real(host, 50, 50), Real(host, 150, 50), Real(host, 150, 100), Real(host, 50, 100) });
                host.Canvas.AddNewShapes(rectangle);
                host.Canvas.SelectShapes(new[] { rectangle });
                host.Canvas.StartOperation(CanvasOperation.Explode);
                Assert.Equal(4, host.Canvas.Document.OfType<GsiLine>().Count());
                // The total equals the line count, so the polyline itself is gone from the
                // document.
                Assert.Equal(4, host.Canvas.Document.Count());
                Assert.Empty(host.Canvas.SelectedShapes);
                host.Canvas.UndoRedoStack.Undo();
                Assert.IsType<GsiPolyline>(host.Canvas.Document.Single());
                // Undo brings back the single polyline, and an empty stack afterwards means the
                // explode was one step.
                Assert.False(host.Canvas.UndoRedoStack.CanUndo);
            }
        }

        [Fact]
        public void CopyCutAndPasteGoThroughTheClipboard()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(100, 150, 300, 150);
                host.Canvas.SelectShapes(new[] { line });
                host.Canvas.Copy();
                // Paste puts the copy at the same place, so the ends repeat, and leaves only the
                // copy selected under a new Id.
                host.Canvas.Paste();
                GsiShape copy = host.Canvas.SelectedShapes.Single();
                Assert.NotEqual(line.Id, copy.Id);
                Assert.Equal(Pts(100, 150, 300, 150, 100, 150, 300, 150), Ends(host));

                // The selection is the pasted copy, so Cut removes it and leaves the original
                // line.
                host.Canvas.Cut();
                Assert.Same(line, host.Canvas.Document.Single());
                host.Canvas.Paste();
                Assert.Equal(2, host.Canvas.Document.Count());
                // Pasting the cut shape again yields a third Id, distinct from both the original
                // and the first copy.
                Assert.DoesNotContain(host.Canvas.SelectedShapes.Single().Id, new[] { line.Id, copy.Id });
            }
        }

        [Fact]
        public void UndoAndRedoRestoreTheDocumentAndClearTheSelection()
        {
            using (var host = new CanvasHost())
            {
                GsiLine a = host.AddLine(10, 10, 100, 10);
                GsiLine b = host.AddLine(10, 50, 100, 50);
                host.Canvas.SelectShapes(new[] { a });
                ((ICanvas)host.Canvas).Delete();
                host.Canvas.SelectShapes(new[] { b });
                // The dirty flag is cleared here so the assertion after Undo shows that undoing
                // sets it again.
                host.Canvas.IsDocumentDirty = false;

                host.Canvas.UndoRedoStack.Undo();
                // Undo puts a back ahead of b, in its original document order.
                Assert.Equal(new[] { a.Id, b.Id }, host.Canvas.Document.Select(s => s.Id));
                Assert.Empty(host.Canvas.SelectedShapes);
                Assert.True(host.Canvas.IsDocumentDirty);
                host.Canvas.UndoRedoStack.Redo();
                // Redo repeats the deletion of a and leaves only b.
                Assert.Equal(new[] { b.Id }, host.Canvas.Document.Select(s => s.Id));
            }
        }

        [Fact]
        public void EscapeDuringAHotspotEditCancelsIt()
        {
            using (var host = new CanvasHost())
            {
                host.AddLine(100, 150, 300, 150);
                host.Click(new Point(140, 150));
                // The first click selects the line, and the second picks up its end hotspot at
                // (300,150).
                host.Click(new Point(300, 150));
                host.Key(Keys.Escape);
                host.Click(new Point(320, 200));
                // After Escape the later click moves nothing and no undo step exists.
                Assert.Equal(Pts(100, 150, 300, 150), Ends(host));
                Assert.False(host.Canvas.UndoRedoStack.CanUndo);

                // An ellipse's centre drag is cancelled the same way: the later click moves nothing.
                var ellipse = new GsiEllipticalArc { CenterPoint = Real(host, 200, 300), MajorLength = 60, RatioMinorMajor = 0.5f, SweepAngle = (float)(2 * Math.PI) };
                host.Canvas.AddNewShapes(ellipse);
                host.Canvas.SelectShapes(new[] { ellipse });
                // Clicking the selected ellipse's centre picks up its centre hotspot, much as the
                // end hotspot was picked up above.
                host.Click(new Point(200, 300));
                host.Key(Keys.Escape);
                host.Click(new Point(240, 330));
                Assert.Equal(new Point(200, 300), host.ToPixel(ellipse.CenterPoint.X, ellipse.CenterPoint.Y));
                Assert.False(host.Canvas.UndoRedoStack.CanUndo);
            }
        }

        [Fact]
        public void PressNearASelectedVertexMovesTheSelectionFromThatVertex()
        {
            using (var host = new CanvasHost())
            {
                // Turned off for the same Mono hang noted in the end-hotspot test.
                host.Canvas.Environment.ShowOnscreenValueBoxes = false;
                var polyline = new GsiPolyline { Vertices = { Real(host, 100, 100), Real(host, 200, 100), Real(host, 200, 200) } };
                host.Canvas.AddNewShapes(polyline);
                host.Canvas.SelectShapes(new[] { polyline });
                InsertSelectTests.ClickWith(host, Keys.Shift, new Point(200, 100));
                // The press lands 3 px off the selected vertex and the cursor snaps onto it, so a click there moves nothing.
                host.Click(new Point(203, 102));
                host.Click(new Point(200, 100));
                // The vertices are read directly, so the check covers all three, including the
                // middle one not asserted through Ends.
                Assert.Equal(Pts(100, 100, 200, 100, 200, 200), polyline.Vertices.Select(v => host.ToPixel(v.X, v.Y)));
            }
        }

        [Fact]
        public void DeleteKeyDoesNothingWhenDeletionIsNotAllowed()
        {
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(10, 10, 100, 10);
                // With deletion turned off, the Delete key leaves the selected line in the
                // document.
                host.Canvas.Environment.AllowDeletion = false;
                host.Canvas.SelectShapes(new[] { line });
                host.Key(Keys.Delete);
                Assert.Same(line, host.Canvas.Document.Single());
            }
        }
    }
}

/*
 * Runs a hosted canvas end to end. Each test builds a CanvasHost and changes the document through
 * the canvas API or through simulated clicks. It then checks the document, the events raised or
 * the pixels of a snapshot. Pixel checks compare against a background pixel read from a snapshot,
 * so they do not depend on any particular colour.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Gsi.Framework;
using Gsi.Framework.Shapes;
using Xunit;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class CanvasTests
    {
        [Fact]
        public void CanvasDrawsItsDocument()
        {
            using (var host = new CanvasHost())
            {
                // GL rows count from the bottom, the snapshot is flipped back to rows from the top.
                Color background = host.Snapshot().GetPixel(200, 150);
                host.AddLine(50, 150, 350, 150);
                Bitmap shot = host.Snapshot();
                // The line lies on row 150, and rows 148 to 152 are searched, so the check does
                // not rely on the line's exact thickness or row.
                Assert.Contains(Enumerable.Range(148, 5), y => shot.GetPixel(200, y) != background);
                // Row 100 is 50 rows above the line and must still show the background, so the
                // line was not smeared over the view.
                Assert.Equal(background, shot.GetPixel(200, 100));
            }
        }

        [Fact]
        public void SavedDocumentOpensWithTheSameShapes()
        {
            // A hidden file (a dot name under Mono) that held a longer document is overwritten in full.
            string file = Path.Combine(Path.GetTempPath(), "." + Path.GetRandomFileName());
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(10, 20, 300, 200);
                GsiLine other = host.AddLine(10, 250, 300, 250);
                host.Canvas.SaveDocument(file);
                // The size with two lines is kept. After one line is deleted the second save must
                // give a shorter file, which would not happen if bytes of the longer document
                // stayed at the end.
                long longer = new FileInfo(file).Length;
                host.Canvas.DeleteShapes(other);
                host.Canvas.SaveDocument(file);
                Assert.True(new FileInfo(file).Length < longer);

                // The selection and the masks of the old document do not carry over.
                host.Canvas.AddToSelectedShapes(line);
                host.Canvas.AddToMaskedShapes(new[] { line });
                // Replacing the document before opening means the only line found afterwards must
                // have come from the file.
                host.Canvas.Document = new ShapeDocument();
                host.Canvas.OpenDocument(file);
                GsiLine opened = host.Canvas.Document.OfType<GsiLine>().Single();
                Assert.Equal(new[] { line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y },
                    new[] { opened.StartPoint.X, opened.StartPoint.Y, opened.EndPoint.X, opened.EndPoint.Y });
                Assert.Empty(host.Canvas.SelectedShapes);
                Bitmap shot = host.Snapshot();
                // Walks x from 100 to 109 along the saved line from (10, 20) to (300, 200), using
                // y = 20 + (x - 10) * 180 / 290 in integer arithmetic. For example, x = 100 gives
                // 20 + 16200 / 290 = 75. A pixel that differs from (1, 1) shows the reopened line
                // is drawn and no mask kept from before hides it.
                Assert.Contains(Enumerable.Range(100, 10), x => shot.GetPixel(x, 20 + (x - 10) * 180 / 290) != shot.GetPixel(1, 1));
            }
            File.Delete(file);
        }

        [Fact]
        public void TextShapesAreDrawnInEveryCanvas()
        {
            using (var first = new CanvasHost())
            using (var second = new CanvasHost())
            {
                // Both hosts stay open while each one draws, so the second canvas must draw text
                // while the first canvas still exists.
                foreach (CanvasHost host in new[] { first, second })
                {
                    var text = new GsiSimpleText { TextString = "WWWW", TextHeight = 20, Color = GsiColor.Red };
                    text.SetLocation(new GsiPoint(100, 100));
                    host.Canvas.AddNewShapes(text);
                    Bitmap shot = host.Snapshot();
                    Color background = shot.GetPixel(1, 1);
                    Assert.Contains(Enumerable.Range(90, 40), x => Enumerable.Range(80, 40).Any(y => shot.GetPixel(x, y) != background));
                }
            }
        }

        [Fact]
        public void TwoClicksInsertOneLine()
        {
            using (var host = new CanvasHost())
            {
                int added = 0;
                host.Canvas.ShapesAdded += (s, e) => added += e.Shapes.Count;
                host.Canvas.StartInsertingNewShape(InsertingAction.Line2Pt);
                host.Click(new Point(40, 50));
                host.Click(new Point(240, 180));
                GsiLine line = host.Canvas.Document.OfType<GsiLine>().Single();
                // ToReal is reached through the IActionReceiver interface. It turns the first
                // click's pixel into the real point the line must start at, compared to 3 decimal
                // places.
                GsiPoint start = ((IActionReceiver)host.Canvas).ToReal(40, 50);
                Assert.Equal(1, added);
                Assert.Equal(start.X, line.StartPoint.X, 3);
                Assert.Equal(start.Y, line.StartPoint.Y, 3);
            }
        }
    }
}

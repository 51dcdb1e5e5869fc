using System;
using System.Drawing;
using System.IO;
using System.Linq;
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
                // The line lies on pixel row 150. Rows 148 to 152 are searched, so a line a pixel
                // or two off after the flip still counts.
                Assert.Contains(Enumerable.Range(148, 5), y => shot.GetPixel(200, y) != background);
                // Row 100 lies 50 pixels from the line, so it must keep the background colour.
                Assert.Equal(background, shot.GetPixel(200, 100));
            }
        }

        [Fact]
        public void SavedDocumentOpensWithTheSameShapes()
        {
            string file = Path.GetTempFileName();
            using (var host = new CanvasHost())
            {
                GsiLine line = host.AddLine(10, 20, 300, 200);
                host.Canvas.SaveDocument(file);
                // The document is emptied first, so the line read back can only come from the
                // file.
                host.Canvas.Document = new ShapeDocument();
                host.Canvas.OpenDocument(file);
                GsiLine opened = host.Canvas.Document.OfType<GsiLine>().Single();
                // Exact float equality: the save and open round trip must keep the coordinates
                // unchanged.
                Assert.Equal(new[] { line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y },
                    new[] { opened.StartPoint.X, opened.StartPoint.Y, opened.EndPoint.X, opened.EndPoint.Y });
            }
            File.Delete(file);
        }

        [Fact]
        public void TwoClicksInsertOneLine()
        {
            using (var host = new CanvasHost())
            {
                int added = 0;
                host.Canvas.ShapesAdded += (s, e) => added += e.Shapes.Count;
                // Line2Pt takes two clicks, the first for the start and the second for the end.
                // added sums shape counts over all ShapesAdded events, so 1 means a single shape
                // was inserted.
                host.Canvas.StartInsertingNewShape(InsertingAction.Line2Pt);
                host.Click(new Point(40, 50));
                host.Click(new Point(240, 180));
                GsiLine line = host.Canvas.Document.OfType<GsiLine>().Single();
                GsiPoint start = ((IActionReceiver)host.Canvas).ToReal(40, 50);
                Assert.Equal(1, added);
                Assert.Equal(start.X, line.StartPoint.X, 3);
                Assert.Equal(start.Y, line.StartPoint.Y, 3);
            }
        }
    }
}

/*
 * Checks the shape library on plain objects, with no canvas: distance to outlines, window
 * selection, inside tests and area, rotation, bounding boxes, exploding, the line-segment data of
 * hatches and text, and a binary save and load round trip. Square and Circle build most fixtures,
 * a polyline square with one corner at the origin and an arc whose sweep defaults to a full turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;
using Xunit;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Vertices run (0,0), (s,0), (s,s), (0,s); with closed false, the side from (0,s) back to
        /// (0,0) is left out.
        /// </summary>
        private static GsiPolyline Square(float size, bool closed = true)
        {
            return new GsiPolyline
            {
                Closed = closed,
                Vertices = new List<GsiPoint> { new GsiPoint(0, 0), new GsiPoint(size, 0), new GsiPoint(size, size), new GsiPoint(0, size) },
            };
        }

        /// <summary>
        /// Only MajorLength is set, and the distances and area asserted below treat the arc as a
        /// circle of radius r.
        /// </summary>
        private static GsiEllipticalArc Circle(float x, float y, float r, float start = 0, float sweep = (float)(2 * Math.PI))
        {
            return new GsiEllipticalArc { CenterPoint = new GsiPoint(x, y), MajorLength = r, StartAngle = start, SweepAngle = sweep };
        }

        [Fact]
        public void HitDistanceIsMeasuredToEachShapesOutline()
        {
            var p = new GsiPoint(5, 3);
            // (5,3) is 3 above the segment on the x axis.
            Assert.Equal(3f, new GsiLine { StartPoint = new GsiPoint(0, 0), EndPoint = new GsiPoint(10, 0) }.ShortestDistanceFromPoint(p), 3);
            // (5,8) is 2 below the top side at y 10.
            Assert.Equal(2f, Square(10).ShortestDistanceFromPoint(new GsiPoint(5, 8)), 3);
            // (−5,10) is nearest the corner (0,10), at a distance of 5.
            Assert.Equal(5f, Square(10, false).ShortestDistanceFromPoint(new GsiPoint(-5, 10)), 3);
            // (0,7) is 7 from the centre, so it is 7 − 5 = 2 from the circle.
            Assert.Equal(2f, Circle(0, 0, 5).ShortestDistanceFromPoint(new GsiPoint(0, 7)), 2);
            // Upper half arc (0..π): a point below the centre is nearest to an end point.
            Assert.Equal((float)Math.Sqrt(50), Circle(0, 0, 5, 0, (float)Math.PI).ShortestDistanceFromPoint(new GsiPoint(0, -5)), 2);
            Assert.Equal(5f, new GsiDot { X = 5, Y = 8 }.ShortestDistanceFromPoint(p), 3);
            // A polyline with no vertices returns a negative distance, not zero.
            Assert.True(new GsiPolyline().ShortestDistanceFromPoint(p) < 0);
        }

        [Fact]
        public void WindowSelectsInsideAndCrossingShapes()
        {
            var window = new GsiRectangle(10, 0, 10, 0);
            var crossing = new GsiLine { StartPoint = new GsiPoint(-5, 5), EndPoint = new GsiPoint(15, 5) };
            var inside = Circle(5, 5, 2);
            var around = Circle(5, 5, 20);
            // The line passes through the window without lying in it, so only the crossing test
            // accepts it.
            Assert.True(crossing.CrossesOrInsideRectangle(window));
            Assert.False(crossing.InsideRectangle(window));
            Assert.True(inside.InsideRectangle(window) && inside.CrossesOrInsideRectangle(window));
            // The radius-20 circle encloses the whole window, yet its outline never enters it, so
            // it neither crosses the window nor lies inside it.
            Assert.False(around.CrossesOrInsideRectangle(window));
        }

        [Fact]
        public void PointInsideClosedShapeAndItsArea()
        {
            Assert.Equal(PointLocation.Inside, Square(10).WhereThePointIs(new GsiPoint(5, 5)));
            // The open square has no inside, so even its centre point is not counted as within it.
            Assert.NotEqual(PointLocation.Inside, Square(10, false).WhereThePointIs(new GsiPoint(5, 5)));
            Assert.Equal(100f, AreaCalculator.AreaOfShape(Square(10)), 2);
            // π·25 ≈ 78.54, and precision 0 compares after rounding to a whole number.
            Assert.Equal((float)(Math.PI * 25), AreaCalculator.AreaOfShape(Circle(0, 0, 5)), 0);
        }

        [Fact]
        public void RotateTurnsShapesAboutCentreInRadians()
        {
            var line = new GsiLine { StartPoint = new GsiPoint(2, 1), EndPoint = new GsiPoint(3, 1) };
            // A quarter turn about (1,1) takes (2,1) to (1,2) and (3,1) to (1,3), a
            // counterclockwise turn with y pointing up.
            line.Rotate((float)(Math.PI / 2), new GsiPoint(1, 1));
            Assert.Equal(1f, line.StartPoint.X, 4);
            Assert.Equal(2f, line.StartPoint.Y, 4);
            Assert.Equal(3f, line.EndPoint.Y, 4);
            var arc = Circle(2, 0, 1);
            // Half a turn about the origin moves the centre from (2,0) to (−2,0) and turns the
            // axis angle to π.
            arc.Rotate((float)Math.PI, new GsiPoint(0, 0));
            Assert.Equal(-2f, arc.CenterPoint.X, 4);
            Assert.Equal((float)Math.PI, arc.AxisAngle, 4);
        }

        [Fact]
        public void BoundingBoxCoversShapesAndIsNullWhenEmpty()
        {
            var document = new ShapeDocument();
            // An empty document has no box at all, not a zero-sized one.
            Assert.Null(document.DocumentBoundingBox);
            document.LayerList[0].AddShapes(new GsiShape[] { Circle(0, 0, 5), new GsiLine { StartPoint = new GsiPoint(0, 0), EndPoint = new GsiPoint(20, 1) } });
            // The circle gives −5..5 on both axes, and the line stretches x to 20; its y of 1
            // stays inside the circle's range.
            var box = document.DocumentBoundingBox;
            Assert.Equal(-5f, box.LowerLeftPoint.X, 3);
            Assert.Equal(-5f, box.LowerLeftPoint.Y, 3);
            Assert.Equal(20f, box.UpperRightPoint.X, 3);
            Assert.Equal(5f, box.UpperRightPoint.Y, 3);
        }

        [Fact]
        public void ExplodeBreaksCompositeShapesIntoSimpleOnes()
        {
            // With three columns spaced 10 and two rows spaced 5, the dot at the last column of
            // the second row sits at (20,5).
            var array = new GsiRectangularArray { Rows = 2, Columns = 3, ColumnSpacing = 10, RowSpacing = 5, SourceShapes = { new GsiDot() } };
            var pathText = new GsiPathText { TextString = "AB", TextHeight = 2, PathShape = new GsiLine { EndPoint = new GsiPoint(100, 0) } };
            var circle = Circle(0, 0, 1);
            var result = ShapeExploder.ExplodeShapes(new GsiShape[] { Square(10), array, pathText, circle }, ExplodeOption.None, false, 0.01f);
            // The list names the square, the array and the path text as the shapes that broke up;
            // the circle is missing from it.
            Assert.Equal(new GsiShape[] { result.ExplodedShapes[0], array, pathText }, result.ExplodedShapes);
            // The closed square yields four lines.
            Assert.Equal(4, result.ResultShapes.OfType<GsiLine>().Count());
            Assert.Contains(result.ResultShapes.OfType<GsiDot>(), d => d.X == 20 && d.Y == 5);
            var letters = result.ResultShapes.OfType<GsiSimpleText>().ToList();
            // Path text breaks into one simple text per letter, each placed further along the
            // path.
            Assert.Equal(new[] { "A", "B" }, letters.Select(t => t.TextString));
            Assert.True(letters[1].Location.X > letters[0].Location.X);
        }

        [Fact]
        public void HatchAndTextProduceLineSegmentData()
        {
            var hatch = new GsiHatch { Spacing = 1 };
            hatch.AddBoundaryShapes(new[] { Square(10) });
            var hatchData = hatch.GetLoadedData();
            // The data holds four floats per segment: x1, y1, x2, y2.
            Assert.Equal(0, hatchData.Length % 4);
            // Spacing 1 across a 10-unit square gives roughly ten hatch lines, allowing for the
            // lines on its edges.
            Assert.InRange(hatchData.Length / 4, 9, 11);
            // Every hatch segment spans the full 10 units in x.
            Assert.All(Enumerable.Range(0, hatchData.Length / 4), i => Assert.Equal(10f, Math.Abs(hatchData[i * 4 + 2] - hatchData[i * 4]), 3));
            var textData = new GsiSimpleText { TextString = "H", TextHeight = 1 }.GetLoadedData();
            Assert.True(textData.Length > 0 && textData.Length % 4 == 0);
            // Glyphs stand above the baseline (y grows downward), about cap height tall in 1/1000 units;
            // where the font places its baseline differs between fonts.
            var ys = textData.Where((v, i) => i % 2 == 1).ToList();
            Assert.True(ys.Max() <= 10);
            Assert.InRange(ys.Max() - ys.Min(), 500, 900);
        }

        [Fact]
        public void DocumentRoundTripKeepsLayersFlagsAndEveryShapeKind()
        {
            var document = new ShapeDocument();
            // The second layer carries two flags, so the layer-flag comparison covers more than
            // the default value.
            var second = new GsiLayer { LayerFlag = GsiLayerFlag.Hidden | GsiLayerFlag.Locked };
            document.LayerList.Add(second);
            var boundary = Square(10);
            var hatch = new GsiHatch { Associativity = true, Spacing = 2, Angle = 0.5f };
            hatch.AddBoundaryShapes(new[] { boundary });
            var bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(1, 0, Color.FromArgb(255, 10, 200, 30));
            var text = new GsiText { TextString = "Txt", TextHeight = 3, TextAngle = 0.2f };
            text.SetLocation(new GsiPoint(1, 2));
            var simpleText = new GsiSimpleText { TextString = "S", FontStyle = FontStyle.Bold };
            document.LayerList[0].AddShapes(new GsiShape[]
            {
                new GsiLine { StartPoint = new GsiPoint(1, 2), EndPoint = new GsiPoint(3, 4), Color = 0x12345678, Thickness = 2, ShapeFlag = GsiShapeFlag.Locked },
                boundary, Circle(1, 2, 3, 0.5f, 1), new GsiDot { X = 7 }, new GsiDelay { EndPoint = new GsiPoint(1, 1) }, hatch,
                new GsiImage { Location = new GsiPoint(1, 1), ImageWidth = 4, ImageHeight = 3, ImageData = bitmap },
            });
            second.AddShapes(new GsiShape[]
            {
                text, simpleText, new GsiPathText { TextString = "P", PathShape = new GsiLine { EndPoint = new GsiPoint(5, 0) } },
                new GsiRectangularArray { Rows = 2, SourceShapes = { new GsiDot() } },
                new GsiPath { Segments = { new GsiLine(), Circle(0, 0, 1) } },
                new GsiBezierPath { ControlPoints = { new GsiPoint(), new GsiPoint(1, 1), new GsiPoint(2, 1), new GsiPoint(3, 0) } },
            });

            // The document is saved and loaded once, and saving the loaded copy must reproduce the
            // same bytes.
            var bytes = Save(document);
            var loaded = new ShapeDocument();
            loaded.Deserialize(new BinaryReader(new MemoryStream(bytes)));

            Assert.Equal(bytes, Save(loaded));
            Assert.Equal(document.LayerList.Select(l => l.LayerFlag), loaded.LayerList.Select(l => l.LayerFlag));
            Assert.Equal(document.Select(s => s.ShapeType), loaded.Select(s => s.ShapeType));
            Assert.Equal(document.Select(s => s.Id), loaded.Select(s => s.Id));
            var loadedHatch = loaded.OfType<GsiHatch>().Single();
            // The loaded hatch's boundary is the very object loaded as the square at index 1 of
            // the first layer, so the link comes back as a reference and not as a separate copy.
            Assert.Same(loaded.LayerList[0].ShapeList[1], loadedHatch.BoundaryShapeList[0]);
            // A single set pixel in the image data survives the round trip with its exact ARGB
            // value.
            Assert.Equal(Color.FromArgb(255, 10, 200, 30).ToArgb(), loaded.OfType<GsiImage>().Single().ImageData.GetPixel(1, 0).ToArgb());
        }

        /// <summary>
        /// Serializes into memory and returns every byte written, using ToArray, which ignores the
        /// stream position.
        /// </summary>
        private static byte[] Save(ShapeDocument document)
        {
            var stream = new MemoryStream();
            document.Serialize(new BinaryWriter(stream));
            return stream.ToArray();
        }
    }
}

/*
 * Replaces composite shapes with simpler ones. ExplodeShapes runs each input through Explode and
 * records only shapes that yield a part list, the shape in ExplodedShapes and its parts appended
 * to ResultShapes; shapes that get null are left out of both. Explode switches on ShapeType: some
 * cases copy child shapes with fresh ids, others build GsiLine or GsiPolyline parts from points or
 * flat coordinate data via Lines, and Styled copies the source's colour and thickness onto the
 * built parts.
 */
using System.Collections.Generic;
using System.Linq;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Algorithms
{
    public enum ExplodeOption
    {
        None,
    }

    public class ShapeExplodeResult
    {
        /// <summary>The shapes that were broken up.</summary>
        public List<GsiShape> ExplodedShapes { get; } = new List<GsiShape>();

        /// <summary>The new shapes replacing them.</summary>
        public List<GsiShape> ResultShapes { get; } = new List<GsiShape>();
    }

    /// <summary>
    /// Breaks composite shapes into simple ones: path text into simple texts, arrays into their copies,
    /// polylines, hatches and texts into lines, paths into their segments, Bézier paths into polylines.
    /// </summary>
    public static class ShapeExploder
    {
        /// <param name="explodeTextToLines">Also break texts (including those from path texts) into glyph outline lines.</param>
        /// <param name="flattenTolerance">Largest distance between a curve and its flattened chords.</param>
        public static ShapeExplodeResult ExplodeShapes(IEnumerable<GsiShape> shapes, ExplodeOption option, bool explodeTextToLines, float flattenTolerance)
        {
            var result = new ShapeExplodeResult();
            foreach (var shape in shapes)
            {
                // null means the shape is already simple and is left as it is.
                var parts = Explode(shape, explodeTextToLines, flattenTolerance);
                if (parts != null)
                {
                    result.ExplodedShapes.Add(shape);
                    result.ResultShapes.AddRange(parts);
                }
            }
            return result;
        }

        public static ShapeExplodeResult ExplodeShapes(GsiShape shape, ExplodeOption option, bool explodeTextToLines, float flattenTolerance)
        {
            return ExplodeShapes(new[] { shape }, option, explodeTextToLines, flattenTolerance);
        }

        /// <summary>The parts of one shape, or null when it is already simple.</summary>
        private static List<GsiShape> Explode(GsiShape shape, bool textToLines, float tolerance)
        {
            var parts = new List<GsiShape>();
            switch (shape.ShapeType)
            {
                case GsiShapeType.PathText:
                    foreach (var text in ((GsiPathText)shape).CreateCharacterTexts())
                    {
                        // With textToLines each character text is exploded again, so path text can
                        // go straight to glyph lines.
                        parts.AddRange(textToLines ? Explode(text, true, tolerance) : new List<GsiShape> { text });
                    }
                    return parts;
                case GsiShapeType.RectangularArray:
                    parts.AddRange(((GsiRectangularArray)shape).ExplodedArrayShapes);
                    parts.ForEach(s => s.RenewShapeId());
                    return parts;
                case GsiShapeType.Path:
                    foreach (var segment in ((GsiPath)shape).Segments)
                    {
                        // Cloned with a new id, so the parts are separate objects from the
                        // segments the path still holds.
                        var copy = segment.Clone();
                        copy.RenewShapeId();
                        parts.Add(copy);
                    }
                    return parts;
                case GsiShapeType.Bezier:
                    // Flatten gives vertices whose chords stay within the tolerance, making one
                    // polyline.
                    var polyline = new GsiPolyline { Vertices = ((GsiBezierPath)shape).Flatten(tolerance) };
                    return Styled(shape, new List<GsiShape> { polyline });
                case GsiShapeType.Polyline:
                    foreach (var line in shape.GetOutlines())
                    {
                        for (int i = 1; i < line.Length; i++)
                        {
                            // One line per consecutive vertex pair in every outline, with cloned
                            // points so no point object is shared with the polyline; three
                            // vertices give two lines.
                            parts.Add(new GsiLine { StartPoint = line[i - 1].Clone(), EndPoint = line[i].Clone() });
                        }
                    }
                    return Styled(shape, parts);
                case GsiShapeType.Hatch:
                    // The hatch data is taken as flat segment coordinates and used as they stand.
                    return Styled(shape, Lines(((GsiHatch)shape).GetLoadedData().Select(v => (double)v).ToArray(), (x, y) => new GsiPoint(x, y)));
                case GsiShapeType.Text:
                case GsiShapeType.SimpleText:
                    // Texts are broken up only when asked; otherwise they count as simple.
                    if (!textToLines)
                    {
                        return null;
                    }
                    var glyphText = (GsiText)shape;
                    // Glyph data holds integer coordinates, which ToReal maps to drawing
                    // coordinates for each line end.
                    return Styled(shape, Lines(glyphText.GetLoadedData().Select(v => (double)v).ToArray(), (x, y) => glyphText.ToReal((int)x, (int)y)));
                default:
                    return null;
            }
        }

        private static List<GsiShape> Lines(double[] segments, System.Func<float, float, GsiPoint> toPoint)
        {
            var lines = new List<GsiShape>();
            // Each line takes four values, x1 y1 x2 y2; a tail of fewer than four is ignored, so
            // 10 values give 2 lines.
            for (int i = 0; i + 3 < segments.Length; i += 4)
            {
                lines.Add(new GsiLine { StartPoint = toPoint((float)segments[i], (float)segments[i + 1]), EndPoint = toPoint((float)segments[i + 2], (float)segments[i + 3]) });
            }
            return lines;
        }

        /// <summary>
        /// Used only for built lines and polylines; copied array items, path segments and character
        /// texts keep their own colour and thickness.
        /// </summary>
        private static List<GsiShape> Styled(GsiShape source, List<GsiShape> parts)
        {
            foreach (var part in parts)
            {
                part.Color = source.Color;
                part.Thickness = source.Thickness;
            }
            return parts;
        }
    }
}

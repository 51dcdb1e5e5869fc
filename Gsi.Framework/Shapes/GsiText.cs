/*
 * Turns a string into glyph outline segments through GDI+ and places them in the document.
 * BuildGlyphSegments flattens the glyphs into integer segments, and GetLoadedData caches them
 * under a key of text, font face and style. ToReal maps an integer point through scale, italic
 * shear, rotation and Location. Outlines, and so hit tests and bounds, use only the box around the
 * segment points. Move and Rotate change Location and TextAngle, never the cached segments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Gsi.Framework.Native;
using Gsi.Framework.Serialize;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// Text drawn from glyph outlines. Glyph geometry is kept in integer units (1/IntegerScale of the text height)
    /// relative to the baseline start at <see cref="Location"/>, then scaled by ScaleX/ScaleY, sheared by
    /// ItalicAngle, rotated by TextAngle (radians) and moved to Location.
    /// </summary>
    public class GsiText : GsiShape
    {
        /// <summary>
        /// Cache of BuildGlyphSegments output; loadedKey records the text, face and style it was
        /// built for.
        /// </summary>
        private int[] loadedData;
        private string loadedKey;

        public string TextString { get; set; } = string.Empty;

        public float TextHeight { get; set; } = 1f;

        public string FontFaceName { get; set; } = "Arial";

        public FontStyle FontStyle { get; set; }

        public float ItalicAngle { get; set; }

        public float TextAngle { get; set; }

        public GsiPoint Location { get; private set; } = new GsiPoint();

        public float ScaleX
        {
            // Both scales equal TextHeight, so glyphs scale uniformly; ToReal divides integer
            // units by IntegerScale before applying them.
            get { return TextHeight; }
        }

        public float ScaleY
        {
            get { return TextHeight; }
        }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Text; }
        }

        internal override bool IsClosed
        {
            get { return true; }
        }

        /// <summary>Sets the baseline start point (the given object is kept).</summary>
        public void SetLocation(GsiPoint location)
        {
            // Because the object is kept, later Move calls on this text also move the caller's
            // point; Clone gives the copy its own point through CopyOwnedData.
            Location = location;
        }

        /// <summary>Glyph outlines as line segments x1,y1,x2,y2 in integer units.</summary>
        public int[] GetLoadedData()
        {
            // The NUL characters separate the fields of the key; a change of text, face or style
            // rebuilds the segments on the next call.
            string key = TextString + "\0" + FontFaceName + "\0" + (int)FontStyle;
            if (loadedData == null || key != loadedKey)
            {
                loadedData = BuildGlyphSegments(TextString, FontFaceName, FontStyle);
                loadedKey = key;
            }
            return loadedData;
        }

        public override void InvalidateShape()
        {
            // Forces a rebuild on the next GetLoadedData even when the key is unchanged;
            // GsiShape.Deserialize calls this after reading.
            loadedData = null;
        }

        public override void Move(float dx, float dy)
        {
            Location.Move(dx, dy);
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            // Location turns about center and the glyphs turn about Location by the added
            // TextAngle, which together rotate the text rigidly.
            Location.Rotate(angle, center);
            TextAngle += angle;
        }

        /// <summary>Advance width of <paramref name="text"/> for a text height of 1.</summary>
        internal static float MeasureAdvance(string text, string fontFaceName, FontStyle style)
        {
            // The font's em size is IntegerScale pixels, the same size BuildGlyphSegments uses, so
            // dividing the width by IntegerScale gives the advance per unit text height.
            using (var family = CreateFamily(fontFaceName))
            using (var font = new Font(family, TextNativeMethods.IntegerScale, style, GraphicsUnit.Pixel))
            using (var bitmap = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var format = new StringFormat(StringFormat.GenericTypographic))
            {
                // GenericTypographic drops the GDI+ padding, and this flag counts trailing spaces,
                // which MeasureString would otherwise leave out.
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                return graphics.MeasureString(text, font, PointF.Empty, format).Width / TextNativeMethods.IntegerScale;
            }
        }

        /// <summary>The glyph extents as a closed box in real coordinates.</summary>
        internal override List<GsiPoint[]> GetOutlines()
        {
            var data = GetLoadedData();
            var outlines = new List<GsiPoint[]>();
            // Empty or unrenderable text has no outline, so it is never hit and adds nothing to
            // bounds.
            if (data.Length == 0)
            {
                return outlines;
            }
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            // Each segment is two x,y pairs, so stepping by 2 visits every endpoint, with x at
            // even and y at odd indexes.
            for (int i = 0; i < data.Length; i += 2)
            {
                minX = Math.Min(minX, data[i]);
                maxX = Math.Max(maxX, data[i]);
                minY = Math.Min(minY, data[i + 1]);
                maxY = Math.Max(maxY, data[i + 1]);
            }
            // The four integer corners go through ToReal, so the box is sheared and rotated with
            // the text rather than axis-aligned.
            outlines.Add(Algorithms.Geometry.Closed(ToReal(minX, minY), ToReal(maxX, minY), ToReal(maxX, maxY), ToReal(minX, maxY)));
            return outlines;
        }

        protected override void CopyOwnedData()
        {
            // Location is the mutable point that Move changes, so the clone gets its own point.
            Location = Location.Clone();
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.SerializeStringAsBytes(writer, TextString);
            SerializeHelper.SerializeStringAsBytes(writer, FontFaceName);
            writer.Write((int)FontStyle);
            writer.Write(TextHeight);
            writer.Write(ItalicAngle);
            writer.Write(TextAngle);
            SerializeHelper.WritePoint(writer, Location);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            TextString = SerializeHelper.DeserializeStringAsBytes(reader);
            FontFaceName = SerializeHelper.DeserializeStringAsBytes(reader);
            FontStyle = (FontStyle)reader.ReadInt32();
            TextHeight = reader.ReadSingle();
            ItalicAngle = reader.ReadSingle();
            TextAngle = reader.ReadSingle();
            // Read order mirrors WriteData; the segment cache is cleared by the InvalidateShape
            // call that follows in GsiShape.Deserialize.
            Location = SerializeHelper.ReadPoint(reader);
        }

        internal GsiPoint ToReal(int x, int y)
        {
            // A point at x = IntegerScale becomes sx = TextHeight, one text height along the
            // baseline; y is scaled the same way.
            float sx = x * ScaleX / TextNativeMethods.IntegerScale, sy = y * ScaleY / TextNativeMethods.IntegerScale;
            // Italic shear shifts x by tan(ItalicAngle) times y; at ItalicAngle 0 the point is
            // unchanged.
            var p = new GsiPoint(sx + (float)Math.Tan(ItalicAngle) * sy, sy);
            // Rotation is about the origin, which is the baseline start, before the point is moved
            // to Location.
            p.Rotate(TextAngle);
            p.Move(Location.X, Location.Y);
            return p;
        }

        private static FontFamily CreateFamily(string name)
        {
            try
            {
                return new FontFamily(name);
            }
            catch (ArgumentException)
            {
                // FontFamily throws ArgumentException for a face that is not installed; the
                // generic sans-serif family is used instead, so measuring and outlining still
                // work.
                return FontFamily.GenericSansSerif;
            }
        }

        /// <summary>Flattened glyph outlines with the baseline at y = 0 (y grows downward, like the canvas).</summary>
        private static int[] BuildGlyphSegments(string text, string fontFaceName, FontStyle style)
        {
            var segments = new List<int>();
            if (string.IsNullOrEmpty(text))
            {
                return segments.ToArray();
            }
            using (var family = CreateFamily(fontFaceName))
            using (var path = new GraphicsPath())
            using (var format = new StringFormat(StringFormat.GenericTypographic))
            {
                // Cell ascent in em units, rescaled to an em of IntegerScale; starting the string
                // at y = -ascent puts the baseline at y = 0.
                float ascent = family.GetCellAscent(style) * TextNativeMethods.IntegerScale / family.GetEmHeight(style);
                path.AddString(text, family, (int)style, TextNativeMethods.IntegerScale, new PointF(0, -ascent), format);
                // Flattening replaces curves with line points, so consecutive points can be joined
                // with straight segments.
                path.Flatten();
                if (path.PointCount == 0)
                {
                    return segments.ToArray();
                }
                var points = path.PathPoints;
                var types = path.PathTypes;
                int figureStart = 0;
                for (int i = 0; i < points.Length; i++)
                {
                    // Mask 0x07 equal to 0 is PathPointType.Start, a new figure; its first point
                    // has no preceding point, so only the figure start is recorded.
                    if ((types[i] & 0x07) == 0)
                    {
                        figureStart = i;
                    }
                    else
                    {
                        AddSegment(segments, points[i - 1], points[i]);
                    }
                    // The CloseSubpath flag 0x80 ends a figure, and the closing segment back to
                    // figureStart is added explicitly.
                    if ((types[i] & 0x80) != 0)
                    {
                        AddSegment(segments, points[i], points[figureStart]);
                    }
                }
            }
            return segments.ToArray();
        }

        private static void AddSegment(List<int> segments, PointF a, PointF b)
        {
            // Rounding to integers limits precision to 1/IntegerScale of the text height.
            segments.Add((int)Math.Round(a.X));
            segments.Add((int)Math.Round(a.Y));
            segments.Add((int)Math.Round(b.X));
            segments.Add((int)Math.Round(b.Y));
        }
    }

    /// <summary>A single-line text.</summary>
    public class GsiSimpleText : GsiText
    {
        public override GsiShapeType ShapeType
        {
            // Same geometry and storage as GsiText; only the type tag differs.
            get { return GsiShapeType.SimpleText; }
        }
    }
}

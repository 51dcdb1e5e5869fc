/*
 * Lays out text along the first usable outline of PathShape. Each character becomes its own
 * GsiSimpleText, placed at a running arc length and turned to the direction of the segment it
 * falls on, and the outlines of those texts form this shape's outline. Associativity decides
 * whether PathShape is a document shape or owned. A document shape is rebound by RelinkPath after
 * loading and left alone by Move, Rotate and copying, while an owned path is acted on by those
 * calls. The path is serialized as a list of zero or one shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gsi.Framework.Serialize;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// Text whose characters follow <see cref="PathShape"/>. With <see cref="Associativity"/> the path is a
    /// document shape it follows; without it the path text owns the path.
    /// </summary>
    public class GsiPathText : GsiShape
    {
        public bool Associativity { get; set; }

        public string TextString { get; set; } = string.Empty;

        public float TextHeight { get; set; } = 1f;

        public GsiShape PathShape { get; set; }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.PathText; }
        }

        internal override bool IsClosed
        {
            get { return true; }
        }

        public override void Move(float dx, float dy)
        {
            if (!Associativity && PathShape != null)
            {
                PathShape.Move(dx, dy);
            }
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            if (!Associativity && PathShape != null)
            {
                PathShape.Rotate(angle, center);
            }
        }

        /// <summary>One simple text per character, on the baseline along the path (extended past its end).</summary>
        internal List<GsiSimpleText> CreateCharacterTexts()
        {
            var texts = new List<GsiSimpleText>();
            // Only the first outline with at least two points is followed. With no such outline,
            // or no path at all, no texts are made.
            var path = PathShape == null ? null : PathShape.GetOutlines().FirstOrDefault(o => o.Length > 1);
            if (path == null)
            {
                return texts;
            }
            // distance is the arc length where the next character starts, segment indexes the end
            // point of the current segment, and segmentStart is the path length before that
            // segment.
            float distance = 0;
            int segment = 1;
            float segmentStart = 0;
            foreach (char c in TextString)
            {
                // The loop advances past segments that end before distance but never leaves the
                // last one, so characters beyond the path's end continue straight along it. For
                // example, with segments of length 3 and 4, a distance of 5 lands on the second
                // segment at 2 along.
                while (segment < path.Length - 1 && distance > segmentStart + path[segment - 1].DistanceTo(path[segment]))
                {
                    segmentStart += path[segment - 1].DistanceTo(path[segment]);
                    segment++;
                }
                var a = path[segment - 1];
                float angle = a.DirectionAngleTo(path[segment]);
                float along = distance - segmentStart;
                var text = new GsiSimpleText
                {
                    TextString = c.ToString(),
                    TextHeight = TextHeight,
                    TextAngle = angle,
                    Color = Color,
                    Thickness = Thickness,
                };
                text.SetLocation(new GsiPoint(a.X + along * (float)Math.Cos(angle), a.Y + along * (float)Math.Sin(angle)));
                texts.Add(text);
                // The next start moves forward by MeasureAdvance for this character times
                // TextHeight.
                distance += GsiText.MeasureAdvance(text.TextString, text.FontFaceName, text.FontStyle) * TextHeight;
            }
            return texts;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            return CreateCharacterTexts().SelectMany(t => t.GetOutlines()).ToList();
        }

        /// <summary>Swaps the path for the document shape with the same id (after loading).</summary>
        internal void RelinkPath(IDictionary<int, GsiShape> shapesById)
        {
            // Only an associative path is rebound, and an owned path keeps its loaded copy.
            if (Associativity && PathShape != null && shapesById.TryGetValue(PathShape.Id, out var found))
            {
                PathShape = found;
            }
        }

        protected override void CopyOwnedData()
        {
            if (!Associativity && PathShape != null)
            {
                PathShape = PathShape.Clone();
            }
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            writer.Write(Associativity);
            SerializeHelper.SerializeStringAsBytes(writer, TextString);
            writer.Write(TextHeight);
            SerializeHelper.WriteShapes(writer, PathShape == null ? new GsiShape[0] : new[] { PathShape }, version);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Associativity = reader.ReadBoolean();
            TextString = SerializeHelper.DeserializeStringAsBytes(reader);
            TextHeight = reader.ReadSingle();
            PathShape = SerializeHelper.ReadShapes(reader, version).FirstOrDefault();
        }
    }
}

/*
 * Binary encoding helpers for the shape format. Strings and lists of points or shapes carry a
 * leading count, and each Read method takes exactly what its Write counterpart wrote, in the same
 * order. A shape is stored as an int type tag followed by its own Serialize output; ReadShape uses
 * the tag to create an empty shape through ShapeFactory and then lets it Deserialize itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Serialize
{
    public static class SerializeHelper
    {
        /// <summary>Writes a string as a length-prefixed UTF-8 byte block (-1 for null).</summary>
        public static void SerializeStringAsBytes(BinaryWriter writer, string value)
        {
            // Null gets length -1 and reads back as null, while an empty string writes 0 and reads
            // back as empty.
            if (value == null)
            {
                writer.Write(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            // The prefix counts UTF-8 bytes, not characters: "é" writes length 2.
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static string DeserializeStringAsBytes(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        internal static void WritePoint(BinaryWriter writer, GsiPoint point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }

        internal static GsiPoint ReadPoint(BinaryReader reader)
        {
            // Arguments are evaluated left to right, so the reads take X, Y and Z in the order
            // WritePoint wrote them.
            return new GsiPoint(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        internal static void WritePoints(BinaryWriter writer, ICollection<GsiPoint> points)
        {
            writer.Write(points.Count);
            foreach (var point in points)
            {
                WritePoint(writer, point);
            }
        }

        internal static List<GsiPoint> ReadPoints(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var points = new List<GsiPoint>(count);
            for (int i = 0; i < count; i++)
            {
                points.Add(ReadPoint(reader));
            }
            return points;
        }

        /// <summary>Writes a shape as its type tag and body.</summary>
        internal static void WriteShape(BinaryWriter writer, GsiShape shape, float version)
        {
            // The tag must come first: ReadShape needs it to pick the class before any body bytes
            // are read.
            writer.Write((int)shape.ShapeType);
            shape.Serialize(writer, version);
        }

        internal static GsiShape ReadShape(BinaryReader reader, float version)
        {
            // An unknown tag makes CreateShape throw NotSupportedException before any body is
            // read.
            var shape = ShapeFactory.CreateShape((GsiShapeType)reader.ReadInt32());
            shape.Deserialize(reader, version);
            return shape;
        }

        internal static void WriteShapes(BinaryWriter writer, ICollection<GsiShape> shapes, float version)
        {
            writer.Write(shapes.Count);
            foreach (var shape in shapes)
            {
                WriteShape(writer, shape, version);
            }
        }

        internal static List<GsiShape> ReadShapes(BinaryReader reader, float version)
        {
            int count = reader.ReadInt32();
            var shapes = new List<GsiShape>(count);
            for (int i = 0; i < count; i++)
            {
                shapes.Add(ReadShape(reader, version));
            }
            return shapes;
        }
    }
}

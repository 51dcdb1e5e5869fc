/*
 * A segment held as two mutable point objects. Move and Rotate change those objects in place, so
 * any outside holder of them sees the change. GsiDelay reuses all of this and only reports a
 * different type tag.
 */
using System.Collections.Generic;
using System.IO;
using Gsi.Framework.Serialize;

namespace Gsi.Framework.Shapes
{
    /// <summary>A straight segment. The setters keep the given point objects.</summary>
    public class GsiLine : GsiShape
    {
        public GsiPoint StartPoint { get; set; } = new GsiPoint();

        public GsiPoint EndPoint { get; set; } = new GsiPoint();

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Line; }
        }

        public override void Move(float dx, float dy)
        {
            StartPoint.Move(dx, dy);
            EndPoint.Move(dx, dy);
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            StartPoint.Rotate(angle, center);
            EndPoint.Rotate(angle, center);
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            // The outline holds the line's own point objects, so a caller that edits them edits
            // the line.
            return new List<GsiPoint[]> { new[] { StartPoint, EndPoint } };
        }

        protected override void CopyOwnedData()
        {
            // Cloning ends the sharing of points between the copy and the original.
            StartPoint = StartPoint.Clone();
            EndPoint = EndPoint.Clone();
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.WritePoint(writer, StartPoint);
            SerializeHelper.WritePoint(writer, EndPoint);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            // The read order must match WriteData: start point, then end point.
            StartPoint = SerializeHelper.ReadPoint(reader);
            EndPoint = SerializeHelper.ReadPoint(reader);
        }
    }

    /// <summary>A two-point delay marker; its geometry is the segment between the points.</summary>
    public class GsiDelay : GsiLine
    {
        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Delay; }
        }
    }
}

/*
 * A list of vertex points with a Closed flag. Move and Rotate edit the vertices in place, copies
 * clone them, and serialization writes the flag before the points. The outline is one array of the
 * vertices, passed through Geometry.Closed when the polyline is closed.
 */
using System.Collections.Generic;
using System.IO;
using Gsi.Framework.Serialize;
using Gsi.Framework.Util;

namespace Gsi.Framework.Shapes
{
    public class GsiPolyline : GsiShape
    {
        public List<GsiPoint> Vertices { get; set; } = new List<GsiPoint>();

        public bool Closed { get; set; }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Polyline; }
        }

        internal override bool IsClosed
        {
            get { return Closed; }
        }

        public override void Move(float dx, float dy)
        {
            Vertices.ForEach(p => p.Move(dx, dy));
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            Vertices.ForEach(p => p.Rotate(angle, center));
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            var outlines = new List<GsiPoint[]>();
            // An empty polyline gives no outline at all, not an empty array.
            if (Vertices.Count > 0)
            {
                // Closing needs more than two vertices, so a closed two-point polyline is returned
                // open.
                outlines.Add(Closed && Vertices.Count > 2 ? Algorithms.Geometry.Closed(Vertices.ToArray()) : Vertices.ToArray());
            }
            return outlines;
        }

        protected override void CopyOwnedData()
        {
            Vertices = PointUtil.CreateClone(Vertices);
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            writer.Write(Closed);
            SerializeHelper.WritePoints(writer, Vertices);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Closed = reader.ReadBoolean();
            Vertices = SerializeHelper.ReadPoints(reader);
        }
    }
}

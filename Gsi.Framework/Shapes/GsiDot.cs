/*
 * A single-point shape whose position is the two floats X and Y. Move and Rotate change them in
 * place, its outline is one array holding one point, and WriteData writes X then Y, which ReadData
 * reads back in the same order.
 */
using System.Collections.Generic;
using System.IO;

namespace Gsi.Framework.Shapes
{
    public class GsiDot : GsiShape
    {
        public float X { get; set; }

        public float Y { get; set; }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Dot; }
        }

        public override void Move(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            // Rotation goes through a temporary GsiPoint so it reuses the point's
            // rotate-about-center math, then copies the result back into X and Y.
            var p = new GsiPoint(X, Y);
            p.Rotate(angle, center);
            X = p.X;
            Y = p.Y;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            return new List<GsiPoint[]> { new[] { new GsiPoint(X, Y) } };
        }

        protected override void CopyOwnedData()
        {
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            writer.Write(X);
            writer.Write(Y);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            X = reader.ReadSingle();
            Y = reader.ReadSingle();
        }
    }
}

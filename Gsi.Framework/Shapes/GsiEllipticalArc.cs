/*
 * Describes an ellipse or arc by center, major length, minor-to-major ratio, axis angle, start
 * angle and signed sweep, and Geometry.Arc builds the outline from these values. Moving touches
 * only the center. Rotation also adds the angle to AxisAngle, so the ellipse turns along with its
 * center. The center point object is owned: a copy gets its own clone. Serialization writes the
 * point and then the five floats in a fixed order that ReadData must mirror.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Serialize;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// Ellipse, circle or arc: points are CenterPoint + R(AxisAngle)·(MajorLength·cos t, MajorLength·RatioMinorMajor·sin t)
    /// for t from StartAngle over the signed SweepAngle (radians).
    /// </summary>
    public class GsiEllipticalArc : GsiShape
    {
        public GsiPoint CenterPoint { get; set; } = new GsiPoint();

        public float MajorLength { get; set; }

        public float RatioMinorMajor { get; set; } = 1f;

        public float AxisAngle { get; set; }

        public float StartAngle { get; set; }

        /// <summary>
        /// A default sweep of 2π makes a new instance a full ellipse, and with RatioMinorMajor at 1
        /// that ellipse is a circle.
        /// </summary>
        public float SweepAngle { get; set; } = (float)(2 * Math.PI);

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.EllipticalArc; }
        }

        internal override bool IsClosed
        {
            // Closed when the sweep covers a full turn in either direction, since Math.Abs ignores
            // the sign. The 1e-4 slack lets float rounding of 2π still count as a full turn.
            get { return Math.Abs(SweepAngle) >= 2 * Math.PI - 1e-4; }
        }

        internal override GsiPoint Pivot
        {
            get { return CenterPoint; }
        }

        public override void Move(float dx, float dy)
        {
            CenterPoint.Move(dx, dy);
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            CenterPoint.Rotate(angle, center);
            AxisAngle += angle;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            return new List<GsiPoint[]> { Geometry.Arc(CenterPoint, MajorLength, RatioMinorMajor, AxisAngle, StartAngle, SweepAngle) };
        }

        protected override void CopyOwnedData()
        {
            CenterPoint = CenterPoint.Clone();
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.WritePoint(writer, CenterPoint);
            writer.Write(MajorLength);
            writer.Write(RatioMinorMajor);
            writer.Write(AxisAngle);
            writer.Write(StartAngle);
            writer.Write(SweepAngle);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            CenterPoint = SerializeHelper.ReadPoint(reader);
            MajorLength = reader.ReadSingle();
            RatioMinorMajor = reader.ReadSingle();
            AxisAngle = reader.ReadSingle();
            StartAngle = reader.ReadSingle();
            SweepAngle = reader.ReadSingle();
        }
    }
}

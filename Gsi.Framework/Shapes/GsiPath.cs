/*
 * Holds two path shapes. GsiPath owns a list of child segment shapes and forwards Move, Rotate,
 * outline collection, deep copy and serialization to them, so its outline is the union of the
 * segments' outlines. GsiBezierPath keeps a flat control-point list and builds its outline by
 * flattening each cubic into straight chords. The chord tolerance is scaled to the size of the
 * control points' bounding box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gsi.Framework.Serialize;
using Gsi.Framework.Util;

namespace Gsi.Framework.Shapes
{
    /// <summary>A chain of segment shapes (lines and arcs).</summary>
    public class GsiPath : GsiShape
    {
        public List<GsiShape> Segments { get; set; } = new List<GsiShape>();

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Path; }
        }

        public override void Move(float dx, float dy)
        {
            Segments.ForEach(s => s.Move(dx, dy));
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            Segments.ForEach(s => s.Rotate(angle, center));
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            // Each segment contributes its own arrays, and consecutive segments are not merged
            // into one chain.
            return Segments.SelectMany(s => s.GetOutlines()).ToList();
        }

        protected override void CopyOwnedData()
        {
            Segments = ShapeUtil.CreateDeepClone(Segments);
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.WriteShapes(writer, Segments, version);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Segments = SerializeHelper.ReadShapes(reader, version);
        }
    }

    /// <summary>Cubic Bézier chain: start point, then (control 1, control 2, end) per segment.</summary>
    public class GsiBezierPath : GsiShape
    {
        public List<GsiPoint> ControlPoints { get; set; } = new List<GsiPoint>();

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Bezier; }
        }

        public override void Move(float dx, float dy)
        {
            ControlPoints.ForEach(p => p.Move(dx, dy));
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            ControlPoints.ForEach(p => p.Rotate(angle, center));
        }

        /// <summary>Flattens the curve so no chord is farther than <paramref name="tolerance"/> from it (Wang's bound).</summary>
        internal List<GsiPoint> Flatten(float tolerance)
        {
            var points = new List<GsiPoint>();
            if (ControlPoints.Count > 0)
            {
                points.Add(ControlPoints[0].Clone2D());
            }
            // Segments are groups of four points that share their ends, so 7 points give segments
            // 0–3 and 3–6. Trailing points that don't complete a segment are ignored.
            for (int i = 0; i + 3 < ControlPoints.Count; i += 3)
            {
                GsiPoint p0 = ControlPoints[i], p1 = ControlPoints[i + 1], p2 = ControlPoints[i + 2], p3 = ControlPoints[i + 3];
                // d is the larger length of the two second differences of the control points,
                // which bounds how sharply the curve bends.
                double d = Math.Max(Math.Sqrt(Sq(p0.X - 2 * p1.X + p2.X) + Sq(p0.Y - 2 * p1.Y + p2.Y)),
                    Math.Sqrt(Sq(p1.X - 2 * p2.X + p3.X) + Sq(p1.Y - 2 * p2.Y + p3.Y)));
                // For example, d = 12 and tolerance 0.01 give ceil(sqrt(900)) = 30 chords. The
                // minimum of 1 covers a straight segment where d is 0.
                int n = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(0.75 * d / tolerance)));
                // Starting at k = 1 skips t = 0, which is the previous segment's end and is
                // already in the list.
                for (int k = 1; k <= n; k++)
                {
                    double t = (double)k / n, u = 1 - t;
                    // These are the cubic Bernstein weights for the point at t.
                    double a = u * u * u, b = 3 * u * u * t, c = 3 * u * t * t, e = t * t * t;
                    points.Add(new GsiPoint((float)(a * p0.X + b * p1.X + c * p2.X + e * p3.X), (float)(a * p0.Y + b * p1.Y + c * p2.Y + e * p3.Y)));
                }
            }
            return points;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            var box = Algorithms.Geometry.Bounds(new[] { ControlPoints.ToArray() });
            // The tolerance is 0.1% of width plus height, floored at 1e-4 so a degenerate box
            // never gives zero. With no bounds it falls back to 1.
            float tolerance = box == null ? 1f : Math.Max(1e-4f, 1e-3f * (box.Width + box.Height));
            return new List<GsiPoint[]> { Flatten(tolerance).ToArray() };
        }

        protected override void CopyOwnedData()
        {
            ControlPoints = PointUtil.CreateClone(ControlPoints);
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            SerializeHelper.WritePoints(writer, ControlPoints);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            ControlPoints = SerializeHelper.ReadPoints(reader);
        }

        private static double Sq(double v)
        {
            return v * v;
        }
    }
}

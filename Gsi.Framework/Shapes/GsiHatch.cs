/*
 * Fills the even-odd interior of its boundary shapes with parallel lines. GetLoadedData takes
 * GetOutlines and rotates them by -Angle so the hatch lines become horizontal. It then scans rows
 * at multiples of Spacing, pairs the sorted edge crossings into segments, and rotates them back.
 * Associativity decides ownership: when set, the boundaries are document shapes that Move, Rotate
 * and copying leave alone and that RelinkBoundaries rebinds after loading. When clear, the hatch
 * moves, rotates and deep-clones its boundaries itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Gsi.Framework.Serialize;
using Gsi.Framework.Util;

namespace Gsi.Framework.Shapes
{
    /// <summary>
    /// Parallel hatch lines at <see cref="Angle"/> and <see cref="Spacing"/> filling the area enclosed by the
    /// boundary shapes (even-odd). With <see cref="Associativity"/> the boundaries are document shapes it follows;
    /// without it the hatch owns them.
    /// </summary>
    public class GsiHatch : GsiShape
    {
        private List<GsiShape> boundaryShapes = new List<GsiShape>();

        public bool Associativity { get; set; }

        /// <summary>Direction of the hatch lines in radians.</summary>
        public float Angle { get; set; }

        /// <summary>Distance between hatch lines in real units.</summary>
        public float Spacing { get; set; } = 1f;

        /// <summary>A snapshot of the boundary shapes.</summary>
        public ReadOnlyCollection<GsiShape> BoundaryShapeList
        {
            get { return new List<GsiShape>(boundaryShapes).AsReadOnly(); }
        }

        public override GsiShapeType ShapeType
        {
            get { return GsiShapeType.Hatch; }
        }

        internal override bool IsClosed
        {
            get { return true; }
        }

        public void ClearBoundaryShapes()
        {
            boundaryShapes.Clear();
        }

        public void AddBoundaryShapes(IEnumerable<GsiShape> shapes)
        {
            boundaryShapes.AddRange(shapes);
        }

        /// <summary>Hatch line segments as x1,y1,x2,y2 floats.</summary>
        public float[] GetLoadedData()
        {
            var data = new List<float>();
            // Zero or negative spacing would never advance the row loop, so it yields no lines.
            if (Spacing <= 0)
            {
                return data.ToArray();
            }
            // Work in a frame where the hatch lines are horizontal.
            var polygons = GetOutlines().Select(o => o.Select(p =>
            {
                var q = p.Clone2D();
                q.Rotate(-Angle);
                return q;
            }).ToArray()).Where(o => o.Length > 2).ToList();
            var box = Algorithms.Geometry.Bounds(polygons);
            // A null box means no bounds could be formed from the polygons, so no lines are
            // produced.
            if (box == null)
            {
                return data.ToArray();
            }
            var xs = new List<float>();
            // Rows sit on multiples of Spacing in the rotated frame, so hatches with the same
            // angle line up. For example, a lower Y of 2.3 with spacing 1 starts the first row at
            // y = 3.
            for (double y = Math.Ceiling(box.LowerLeftPoint.Y / Spacing) * Spacing; y <= box.UpperRightPoint.Y; y += Spacing)
            {
                xs.Clear();
                foreach (var poly in polygons)
                {
                    for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                    {
                        var a = poly[j];
                        var b = poly[i];
                        // Half-open test: an edge counts only when exactly one endpoint lies above
                        // y. A vertex on the row is therefore counted once, and horizontal edges
                        // never reach the division.
                        if ((a.Y > y) != (b.Y > y))
                        {
                            xs.Add((float)(a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y)));
                        }
                    }
                }
                // Sorted crossings pair up into inside spans under the even-odd rule, and an odd
                // leftover crossing is dropped by the k + 1 bound.
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                {
                    var p1 = new GsiPoint(xs[k], (float)y);
                    var p2 = new GsiPoint(xs[k + 1], (float)y);
                    // Rotating back about the origin undoes the -Angle rotation that was applied
                    // to the outlines.
                    p1.Rotate(Angle);
                    p2.Rotate(Angle);
                    data.AddRange(new[] { p1.X, p1.Y, p2.X, p2.Y });
                }
            }
            return data.ToArray();
        }

        public override void Move(float dx, float dy)
        {
            // Associative boundaries are not moved here.
            if (!Associativity)
            {
                boundaryShapes.ForEach(s => s.Move(dx, dy));
            }
        }

        public override void Rotate(float angle, GsiPoint center)
        {
            if (!Associativity)
            {
                boundaryShapes.ForEach(s => s.Rotate(angle, center));
            }
            Angle += angle;
        }

        internal override List<GsiPoint[]> GetOutlines()
        {
            var outlines = new List<GsiPoint[]>();
            foreach (var shape in boundaryShapes)
            {
                foreach (var o in shape.GetOutlines())
                {
                    // Open outlines are closed so the crossing scan treats each one as a polygon.
                    // A one-point outline, or one whose first and last points compare equal, is
                    // kept as is.
                    outlines.Add(o.Length > 1 && o[0] != o[o.Length - 1] ? Algorithms.Geometry.Closed(o) : o);
                }
            }
            return outlines;
        }

        /// <summary>Swaps boundary shapes for the document shapes with the same ids (after loading).</summary>
        internal void RelinkBoundaries(IDictionary<int, GsiShape> shapesById)
        {
            // A boundary whose id has no match keeps the copy that was loaded.
            boundaryShapes = boundaryShapes.Select(s => shapesById.TryGetValue(s.Id, out var found) ? found : s).ToList();
        }

        protected override void CopyOwnedData()
        {
            // An associative copy shares the boundary objects in a fresh list. An owned copy gets
            // deep clones, so editing the copy leaves the original's geometry unchanged.
            boundaryShapes = Associativity ? new List<GsiShape>(boundaryShapes) : ShapeUtil.CreateDeepClone(boundaryShapes);
        }

        protected override void WriteData(BinaryWriter writer, float version)
        {
            writer.Write(Associativity);
            writer.Write(Angle);
            writer.Write(Spacing);
            SerializeHelper.WriteShapes(writer, boundaryShapes, version);
        }

        protected override void ReadData(BinaryReader reader, float version)
        {
            Associativity = reader.ReadBoolean();
            Angle = reader.ReadSingle();
            Spacing = reader.ReadSingle();
            boundaryShapes = SerializeHelper.ReadShapes(reader, version);
        }
    }
}

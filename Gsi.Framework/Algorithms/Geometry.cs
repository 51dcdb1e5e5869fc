/*
 * Outline geometry for the shapes: each outline is a GsiPoint array walked as a polyline, and a
 * shape hands over a list of them. Distance, Touches and Inside walk every outline and its
 * consecutive point pairs, with SegmentDistance and SegmentCrossesRectangle doing the work for one
 * segment. ContainsPoint and Area treat each outline as a polygon by wrapping from the last point
 * back to the first, so a repeated closing point changes nothing. Arc and PointOnEllipse sample
 * elliptical arcs, Closed repeats the first corner at the end, and Bounds reduces outlines to one
 * rectangle.
 */
using System;
using System.Collections.Generic;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Algorithms
{
    /// <summary>Outline geometry shared by the shapes: outlines are polylines of points.</summary>
    internal static class Geometry
    {
        /// <summary>Shortest distance to the outlines, or -1 when there are none.</summary>
        internal static float Distance(List<GsiPoint[]> outlines, float x, float y)
        {
            // If no outline has a point or segment, this sentinel survives and becomes -1 below.
            double best = double.MaxValue;
            foreach (var line in outlines)
            {
                // A one-point outline has no segments, so its lone point is measured directly;
                // empty outlines add nothing.
                if (line.Length == 1)
                {
                    best = Math.Min(best, line[0].DistanceTo(x, y));
                }
                for (int i = 1; i < line.Length; i++)
                {
                    best = Math.Min(best, SegmentDistance(line[i - 1], line[i], x, y));
                }
            }
            return best == double.MaxValue ? -1f : (float)best;
        }

        /// <summary>
        /// Projects the point onto ab, clamps the parameter t to 0..1 so the nearest point stays on
        /// the segment, and measures to it. Example: a=(0,0), b=(10,0), point (15,3) gives
        /// t=150/100=1.5, clamped to 1, so the distance is to (10,0): sqrt(25+9)≈5.83.
        /// </summary>
        internal static double SegmentDistance(GsiPoint a, GsiPoint b, float x, float y)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            // A zero-length segment would divide by zero, so t is fixed at 0 and the distance is
            // to a.
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / len2));
            double px = a.X + t * dx - x, py = a.Y + t * dy - y;
            return Math.Sqrt(px * px + py * py);
        }

        /// <summary>True when any part of the outlines lies in the window.</summary>
        internal static bool Touches(List<GsiPoint[]> outlines, GsiRectangle window)
        {
            foreach (var line in outlines)
            {
                foreach (var p in line)
                {
                    if (window.Contains(p.X, p.Y))
                    {
                        return true;
                    }
                }
                // A segment can pass through the window with both ends outside, so each segment is
                // clipped too.
                for (int i = 1; i < line.Length; i++)
                {
                    if (SegmentCrossesRectangle(line[i - 1], line[i], window))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>True when the outlines are non-empty and lie wholly in the window.</summary>
        internal static bool Inside(List<GsiPoint[]> outlines, GsiRectangle window)
        {
            // Stays false when there are no points, so an empty outline list is never reported
            // inside.
            bool any = false;
            foreach (var line in outlines)
            {
                foreach (var p in line)
                {
                    if (!window.Contains(p.X, p.Y))
                    {
                        return false;
                    }
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Liang-Barsky clip of segment ab against the rectangle.</summary>
        internal static bool SegmentCrossesRectangle(GsiPoint a, GsiPoint b, GsiRectangle r)
        {
            // t0 and t1 bound the part of ab inside the rectangle, starting as the whole segment.
            // Example: a=(-5,5), b=(15,5) against 0..10 by 0..10 gives t0=-5/-20=0.25 and
            // t1=15/20=0.75; the horizontal edges have p=0 and q=5, so the result is true.
            double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { a.X - r.LowerLeftPoint.X, r.UpperRightPoint.X - a.X, a.Y - r.LowerLeftPoint.Y, r.UpperRightPoint.Y - a.Y };
            for (int i = 0; i < 4; i++)
            {
                // p zero means the segment is parallel to this edge; it misses only when q is
                // negative.
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                    {
                        return false;
                    }
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0)
                {
                    t0 = Math.Max(t0, t);
                }
                else
                {
                    t1 = Math.Min(t1, t);
                }
            }
            return t0 <= t1;
        }

        /// <summary>Even-odd point-in-polygon over all outlines (each taken as closed).</summary>
        internal static bool ContainsPoint(List<GsiPoint[]> outlines, float x, float y)
        {
            bool inside = false;
            foreach (var poly in outlines)
            {
                // j trails i and starts at the last index, so the closing edge is included.
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                {
                    // The first test passes only when the edge straddles y, which also keeps the
                    // divisor from being zero; the second asks whether the crossing is right of x.
                    // A point in a hole toggles twice and ends outside.
                    if ((poly[i].Y > y) != (poly[j].Y > y) &&
                        x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        /// <summary>Shoelace area of a polygon (absolute).</summary>
        internal static float Area(GsiPoint[] poly)
        {
            double sum = 0;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                // Widened to double before multiplying. Example: unit square
                // (0,0),(1,0),(1,1),(0,1) sums 0+0+1+1=2, so area 1; Abs makes either winding give
                // the same result.
                sum += (double)poly[j].X * poly[i].Y - (double)poly[i].X * poly[j].Y;
            }
            return (float)Math.Abs(sum / 2);
        }

        internal static GsiRectangle Bounds(IEnumerable<GsiPoint[]> outlines)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var line in outlines)
            {
                foreach (var p in line)
                {
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                }
            }
            // min exceeds max only when no point was seen, so empty input yields null.
            return minX > maxX ? null : new GsiRectangle(minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Points of an elliptical arc: one per at most π/64 of sweep, plus the points where X or Y is extreme,
        /// so the bounds are exact.
        /// </summary>
        internal static GsiPoint[] Arc(GsiPoint center, float major, float ratio, float axis, float start, float sweep)
        {
            // Rounds up so no step exceeds π/64; the 1e-3 keeps a sweep of π at 64 steps instead
            // of 65. A zero sweep still gets one step.
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 64) - 1e-3));
            var fractions = new List<double>();
            for (int i = 0; i <= n; i++)
            {
                fractions.Add((double)i / n);
            }
            double b = major * ratio;
            // Parameters where dx/dt and dy/dt of the rotated ellipse vanish; each recurs every π.
            foreach (var extreme in new[] { Math.Atan2(-b * Math.Sin(axis), major * Math.Cos(axis)), Math.Atan2(b * Math.Cos(axis), major * Math.Sin(axis)) })
            {
                double low = Math.Min(start, start + sweep), high = Math.Max(start, start + sweep);
                // Starts at the first repeat at or after low and keeps only those strictly inside,
                // since fractions 0 and 1 exist. A zero sweep makes low equal high, so nothing
                // divides by it.
                for (double t = extreme + Math.Ceiling((low - extreme) / Math.PI) * Math.PI; t < high; t += Math.PI)
                {
                    if (t > low)
                    {
                        fractions.Add((t - start) / sweep);
                    }
                }
            }
            fractions.Sort();
            var points = new GsiPoint[fractions.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = PointOnEllipse(center, major, ratio, axis, start + sweep * fractions[i]);
            }
            return points;
        }

        internal static GsiPoint PointOnEllipse(GsiPoint center, float major, float ratio, float axis, double t)
        {
            // t is the ellipse parameter, not the polar angle: the point is built on the
            // axis-aligned ellipse, rotated by axis while still relative to the centre, then moved
            // onto it.
            var p = new GsiPoint((float)(major * Math.Cos(t)), (float)(major * ratio * Math.Sin(t)));
            p.Rotate(axis);
            p.Move(center.X, center.Y);
            return p;
        }

        /// <summary>
        /// At least one corner is needed, since corners[0] is read.
        /// </summary>
        internal static GsiPoint[] Closed(params GsiPoint[] corners)
        {
            var poly = new GsiPoint[corners.Length + 1];
            corners.CopyTo(poly, 0);
            poly[corners.Length] = corners[0];
            return poly;
        }
    }
}

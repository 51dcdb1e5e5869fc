/*
 * A mutable point with X and Y plus a Z that only the three-argument constructor and
 * Copy(GsiPoint) set. Transforms work in place. Rotation about a center translates the point to
 * the origin, rotates it with the standard matrix in double precision, and translates it back.
 */
using System;

namespace Gsi.Framework.Shapes
{
    /// <summary>A mutable point with reference identity.</summary>
    public class GsiPoint
    {
        public GsiPoint()
        {
        }

        public GsiPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public GsiPoint(float x, float y, float z)
            : this(x, y)
        {
            Z = z;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; private set; }

        public GsiPoint Clone()
        {
            return new GsiPoint(X, Y, Z);
        }

        /// <summary>
        /// Unlike Clone, the copy has Z = 0.
        /// </summary>
        public GsiPoint Clone2D()
        {
            return new GsiPoint(X, Y);
        }

        /// <summary>
        /// Z is left unchanged.
        /// </summary>
        public void Copy(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Copy(GsiPoint source)
        {
            X = source.X;
            Y = source.Y;
            Z = source.Z;
        }

        public void Move(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }

        /// <summary>Rotates by <paramref name="angle"/> radians about <paramref name="center"/>.</summary>
        public void Rotate(float angle, GsiPoint center)
        {
            Move(-center.X, -center.Y);
            Rotate(angle);
            Move(center.X, center.Y);
        }

        /// <summary>Rotates by <paramref name="angle"/> radians about the origin.</summary>
        public void Rotate(float angle)
        {
            // Positive angles turn counter-clockwise in a Y-up frame, so (1, 0) rotated by π/2
            // becomes about (0, 1).
            double c = Math.Cos(angle), s = Math.Sin(angle);
            double x = X * c - Y * s;
            double y = X * s + Y * c;
            X = (float)x;
            Y = (float)y;
        }

        public float DistanceTo(GsiPoint other)
        {
            return DistanceTo(other.X, other.Y);
        }

        public float DistanceTo(float x, float y)
        {
            double dx = x - X, dy = y - Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Direction to <paramref name="target"/> in radians, in (-π, π].</summary>
        public float DirectionAngleTo(GsiPoint target)
        {
            return (float)Math.Atan2(target.Y - Y, target.X - X);
        }

        public bool EqualXY(GsiPoint other)
        {
            // Exact float comparison, with Z ignored.
            return X == other.X && Y == other.Y;
        }

        public bool InsideThresholdBox(float x, float y, float threshold)
        {
            // The inequalities are strict, so a point exactly threshold away on either axis is
            // outside.
            return Math.Abs(x - X) < threshold && Math.Abs(y - Y) < threshold;
        }

        public System.Drawing.Point ToPoint()
        {
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2.
            return new System.Drawing.Point((int)Math.Round(X), (int)Math.Round(Y));
        }
    }
}

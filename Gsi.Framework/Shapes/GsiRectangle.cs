/*
 * An axis-aligned box kept in order: Set sorts each pair so LowerLeftPoint holds the minima and
 * UpperRightPoint the maxima. Width and Height therefore come out non-negative, and Center and
 * Clone derive from those two points.
 */
using System;

namespace Gsi.Framework.Shapes
{
    /// <summary>An axis-aligned rectangle (plain geometry, not a shape).</summary>
    public class GsiRectangle
    {
        public GsiRectangle()
        {
        }

        /// <summary>Two X values, then two Y values, in any order.</summary>
        public GsiRectangle(float x1, float x2, float y1, float y2)
        {
            // For example, (5, 1, 4, 2) gives a lower left of (1, 2) and an upper right of (5, 4).
            Set(x1, x2, y1, y2);
        }

        public GsiPoint LowerLeftPoint { get; private set; } = new GsiPoint();

        public GsiPoint UpperRightPoint { get; private set; } = new GsiPoint();

        public float Width
        {
            get { return UpperRightPoint.X - LowerLeftPoint.X; }
        }

        public float Height
        {
            get { return UpperRightPoint.Y - LowerLeftPoint.Y; }
        }

        public GsiPoint Center
        {
            get { return new GsiPoint((LowerLeftPoint.X + UpperRightPoint.X) / 2, (LowerLeftPoint.Y + UpperRightPoint.Y) / 2); }
        }

        public GsiRectangle Clone()
        {
            return new GsiRectangle(LowerLeftPoint.X, UpperRightPoint.X, LowerLeftPoint.Y, UpperRightPoint.Y);
        }

        internal void Set(float x1, float x2, float y1, float y2)
        {
            // New point objects replace the old ones, so points read earlier are not updated.
            LowerLeftPoint = new GsiPoint(Math.Min(x1, x2), Math.Min(y1, y2));
            UpperRightPoint = new GsiPoint(Math.Max(x1, x2), Math.Max(y1, y2));
        }

        internal bool Contains(float x, float y)
        {
            // Points on the edges count as inside.
            return x >= LowerLeftPoint.X && x <= UpperRightPoint.X && y >= LowerLeftPoint.Y && y <= UpperRightPoint.Y;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Util
{
    public static class PointUtil
    {
        public static GsiPoint MidPoint(GsiPoint p1, GsiPoint p2)
        {
            return new GsiPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }

        /// <summary>Foot of the perpendicular from <paramref name="point"/> onto the line through <paramref name="linePoint"/> at <paramref name="lineAngle"/> radians.</summary>
        public static GsiPoint ProjectedPointOnGivenLine(GsiPoint linePoint, float lineAngle, GsiPoint point)
        {
            double c = Math.Cos(lineAngle), s = Math.Sin(lineAngle);
            double t = (point.X - linePoint.X) * c + (point.Y - linePoint.Y) * s;
            return new GsiPoint((float)(linePoint.X + t * c), (float)(linePoint.Y + t * s));
        }

        public static float Distance(float x1, float y1, float x2, float y2)
        {
            return new GsiPoint(x1, y1).DistanceTo(x2, y2);
        }

        public static float DirectionAngleTo(float x1, float y1, float x2, float y2)
        {
            return (float)Math.Atan2(y2 - y1, x2 - x1);
        }

        public static float DirectionAngleTo(float x1, float y1, GsiPoint target)
        {
            return DirectionAngleTo(x1, y1, target.X, target.Y);
        }

        public static List<GsiPoint> CreateClone(IEnumerable<GsiPoint> points)
        {
            return points.Select(p => p.Clone()).ToList();
        }
    }
}

using System;
using Gsi.Framework.Algorithms;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Util
{
    public static class EllipseUtil
    {
        private const int Steps = 256;

        /// <summary>
        /// The parameter angle reached after <paramref name="arcLength"/> along the ellipse from
        /// <paramref name="startAngle"/> in the direction of <paramref name="sweepAngle"/> (clamped to the sweep).
        /// </summary>
        public static float FindAngleForArcLength(float arcLength, float startAngle, float sweepAngle, float majorLength, float minorLength)
        {
            double step = sweepAngle / Steps, walked = 0;
            for (int i = 0; i < Steps; i++)
            {
                double t = startAngle + step * (i + 0.5);
                double speed = Math.Sqrt(Math.Pow(majorLength * Math.Sin(t), 2) + Math.Pow(minorLength * Math.Cos(t), 2));
                double piece = speed * Math.Abs(step);
                if (walked + piece >= arcLength)
                {
                    return (float)(startAngle + step * i + (piece == 0 ? 0 : step * (arcLength - walked) / piece));
                }
                walked += piece;
            }
            return startAngle + sweepAngle;
        }

        public static GsiPoint FindPointOnEllipticalArc(float angle, float axisAngle, float majorLength, float minorLength, GsiPoint center)
        {
            return Geometry.PointOnEllipse(center, majorLength, majorLength == 0 ? 0 : minorLength / majorLength, axisAngle, angle);
        }
    }
}

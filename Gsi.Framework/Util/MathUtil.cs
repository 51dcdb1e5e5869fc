using System;
using Gsi.Framework.Shapes;

namespace Gsi.Framework.Util
{
    public static class MathUtil
    {
        private const double TwoPI = 2 * Math.PI;

        public static float GetAngleInZeroTo2PI(float angle)
        {
            double a = angle % TwoPI;
            return (float)(a < 0 ? a + TwoPI : a);
        }

        public static float GetAngleInMinusPIToPlusPI(float angle)
        {
            double a = GetAngleInZeroTo2PI(angle);
            return (float)(a > Math.PI ? a - TwoPI : a);
        }

        /// <summary>True when the angles differ by at most <paramref name="tolerance"/> modulo 2π.</summary>
        public static bool AngleEq(float angle1, float angle2, float tolerance)
        {
            return Math.Abs(GetAngleInMinusPIToPlusPI(angle1 - angle2)) <= tolerance;
        }

        /// <summary>Z of (p2 − p1) × (p3 − p2); positive for a counter-clockwise turn.</summary>
        public static float CrossProduct(GsiPoint p1, GsiPoint p2, GsiPoint p3)
        {
            return (p2.X - p1.X) * (p3.Y - p2.Y) - (p2.Y - p1.Y) * (p3.X - p2.X);
        }
    }
}

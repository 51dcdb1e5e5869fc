using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public partial class MeasureHShapeControl
    {
        /// <summary>
        /// Hit test against the measured line and the end bars, each a pair in EndPoints.
        /// </summary>
        public bool Contain(Point pt)
        {
            var points = Region.EndPoints;
            for (int i = 0; i + 1 < points.Count; i += 2)
            {
                if (GetPointIsInLine(pt, points[i], points[i + 1], DesignPanel.SelectedControlRange))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when pf projects inside the segment p1-p2 and lies within range of it.
        /// </summary>
        private bool GetPointIsInLine(Point pf, Point p1, Point p2, double range)
        {
            double cross = (p2.X - p1.X) * (pf.X - p1.X) + (p2.Y - p1.Y) * (pf.Y - p1.Y);
            double d2 = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (cross <= 0 || cross >= d2)
                return false;
            double r = cross / d2;
            double px = p1.X + (p2.X - p1.X) * r;
            double py = p1.Y + (p2.Y - p1.Y) * r;
            return System.Math.Sqrt((pf.X - px) * (pf.X - px) + (py - pf.Y) * (py - pf.Y)) <= range;
        }
    }
}

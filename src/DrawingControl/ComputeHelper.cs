/*
 * Shared geometry and sizing helpers for the drawing canvas. The size helpers divide the panel's
 * base font size and shape thickness by its scaleLevel, and Scaling applies those values to a
 * canvas's lines, text blocks and paths. The point helpers keep a dragged point inside the
 * adorner's canvas, compute a bounding box, step a fixed distance along a segment, measure
 * distances and project one vector onto another. Every method is static and reads only its
 * arguments and the objects passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public static class ComputeHelper
    {
        /// <summary>
        /// Dividing by scaleLevel makes text smaller in canvas units as the zoom level grows. For
        /// example, FontSize 12 at scaleLevel 2 gives 6, and a scaleLevel of 0 gives infinity.
        /// </summary>
        public static double GetFontSize(DesignPanel panel)
        {
            return panel.FontSize / panel.scaleLevel;
        }

        /// <summary>
        /// Uses the same rule as GetFontSize, so ShapeThickness 2 at scaleLevel 4 gives 0.5.
        /// </summary>
        public static double GetStokeThickness(DesignPanel panel)
        {
            return panel.ShapeThickness / panel.scaleLevel;
        }

        /// <summary>
        /// Only direct children are visited, and only Line, TextBlock and Path elements get new
        /// sizes; any other element keeps its values.
        /// </summary>
        public static void Scaling(DesignPanel panel, Canvas canvas)
        {
            foreach (object obj in canvas.Children)
            {
                if (obj is Line lineElement)
                {
                    lineElement.StrokeThickness = GetStokeThickness(panel);
                }
                if (obj is TextBlock textBlockElement)
                {
                    textBlockElement.FontSize = GetFontSize(panel);
                }
                if (obj is Path pathElement)
                {
                    pathElement.StrokeThickness = GetStokeThickness(panel);
                }
            }
        }

        /// <summary>
        /// 最大最小值限制
        /// </summary>
        /// <param name="thumb"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Point GetLimitPoint(ResizingAdorner adorner, Thumb thumb, Point point)
        {
            // Each axis is clamped to the range from the thumb's size up to the canvas size minus
            // the thumb's size. With a 10-wide thumb on a 200-wide canvas, X is kept between 10
            // and 190.
            Canvas canvas = adorner.GetBodyCanvas();
            double halfThumbWidth = thumb.Width;
            double halfThumbHeight = thumb.Height;
            double maxX = canvas.ActualWidth - thumb.Width;
            double maxY = canvas.ActualHeight - thumb.Height;

            if (point.X < halfThumbWidth) { point.X = halfThumbWidth; }
            if (point.Y < halfThumbHeight) { point.Y = halfThumbHeight; }
            if (point.X > maxX) { point.X = maxX; }
            if (point.Y > maxY) { point.Y = maxY; }

            return point;
        }

        /// <summary>
        /// Returns the tuple (minX, minY, maxX, maxY). An empty list leaves the starting values, so
        /// minX and minY come back as double.MaxValue and maxX and maxY as double.MinValue.
        /// </summary>
        public static Tuple<double, double, double, double> GetShapeRange(List<Point> pointList)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (Point point in pointList)
            {
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }

            return Tuple.Create(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Moves distance units from startPoint toward endPoint. Start (0,0), end (0,40) and
        /// distance 30 give (0,30). Because the direction is normalized, the result does not depend
        /// on how far away endPoint is.
        /// </summary>
        public static Point GetPointAtDistance(Point startPoint, Point endPoint, double distance)
        {
            Vector vector = new Vector(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
            vector.Normalize();
            Vector translation = vector * distance;
            Point resultPoint = new Point(startPoint.X + translation.X, startPoint.Y + translation.Y);
            return resultPoint;
        }

        /// <summary>
        /// Returns the Euclidean distance between p1 and p2, so (0,0) to (3,4) gives 5.
        /// </summary>
        public static double GetLength(Point p1, Point p2)
        {
            Vector v1 = new Vector(p2.X - p1.X, p2.Y - p1.Y);
            Vector v2 = new Vector(-v1.Y, v1.X);
            v2.Normalize();
            return v1.Length;
        }

        /// <summary>
        /// Turns a pixel segment into a measured length. Each axis delta is scaled by the panel's
        /// WidthRatio or HeightRatio and by the camera's pixel scale, then the two are combined
        /// with Pythagoras.
        /// </summary>
        public static double GetMeasureLength(DesignPanel panel, Point p1, Point p2)
        {
            double scaleX = 1.0, scaleY = 1.0;
            // Unless CameraID is empty, the calibration manager fills scaleX and scaleY for that
            // camera; otherwise both stay 1.0. For example, deltas of 3 and 4 with every ratio and
            // scale at 1 give 5.
            if (panel.CameraID != "")
            {
                SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_pixel_scale(panel.CameraID, 0, ref scaleX, ref scaleY);
            }
            double deltaWidthValue = Math.Abs((p2.X - p1.X) * panel.WidthRatio * scaleX);
            double deltaHeightValue = Math.Abs((p2.Y - p1.Y) * panel.HeightRatio * scaleY);

            double distance = Math.Sqrt(Math.Pow(deltaWidthValue, 2) + Math.Pow(deltaHeightValue, 2));
            return distance;
        }

        /// <summary>
        /// Reflects A through B, so B becomes the midpoint: A (1,2) and B (3,3) give (5,4).
        /// </summary>
        public static Point GetMirroredPoint(Point A, Point B)
        {
            return new Point(2 * B.X - A.X, 2 * B.Y - A.Y);
        }

        public static Vector GetVector(Point A, Point B)
        {
            return new Vector(B.X - A.X, B.Y - A.Y);
        }

        public static double GetMagnitude(Vector vector)
        {
            return Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        public static double GetDotProduct(Vector vector1, Vector vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y;
        }

        /// <summary>
        /// Projects BC onto the direction of AB using the factor dot(AB,BC)/|AB|². AB (4,0) and BC
        /// (2,3) give a factor of 0.5 and the vector (2,0). A zero-length AB makes the factor 0/0,
        /// so both components come out NaN.
        /// </summary>
        public static Vector GetProjectionVector(Vector AB, Vector BC)
        {
            double cosAngle = GetDotProduct(AB, BC) / (GetMagnitude(AB) * GetMagnitude(AB));
            return new Vector(cosAngle * AB.X, cosAngle * AB.Y);
        }

        /// <summary>
        /// Adds the projection of BC onto AB to B. This gives the point on the line through B along
        /// AB that is nearest to B+BC.
        /// </summary>
        public static Point GetProjectionPoint(Point B, Vector AB, Vector BC)
        {
            Vector projectionVector = GetProjectionVector(AB, BC);
            return new Point(B.X + projectionVector.X, B.Y + projectionVector.Y);
        }

        /// <summary>
        /// Works like the vector overload but builds AB and BC from the three points. A (0,0), B
        /// (4,0) and C (6,3) give (6,0).
        /// </summary>
        public static Point GetProjectionPoint(Point A, Point B, Point C)
        {
            Vector AB = GetVector(A, B);
            Vector BC = GetVector(B, C);
            Vector projectionVector = GetProjectionVector(AB, BC);
            return new Point(B.X + projectionVector.X, B.Y + projectionVector.Y);
        }
    }
}

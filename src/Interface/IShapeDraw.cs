/*
 * Defines a drawing surface for canvas shapes that works in real coordinates and converts them to
 * pixels through ToPixel, ToReal and the two distance conversions. Most draw methods take no color
 * or thickness. A caller first sets color, line thickness, dot size and dash mode with the style
 * setters, then issues draw calls. The hotspot, text, border and dashed or non-dashed rectangle
 * methods carry their own int color instead. Calls such as DrawShapes and DrawHatch take framework
 * shape objects, while the overloads beside them accept raw floats or point arrays.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas.Interface
{
    public interface IShapeDraw
    {
        /// <summary>
        /// Width and Height are ints, the same type UpdateUnitRatio takes, while the clipping
        /// rectangle edges are floats.
        /// </summary>
        int Width { get; }
        int Height { get; }

        float ClippingRectangleTop { get; }
        float ClippingRectangleBottom { get; }
        float ClippingRectangleLeft { get; }
        void UpdateUnitRatio(int width, int height);
        float ClippingRectangleRight { get; }

        void DrawDot(float x, float y);
        /// <summary>
        /// This is the counterpart of DrawDot that leaves out the current style, while
        /// ChangeDotSize takes its size in pixels rather than real units.
        /// </summary>
        void DrawDotWithoutStyle(float x, float y);
        void ChangeDotSize(float dotSizeInPixels);
        void DrawDot(GsiDot dot);
        /// <summary>
        /// The thickness parameter defaults to 2, so callers that pass only the four midpoints get
        /// that width.
        /// </summary>
        void DrawCenterLine(GsiPoint leftmid, GsiPoint rigMid, GsiPoint topmid, GsiPoint bottommid, float thinkness = 2);
        void DrawCircle(float centerX, float centerY, float radius);
        void DrawEllipticalArc(float centerX, float centerY, float majorLength, float ratioMinorMajor, float axisAngle, float startAngle, float sweepAngle);
        void DrawEllipticalArc(GsiEllipticalArc ellipticalArc);
        void DrawVideoFrame(int videoSourceId, VideoFrameData frameData, GsiPoint lowerLeftCorner, GsiPoint upperRightCorner);

        void DrawHatch(GsiHatch hatch);

        void DrawImage(GsiImage image);
        void DrawImage(Bitmap bitmap, float x, float y);

        void DrawLine(float x1, float y1, float x2, float y2);
        void DrawLine(GsiPoint startPoint, GsiPoint endPoint);
        void DrawLine(GsiLine line);

        void DrawPath(GsiPath path);

        /// <summary>
        /// The x and y arrays are parallel, with one entry of each per vertex, and closed tells
        /// whether the last vertex is joined back to the first.
        /// </summary>
        void DrawPolyline(float[] x, float[] y, bool closed);
        void DrawPolyline(GsiPolyline polyline);
        void DrawPolyline(GsiPoint[] vertices, bool closed);
        void DrawPolyline(bool closed, params GsiPoint[] vertices);
        void DrawPolyline(bool closed, params float[] vertices);
        void DrawBezierPath(GsiBezierPath bezierPath);
        void DrawBezier(GsiPoint controlPoint1, GsiPoint controlPoint2, GsiPoint controlPoint3, GsiPoint controlPoint4);
        void DrawBezier(GsiPoint[] controlPointArray);

        void DrawRectangle(GsiRectangle rect);
        void DrawRectangle(GsiPoint lowerLeftPoint, GsiPoint upperRightPoint);
        void DrawRectangle(float minX, float minY, float maxX, float maxY);

        void DrawShapes(IEnumerable<GsiShape> shapeList);
        void DrawShapes(GsiShape shape);
        void DrawShapesWithShapeColors(IEnumerable<GsiShape> shapeList);
        void DrawShapesWithShapeColors(GsiShape shape);

        /// <summary>
        /// Font, position, height, angle and int color all arrive in this one call rather than from
        /// the style setters.
        /// </summary>
        void DrawText(string fontFaceName, FontStyle fontStyle, float x, float y, float height, float angle, string text, int color);

        void DrawBorder(Control control, int color);
        void DrawDashedRectangle(float minX, float minY, float maxX, float maxY, int borderColor, int backgroundColor);
        void DrawNonDashedRectangle(float minX, float minY, float maxX, float maxY, int borderColor, int backgroundColor);

        /// <summary>
        /// Hotspot sizes are given as a real size, unlike ChangeDotSize, which takes pixels.
        /// </summary>
        void DrawEditableHotspot(float x, float y, float hotspotRealSize, int color);
        void DrawEditableHotspot(GsiPoint point, float hotspotRealSize, int color);
        void DrawHotspotArrow(GsiPoint point, float direction, float hotspotRealSize, int color);
        void DrawHotspotArrow(float x, float y, float direction, float hotspotRealSize, int color);


        void DrawNonEditableHotspot(float x, float y, float hotspotRealSize, int color);

        void FillRectangle(float minX, float minY, float maxX, float maxY);
        void FillPolygon(float[] x, float[] y);
        void FillPolygon(GsiPolyline polyline);
        void FillPolygon(params GsiPoint[] vertices);
        /// <summary>
        /// Each array in the collection is one contour, so several outlines can be filled together
        /// in one call.
        /// </summary>
        void FillRegion(IEnumerable<GsiPoint[]> contourCollection);

        // Set up drawing style
        void SetDrawingColor(int drawingColor);

        /// <summary>
        /// These setters hold style between calls, so any draw call that follows uses whatever
        /// thickness and dash mode were set last.
        /// </summary>
        void SetLineThickness(float thickness);
        void EnableDashMode();
        void DisableDashMode();

        GsiPoint ToPixel(float realX, float realY);
        GsiPoint ToReal(float pixelX, float pixelY);

        float DistanceToPixel(float realDistance);
        float DistanceToReal(float pixelDistance);
        /// <summary>
        /// A System.Drawing.Drawing2D Matrix travels with the points, so one transform can apply to
        /// the whole collection in a single call.
        /// </summary>
        void DrawPoints(IEnumerable<GsiPoint> pointCollection, Matrix matrix);
    }
}

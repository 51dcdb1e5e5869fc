/*
 * Tracks a circle being drawn with the mouse. MouseDown anchors the center at the press point and
 * clears the size, and MouseMove sets the radius from the drag distance. SetReportItem then scales
 * the result onto a CircleRegion in panel pixel units. Each property setter raises change
 * notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class CircleShapeModel : ShapeModel
    {
        private double _shapePosX;
        private double _shapePosY;
        private Point _centPoint;
        private double _width;
        private double _height;

        public double ShapePosX
        {
            get { return _shapePosX; }
            set
            {
                _shapePosX = value;
                RaisePropertyChanged("ShapePosX");
            }
        }

        public double ShapePosY
        {
            get { return _shapePosY; }
            set
            {
                _shapePosY = value;
                Console.WriteLine("Shape pos:" + value);
                RaisePropertyChanged("ShapePosY");
            }
        }

        public Point CenterPoint
        {
            get { return _centPoint; }
            set
            {
                _centPoint = value;
                RaisePropertyChanged("CenterPoint");
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public override void MouseDown(Point pt)
        {
            ShapePosX = pt.X;
            ShapePosY = pt.Y;
            CenterPoint = new Point(ShapePosX, ShapePosY);
            Width = 0;
            Height = 0;
        }

        public override void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas)
        {
            // The radius is the distance from the press point to the pointer, and Width and Height
            // both store this radius, not a diameter. A new radius is accepted only if the whole
            // circle stays inside the canvas; otherwise the last fitting size stays. Example:
            // press (100,100) and pointer (130,140) give radius 50, which is kept on a 200 by 200
            // canvas because 50 to 150 fits both ways.
            var radius = Math.Sqrt(Math.Pow(point.X - ShapePosX, 2) + Math.Pow(point.Y - ShapePosY, 2));

            if (!(ShapePosX - radius < 0) &&
               !(ShapePosY - radius < 0) &&
               !(ShapePosX + radius > drawingCanvas.ActualWidth) &&
                ShapePosY + radius <= drawingCanvas.ActualHeight)
                Width = Height = radius;
        }

        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            var region = (CircleRegion)reportControl;
            
            // The center is scaled per axis, but the radius is scaled by WidthRatio only.
            region.CenterPoint = new Point(ShapePosX * panel.WidthRatio, ShapePosY * panel.HeightRatio);
            region.Radius = Width * panel.WidthRatio;
        }
    }
}

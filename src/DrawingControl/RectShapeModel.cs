/*
 * Tracks a rectangle being dragged out on a canvas as a top-left position and a size, each raising
 * a change notification for binding. MouseDown places a zero-sized rectangle at the press point.
 * MouseMove resizes it from the drag start to the pointer. SetReportItem converts a start and an
 * end point into a RectRegion centre and size in image pixels. Positions here are in canvas units;
 * only SetReportItem multiplies by the panel ratios.
 */
using System;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class RectShapeModel : ShapeModel
    {
        public RectShapeModel()
        {

        }
        #region bindingproperties
        private double _width;
        private double _height;
        private double _shapePosX;
        private double _shapePosY;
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
                RaisePropertyChanged("ShapePosY");
            }
        }
        #endregion
        #region overrridemethods

        /// <summary>
        /// Width and Height are reset, so a new drag never starts from the previous rectangle's
        /// size.
        /// </summary>
        public override void MouseDown(Point pt)
        {
            ShapePosX = pt.X;
            ShapePosY = pt.Y;
            Width = 0;
            Height = 0;
        }

        public override void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas)
        {
            // A pointer outside the canvas bounds leaves the rectangle as it was at the last
            // in-bounds move. Edges exactly at 0 or at ActualWidth/ActualHeight still count as
            // inside: on a 400-wide canvas, x=400 updates the rectangle but x=401 does not.
            if (point.X < 0 || point.X > drawingCanvas.ActualWidth ||
                point.Y < 0 || point.Y > drawingCanvas.ActualHeight)
                return;
            // The corner is the smaller of the start and current point, so the sizes stay
            // non-negative when dragging left or up.
            ShapePosX = Math.Min(itemStartPoint.X, point.X);
            ShapePosY = Math.Min(itemStartPoint.Y, point.Y);
            Width = Math.Abs(point.X - itemStartPoint.X);
            Height = Math.Abs(point.Y - itemStartPoint.Y);
        }

        /// <summary>
        /// reportControl must be a RectRegion. The centre is the midpoint in image pixels and the
        /// sizes are non-negative. For example, start (50,60), end (10,20) and ratios 2 give centre
        /// (60,80) and width 80.
        /// </summary>
        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            var rBase = reportControl as RectRegion;
            rBase.CenterPoint = new Point((start.X + end.X) / 2 * panel.WidthRatio, (start.Y + end.Y) / 2 * panel.HeightRatio);
            rBase.Width = Math.Abs(end.X - start.X) * panel.WidthRatio;
            rBase.Height = Math.Abs(end.Y - start.Y) * panel.HeightRatio;
        }
        #endregion
    }
}

/*
 * Holds the two endpoints of a line being drawn and raises a change notification on every
 * coordinate set, even when the value is unchanged. Mouse input shapes those endpoints: MouseDown
 * starts a zero-length line at the press point, MouseMove stretches it from the drag start, and
 * SetReportItem writes scaled endpoints into a LineRegion.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Windows;
using System.Windows.Controls;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class LineShapeModel : ShapeModel
    {
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        public double X1
        {
            get { return _x1; }
            set
            {
                _x1 = value;
                RaisePropertyChanged("X1");
            }
        }
        public double Y1
        {
            get { return _y1; }
            set
            {
                _y1 = value;
                RaisePropertyChanged("Y1");
            }
        }
        public double X2
        {
            get { return _x2; }
            set
            {
                _x2 = value;
                RaisePropertyChanged("X2");
            }
        }
        public double Y2
        {
            get { return _y2; }
            set
            {
                _y2 = value;
                RaisePropertyChanged("Y2");
            }
        }


        public LineShapeModel()
        {
        }

        public LineShapeModel(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public override void MouseDown(Point pt)
        {
            X1 = pt.X;
            Y1 = pt.Y;
            X2 = X1;
            Y2 = Y1;
        }


        public override void MouseMove(Point point,Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas, DesignPanel panel)
        {
            X1 = itemStartPoint.X;
            Y1 = itemStartPoint.Y;
            // While the panel's selection key is held, the line snaps to the axis with the larger
            // displacement: from (10,10) to (50,20) the X gap of 40 beats 10, so the end becomes
            // (50,10). Equal gaps snap to vertical. point is a struct copy, so only the local
            // value changes.
            if (panel.isSelectionkeypressed)
            {
                if (Math.Abs(point.X - X1) > Math.Abs(point.Y - Y1))
                {
                    point.Y = Y1;
                }
                else
                {
                    point.X = X1;
                }
            }
            X2 = point.X;
            Y2 = point.Y;
        }

        public override void SetReportItem(DesignPanel panel,RegionBase reportControl, Point start, Point end)
        {
            // The model's own fields are ignored here; the passed design points are scaled by the
            // panel ratios instead. With WidthRatio 2 and HeightRatio 3, start (10,5) becomes P0
            // (20,15). reportControl must be a LineRegion.
            LineRegion region = reportControl as LineRegion;
            region.P0 = new Point(start.X * panel.WidthRatio, start.Y * panel.HeightRatio);
            region.P1 = new Point(end.X * panel.WidthRatio, end.Y * panel.HeightRatio);
        }
    }
}

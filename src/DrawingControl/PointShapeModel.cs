/*
 * Records a point item's centre when the mouse goes down, then writes it into a PointRegion scaled
 * to pixel space.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class PointShapeModel : ShapeModel
    {
        private System.Windows.Point _centPoint;
        public System.Windows.Point CenterPoint
        {
            get { return _centPoint; }
            set
            {
                _centPoint = value;
                RaisePropertyChanged("CenterPoint");
            }
        }

        public override void MouseDown(System.Windows.Point pt)
        {
            this.CenterPoint = new System.Windows.Point(pt.X, pt.Y);
        }

        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            PointRegion region = reportControl as PointRegion;
            // start and end are ignored here. The centre is scaled per axis, and the radius is a
            // fixed 3 design units scaled by WidthRatio, for example 6 at ratio 2.
            region.CenterPoint = new System.Windows.Point(CenterPoint.X * panel.WidthRatio, CenterPoint.Y * panel.HeightRatio);
            region.Radius = 3 * panel.WidthRatio;
        }

        public PointShapeModel()
        {
        }
    }
}

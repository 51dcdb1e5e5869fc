/*
 * Shows a polygon item in the designer as a Polygon inside a Canvas; its vertices are kept
 * relative to the control's top-left, while Canvas.Left and Canvas.Top place the control. A
 * PolygonRegion supplies the vertex list as LineShapeModel items, using X1 and Y1 of each as a
 * vertex, and holds the pixel offset X1/Y1 that the position setters keep in step. Rotation and
 * uniform scale are applied about the control's centre through RenderTransform. GetPolygonPoints
 * maps the vertices through the same transforms back to image pixels or design units, and
 * assigning LineCollection rebuilds the vertices from the region.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 用于在设计器中绘制多边形
    /// </summary>
    public class PolygonControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the stroke thickness chosen at construction. Scale divides it by the scale so
        /// the drawn stroke keeps its width after the scale transform enlarges it: 2 at scale 4
        /// gives 0.5, which is shown as 2.
        /// </summary>
        private double prevStroke;
        private bool isItemSelected = false;
        private bool isFocusedItem = false;
        /// <summary>
        /// The scale stays 0 until Scale is first set.
        /// </summary>
        private double scale;

        private ObservableCollection<LineShapeModel> _lineCollection;

        /// <summary>
        /// 用于呈现显示的内部多边形控件对象
        /// </summary>
        public Polygon InnerLine { get; set; }

        public string ItemName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        /// <summary>
        /// 获取或设置控件的高度
        /// </summary>
        public double ItemHeight
        {
            get
            {
                return this.InnerLine.Height;
            }
            set
            {
                // The polygon and the Canvas get the same height, so the layout size, whose centre
                // anchors the transforms, follows it. The region's Height receives this design
                // value as given.
                this.InnerLine.Height = value;
                this.Height = value;
                this.PixHeight = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    PolygonRegion region = Shape.Region as PolygonRegion;
                    region.Height=value;
                }
                OnPropertyChanged("ItemHeight");
            }
        }

        /// <summary>
        /// 获取或设置控件的宽度
        /// </summary>
        public double ItemWidth
        {
            get
            {
                return InnerLine.Width;
            }
            set
            {
                this.InnerLine.Width = value;
                this.Width = value;
                this.PixWidth = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    PolygonRegion region = Shape.Region as PolygonRegion;
                    region.Width=value;
                }
                OnPropertyChanged("ItemWidth");
            }
        }

        /// <summary>
        /// 获取或设置距离容器的top
        /// </summary>
        public double ItemTop
        {
            get
            {

                return Canvas.GetTop(this);
            }
            set
            {
                Canvas.SetTop(this, value);
                this.PixTop = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    PolygonRegion region = Shape.Region as PolygonRegion;
                    // The region's Y1 is given the pixel top, as GetPolygonPoints adds
                    // Region.Y1 to image-pixel values.
                    region.Y1 = this.PixTop;
                }
                OnPropertyChanged("ItemTop");
            }
        }

        /// <summary>
        /// 获取或设置距离容器左边的left
        /// </summary>
        public double ItemLeft
        {
            get
            {
                return Canvas.GetLeft(this);
            }
            set
            {
                Canvas.SetLeft(this, value);
                this.PixLeft = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    PolygonRegion region = Shape.Region as PolygonRegion;
                    // As with Y1, the region's X1 holds the pixel left, which the vertex
                    // conversions divide back by WidthRatio.
                    region.X1 = this.PixLeft;
                }
                OnPropertyChanged("ItemLeft");
            }
        }

        public System.Windows.Point CenterPoint
        {
            // This is the centre of the design-space bounding box; for left 10, width 20, top 0
            // and height 10 it is (20,5).
            get { return new Point(ItemLeft + ItemWidth / 2, ItemTop + ItemHeight / 2); }
        }

        public PrimShape Shape { get; set; }

        public bool IsItemSelected
        {
            get
            {
                return isItemSelected;
            }
            set
            {
                if (isItemSelected != value)
                {
                    isItemSelected = value;
                    this.RaiseReportItemSelectedEvent(new SelectedItemEventArgs() { IsSelected = value });
                    this.OnPropertyChanged("IsItemSelected");
                }
            }
        }

        public bool IsFocusedItem
        {
            get
            {
                return isFocusedItem;
            }
            set
            {
                // The stroke is reset on every set, even when the flag is unchanged: blue while
                // focused, the panel's FillColor otherwise. No change event is raised.
                if (value)
                {
                    this.InnerLine.Stroke = Brushes.Blue;
                }
                else
                {
                    this.InnerLine.Stroke = Panel.FillColor;
                }
                if (isFocusedItem != value)
                {
                    isFocusedItem = value;
                }
            }
        }

        public DrawingReportItem ItemType { get { return DrawingReportItem.Polygon; } }

        public DesignPanel Panel { get; set; }

        System.Windows.Controls.Canvas IReportItemControl.Parent { get; set; }

        public double PixTop { get; set; }

        public double PixLeft { get; set; }

        public double PixHeight { get; set; }

        public double PixWidth { get; set; }

        /// <summary>
        /// 控件的旋转角度
        /// </summary>
        public double Angle
        {
            get => rotateTransform.Angle;
            set => rotateTransform.Angle = value;
        }

        /// <summary>
        /// 控件的缩放比例
        /// </summary>
        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                // A negative value falls back to 1. X and Y scales are always set equal, which
                // keeps the scale uniform.
                if (value < 0)
                {
                    scale = 1;
                }
                else
                {
                    scale = value;
                }
                InnerLine.StrokeThickness = prevStroke / scale;
                scaleTransform.ScaleX = scale;
                scaleTransform.ScaleY = scale;
            }
        }

        public Brush BrushBorder
        {
            get { return this.InnerLine.Stroke; }
            set { this.InnerLine.Stroke = value; }
        }

        public int ID { get; set; }

        public double BorderThickness
        {
            get { return this.InnerLine.StrokeThickness; }
            set { this.InnerLine.StrokeThickness = value; }
        }

        public event ReportItemSelectedEvent ReportItemSelected;
        public event ReportItemControlSizeHandler ReportItemSizeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<LineShapeModel> LineCollection
        {
            get { return _lineCollection; }
            set
            {
                _lineCollection = value;
                OnPropertyChanged("LineCollection");
            }
        }

        public PolygonRegion Region { get; set; }
        /// <summary>
        /// These are the live transforms used for rendering; GetPolygonPoints works on clones of
        /// them.
        /// </summary>
        RotateTransform rotateTransform = new RotateTransform();
        ScaleTransform scaleTransform = new ScaleTransform();
        TransformGroup transformGroup = new TransformGroup();

        /// <summary>
        /// 构造函数
        /// </summary>
        public PolygonControl(DesignPanel panel)
        {
            this.Panel = panel;
            Canvas.SetTop(this, 0d);
            Canvas.SetLeft(this, 0d);
            this.InnerLine = new Polygon();
            this.InnerLine.Stroke = panel.FillColor;
            // ComputeHelper supplies the initial stroke, which is saved in prevStroke as the base
            // for Scale.
            InnerLine.StrokeThickness = ComputeHelper.GetStokeThickness(panel);
            prevStroke = InnerLine.StrokeThickness;
            this.InnerLine.Fill = panel.FillColor;
            this.Children.Add(InnerLine);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            scaleTransform.ScaleX=1;
            scaleTransform.ScaleY=1;
            this.rotateTransform.Angle = this.Angle;
            // Rotation is added before scale, both about the centre via RenderTransformOrigin.
            // Because the scale is uniform and shares the centre, this order gives the same result
            // as the reverse order used in GetPolygonPoints.
            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(scaleTransform);
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = transformGroup;
        }
        public PolygonControl(DesignPanel panel,PolygonRegion region)
        {
            this.Region = region;
            this.Panel = panel;
            // LineCollection is assigned before the PropertyChanged handler is subscribed at the
            // end, so this first assignment does not redraw and the loop below builds the vertices
            // itself.
            LineCollection = region.LineCollection;
            Canvas.SetTop(this, 0d);
            Canvas.SetLeft(this, 0d);
            this.InnerLine = new Polygon();
            ObservableCollection<Point> points = new ObservableCollection<Point>();
            foreach (var item in LineCollection)
            {
                // Each vertex is the item's design coordinate minus the region's pixel offset
                // converted to design units: with WidthRatio 2, region X1 40 and item X1 30, x is
                // 30 - 20 = 10.
                double x = item.X1 - region.X1 / panel.WidthRatio;
                double y = item.Y1 - region.Y1 / panel.HeightRatio;
                points.Add(new Point(x, y));
            }
            InnerLine.Points = new PointCollection(points);

            this.InnerLine.Stroke = panel.FillColor;
            // Unlike the first constructor, no Fill is set, so this polygon shows as an outline.
            InnerLine.StrokeThickness = ComputeHelper.GetStokeThickness(panel);
            prevStroke = InnerLine.StrokeThickness;
            this.Children.Add(InnerLine);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            scaleTransform.ScaleX = 1;
            scaleTransform.ScaleY = 1;
            this.rotateTransform.Angle = this.Angle;
            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(scaleTransform);
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = transformGroup;

            // The control subscribes to its own PropertyChanged so that later LineCollection
            // assignments rebuild the vertices.
            PropertyChanged += PolygonControl_PropertyChanged;
        }

        public PointCollection GetPolygonPoints(bool baseOnImg = true)
        {
            PointCollection polygonPoints = new PointCollection();
            // Clones are used so the rendering transforms keep their settings. The clones take
            // explicit centres at half the actual size, because Transform does not use
            // RenderTransformOrigin. ActualWidth and ActualHeight come from layout, so results
            // match the screen only after the control has been arranged.
            var cloned_scaleTransform = scaleTransform.Clone();
            cloned_scaleTransform.CenterX = ActualWidth / 2;
            cloned_scaleTransform.CenterY = ActualHeight / 2;
            var cloned_rotateTransform = rotateTransform.Clone();
            cloned_rotateTransform.CenterX = ActualWidth / 2;
            cloned_rotateTransform.CenterY = ActualHeight / 2;
            var transformGroup1 = new TransformGroup();
            transformGroup1.Children.Add(cloned_scaleTransform);
            transformGroup1.Children.Add(cloned_rotateTransform);
            // Region must be set, which happens only in the region-based constructor or by a later
            // assignment.
            foreach(Point point in InnerLine.Points)
            {
                var real_point = transformGroup1.Transform(point);
                if (baseOnImg)
                {
                    // For image pixels, the transformed local point is multiplied by the ratios
                    // and the region's pixel offset is added. With ratios 2 and 3, offset (40,30)
                    // and local (10,5), the result is (60,45); with baseOnImg false it is in
                    // design units, (10 + 20, 5 + 10) = (30,15).
                    polygonPoints.Add(new Point(real_point.X * Panel.WidthRatio + Region.X1, real_point.Y * Panel.HeightRatio + Region.Y1));
                }
                else
                {
                    polygonPoints.Add(new Point(real_point.X + Region.X1 / Panel.WidthRatio, real_point.Y + Region.Y1 / Panel.HeightRatio));
                }

            }

            return polygonPoints;
        }

        private void PolygonControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LineCollection changes are handled: the vertices are rebuilt from
            // Region.LineCollection with the same offset rule as the constructor. Without a
            // region, nothing is redrawn.
            if (sender!=null && e.PropertyName== "LineCollection")
            {
                if(Region != null)
                {
                    ObservableCollection<Point> points = new ObservableCollection<Point>();
                    foreach (var item in Region.LineCollection)
                    {
                        double x = item.X1 - Region.X1 / Panel.WidthRatio;
                        double y = item.Y1 - Region.Y1 / Panel.HeightRatio;
                        points.Add(new Point(x, y));
                    }
                    InnerLine.Points = new PointCollection(points);

                }               
            }
        }

        public void RaiseReportItemSizeChangedEvent()
        {
            if (this.ReportItemSizeChanged != null)
            {
                ReportItemSizeChanged(this, new EventArgs());
            }
        }

        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (ReportItemSelected != null)
            {
                ReportItemSelected(this, selectedObjectArg);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate.
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool Contain(Point pt)
        {

            // This hit-tests a ring around the bounding-box centre with radius half of ItemHeight,
            // within DesignPanel.SelectedControlRange, not the polygon's edges. With top-left
            // (0,0), size 20 by 20 and range 2, the point (10,1) is 9 from the centre (10,10), 1
            // off the radius, so it hits.
            double x = ItemLeft + ItemWidth / 2;
            double y = ItemTop + ItemHeight / 2;
            double r = ItemHeight / 2;
            double temp = Math.Sqrt(Math.Pow(pt.X - x, 2) + Math.Pow(pt.Y - y, 2));
            return Math.Abs(r - temp) < DesignPanel.SelectedControlRange;
        }

        internal void NewPoints(ObservableCollection<LineShapeModel> lineCollection)
        {
            // Each item's X1 and Y1 are copied unchanged, without the region offset subtraction
            // used elsewhere, so the caller must pass coordinates already relative to the control.
            ObservableCollection<Point> points = new ObservableCollection<Point>();
            foreach(var p in lineCollection)
            {
                points.Add(new Point(p.X1, p.Y1));
            }
            InnerLine.Points = new PointCollection(points);
        }
    }
}

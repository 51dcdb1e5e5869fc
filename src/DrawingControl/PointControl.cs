/*
 * Shows a point item in the designer as a filled Ellipse inside a Canvas placed through
 * Canvas.Left and Canvas.Top. Each position or size setter updates the ellipse or the attached
 * position, recomputes the pixel cache from the panel ratios, and rebuilds the attached
 * PointRegion's centre and radius. Selection changes raise ReportItemSelected and then
 * PropertyChanged. Contain tests whether a design point lies close to the circle's outline.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class PointControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        private bool isFocusedItem = false;
        private bool isItemSelected = false;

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
                // The ellipse and the hosting Canvas get the same height, so the Canvas bounds
                // match the drawn circle.
                this.InnerLine.Height = value;
                this.Height = value;
                this.PixHeight = value * Panel.HeightRatio;
                // The region centre is the middle of the pixel box and its radius is half the
                // pixel width, so PixLeft 20 and PixWidth 6 give centre X 23 and radius 3; height
                // plays no part in the radius. Shape.Region must be a PointRegion.
                if (Shape != null)
                {
                    PointRegion region = Shape.Region as PointRegion;
                    region.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    region.Radius = PixWidth / 2;
                }
            }
        }

        /// <summary>
        /// 获取或设置控件的宽度
        /// </summary>
        public double ItemWidth
        {
            get
            {
                return this.InnerLine.Width;
            }
            set
            {
                this.InnerLine.Width = value;
                this.Width = value;
                this.PixWidth = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    PointRegion region = Shape.Region as PointRegion;
                    region.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    region.Radius = PixWidth / 2;
                }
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
                // The position setters reuse the current PixWidth and PixHeight, so the region is
                // right only once the size has been set as well.
                this.PixTop = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    PointRegion region = Shape.Region as PointRegion;
                    region.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    region.Radius = PixWidth / 2;
                }
            }
        }

        /// <summary>
        /// 获取或设置距离容器左边的left
        /// </summary>
        public double ItemLeft
        {
            get
            {
                // This reads the attached Canvas.Left value and falls back to 0 when the stored
                // value is not a double.
                return this.GetValue(Canvas.LeftProperty) is double ? (double)Convert.ChangeType(this.GetValue(Canvas.LeftProperty), typeof(double)) : 0;
            }
            set
            {
                Canvas.SetLeft(this, value);
                this.PixLeft = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    PointRegion region = Shape.Region as PointRegion;
                    region.CenterPoint = new Point(PixLeft + PixWidth / 2, PixTop + PixHeight / 2);
                    region.Radius = PixWidth / 2;
                }

            }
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
                // The flag is raised only on a real change, with the selection event before
                // PropertyChanged. The event args carry IsSelected only.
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
                // The flag is stored only; unlike the selection flag, no event is raised.
                if (isFocusedItem != value)
                {
                    isFocusedItem = value;
                }
            }
        }

        public DrawingReportItem ItemType { get { return DrawingReportItem.Point; } }

        public DesignPanel Panel { get; set; }

        System.Windows.Controls.Canvas IReportItemControl.Parent { get; set; }


        public double PixTop { get; set; }

        public double PixLeft { get; set; }

        public double PixHeight { get; set; }

        public double PixWidth { get; set; }

        /// <summary>
        /// 控件的旋转角度
        /// </summary>
        public double Angle { get; set; }

        public Brush BrushBorder
        {
            get { return this.InnerLine.Stroke; }
            set { this.InnerLine.Stroke = value; }
        }

        /// <summary>
        /// 内部用于渲染显示报表内容的控件对象
        /// </summary>
        public Ellipse InnerLine { get; set; }

        public int ID { get; set; }

        public double BorderThickness
        {
            get => this.InnerLine.StrokeThickness;
            set => this.InnerLine.StrokeThickness = value;
        }

        public event ReportItemSelectedEvent ReportItemSelected;
        public event ReportItemControlSizeHandler ReportItemSizeChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public PointControl(DesignPanel panel)
        {
            this.Panel = panel;
            // The control starts at the parent's origin, and ItemTop and ItemLeft later move it
            // through the attached properties.
            Canvas.SetTop(this, 0d);
            Canvas.SetLeft(this, 0d);
            this.InnerLine = new Ellipse();
            // Stroke and fill share the panel's FillColor, so the point is drawn solid. The stroke
            // uses ShapeThickness as it is, with no division by scaleLevel.
            this.InnerLine.Stroke = panel.FillColor;
            this.InnerLine.Fill = panel.FillColor;
            this.InnerLine.StrokeThickness = panel.ShapeThickness;
            this.Children.Add(InnerLine);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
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
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool Contain(Point pt)
        {
            // This tests a ring, not a disc: a point hits when its distance from the box centre
            // differs from the radius (half of ItemHeight) by less than 1 design unit. With left
            // and top 10 and size 6, the centre is (13,13) and the radius 3, so (16,13) at
            // distance 3 hits and (13,13) at distance 0 misses.
            double x = ItemLeft + ItemWidth / 2;
            double y = ItemTop + ItemHeight / 2;
            double r = ItemHeight / 2;
            double temp = Math.Sqrt(Math.Pow(pt.X - x, 2) + Math.Pow(pt.Y - y, 2));
            return Math.Abs(r - temp) < 1;
        }
    }
}

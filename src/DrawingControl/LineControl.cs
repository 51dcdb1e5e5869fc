/*
 * Displays a line item in the designer as an ArrowLine inside a Canvas. It keeps three coordinate
 * sets in step: the ArrowLine's X1/Y1/X2/Y2 in design units, the cached Pix values (design value
 * times the DesignPanel ratios), and the LineRegion endpoints of the attached PrimShape in pixels.
 * The position and size setters move the line first, then recompute the pixel cache and the
 * region. Selection changes raise ReportItemSelected before PropertyChanged, and Contain hit-tests
 * a design point against the segment.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 选中报表图形控件时引发的事件参数
    /// </summary>
    public class SelectedItemEventArgs : System.EventArgs
    {
        /// <summary>
        /// 获取或设置，当前选定对象
        /// </summary>
        public object SelectedItem { get; set; }

        /// <summary>
        /// 获取或设置，是否为选择状态，被选中
        /// </summary>
        public bool IsSelected { get; set; }

        public SelectedItemEventArgs()
        { }
    }

    /// <summary>
    /// 用于在设计器中绘制线条
    /// </summary>
    internal class LineControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        private bool isFocusedItem = false;
        private bool isItemSelected = false;

        public string ItemName { get; set; }

        /// <summary>
        /// ItemTop is the start point's Y. Setting it shifts Y2 by the same delta, so the line
        /// moves without changing its height: with Y1 10 and Y2 30, setting 15 gives Y2 35 and Y1
        /// 15, and the height stays 20. Y2 has to be adjusted before Y1 is overwritten, because the
        /// delta is read from the old Y1.
        /// </summary>
        public double ItemTop
        {
            get
            {
                return this.InnerLine.Y1;
            }
            set
            {
                this.InnerLine.Y2 += value - this.InnerLine.Y1;
                this.InnerLine.Y1 = value;
                this.PixTop = value * Panel.HeightRatio;
                // Shape.Region must be a LineRegion. P1 is rebuilt from PixWidth and PixHeight as
                // they were last set through ItemWidth and ItemHeight, so those must be current
                // for the end point to match.
                if (Shape != null)
                {
                    LineRegion region = Shape.Region as LineRegion;
                    region.P0 = new Point(PixLeft, PixTop);
                    region.P1 = new Point(PixLeft + PixWidth, PixTop + PixHeight);
                }
            }
        }

        /// <summary>
        /// This is the horizontal counterpart of ItemTop: X2 is shifted by the same delta before X1
        /// changes, which keeps ItemWidth unchanged.
        /// </summary>
        public double ItemLeft
        {
            get
            {
                return this.InnerLine.X1;
            }
            set
            {
                this.InnerLine.X2 += value - this.InnerLine.X1;
                this.InnerLine.X1 = value;
                this.PixLeft = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    LineRegion region = Shape.Region as LineRegion;
                    region.P0 = new Point(PixLeft, PixTop);
                    region.P1 = new Point(PixLeft + PixWidth, PixTop + PixHeight);
                }
            }
        }

        /// <summary>
        /// The height is signed (Y2 minus Y1), so a line drawn upward has a negative height.
        /// Setting it or ItemWidth moves only the end point, so the start and P0 stay where they
        /// are.
        /// </summary>
        public double ItemHeight
        {
            get
            {
                return this.InnerLine.Y2 - this.InnerLine.Y1;
            }

            set
            {
                this.InnerLine.Y2 = ItemTop + value;
                this.PixHeight = value * Panel.HeightRatio;
                if (Shape != null)
                {
                    LineRegion region = Shape.Region as LineRegion;
                    region.P1 = new Point(PixLeft + PixWidth, PixTop + PixHeight);
                }
            }
        }

        public double ItemWidth
        {
            get
            {
                return this.InnerLine.X2 - this.InnerLine.X1;
            }

            set
            {
                this.InnerLine.X2 = ItemLeft + value;
                this.PixWidth = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    LineRegion region = Shape.Region as LineRegion;
                    region.P1 = new Point(PixLeft + PixWidth, PixTop + PixHeight);
                }
            }
        }

        public DrawingReportItem ItemType { get { return DrawingReportItem.Line; } }


        /// <summary>
        /// 显示线条的控件
        /// </summary>
        public ArrowLine InnerLine { get; set; }

        /// <summary>
        /// 获取或设置线条
        /// </summary>
        public ArrowLine HorizontalLine { get; set; }


        public ArrowLine VerticalLine { get; set; }


        /// <summary>
        /// The selected event is raised only on a real change and before PropertyChanged, so
        /// handlers already see the new flag stored.
        /// </summary>
        public bool IsItemSelected
        {
            get
            {
                return this.isItemSelected;
            }
            set
            {
                if (this.isItemSelected != value)
                {
                    this.isItemSelected = value;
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
                if (isFocusedItem != value)
                {
                    isFocusedItem = value;
                    this.OnPropertyChanged("IsFocusedItem");
                }
            }
        }

        public DesignPanel Panel { get; set; }

        System.Windows.Controls.Canvas IReportItemControl.Parent { get; set; }


        /// <summary>
        /// These hold the pixel-space cache of position and size, each the design value times
        /// Panel.WidthRatio or HeightRatio. Only the Item setters update them.
        /// </summary>
        public double PixTop { get; set; }

        public double PixLeft { get; set; }

        public double PixHeight { get; set; }

        public double PixWidth { get; set; }


        public System.Windows.Media.Brush BrushBorder
        {
            get { return this.InnerLine.Stroke; }
            set { this.InnerLine.Stroke = value; }
        }

        public PrimShape Shape { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// 控件的旋转角度
        /// </summary>
        public double Angle
        {
            get => rotateTransform.Angle;
            set => rotateTransform.Angle = value;
        }

        /// <summary>
        /// The arrow head is set to three times the stroke, so thickness 2 gives ArrowSize 6 and
        /// the head grows with the line.
        /// </summary>
        public double BorderThickness
        {
            get => this.InnerLine.StrokeThickness;
            set
            {
                InnerLine.StrokeThickness = value;
                InnerLine.ArrowSize = value * 3;
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event ReportItemSelectedEvent ReportItemSelected;
        /// <summary>
        /// This backs Angle. The constructor installs it as RenderTransform about the centre, so
        /// changing Angle rotates the whole control.
        /// </summary>
        RotateTransform rotateTransform = new RotateTransform();

        /// <summary>
        /// 构造函数,默认创建箭头
        /// </summary>
        public LineControl(DesignPanel panel)
        {
            this.Panel = panel;
            // The Canvas itself sits at the parent's origin, and the line's place comes only from
            // InnerLine's coordinates. That is why ItemTop and ItemLeft read the line and not
            // Canvas.Top.
            Canvas.SetTop(this, 0d);
            Canvas.SetLeft(this, 0d);
            this.InnerLine = new ArrowLine();
            this.InnerLine.Stroke = panel.FillColor;
            this.InnerLine.StrokeThickness = panel.ShapeThickness / panel.scaleLevel;
            this.Children.Add(InnerLine);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            rotateTransform.Angle = this.Angle;

            this.RenderTransformOrigin = new Point(0.5, 0.5);
            this.RenderTransform = rotateTransform;

            // BorderThickness is assigned again here so that ArrowSize is also derived from the
            // scaled thickness, for example ShapeThickness 2 at scaleLevel 2 gives 1 and an arrow
            // of 3.
            BorderThickness = panel.ShapeThickness / panel.scaleLevel;
        }

        protected void OnPropertyChanged(string name)
        {
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(name));
            }
        }

        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (ReportItemSelected != null)
            {
                ReportItemSelected(this, selectedObjectArg);
            }
        }

        public event ReportItemControlSizeHandler ReportItemSizeChanged;
        public void RaiseReportItemSizeChangedEvent()
        {
            if (this.ReportItemSizeChanged != null)
            {
                ReportItemSizeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// 判断点是否在线段上
        /// </summary>
        private bool GetPointIsInLine(Point pf, Point p1, Point p2, double range)
        {
            // cross is the dot product of the segment vector and the vector from p1 to pf. At or
            // below zero, the projection of pf falls at or before p1 and the point is rejected; a
            // zero-length segment also ends here, because cross is then 0.
            double cross = (p2.X - p1.X) * (pf.X - p1.X) + (p2.Y - p1.Y) * (pf.Y - p1.Y);
            if (cross <= 0)
                return false;

            // d2 is the squared length of the segment. A cross at or above it means the projection
            // lies at or beyond p2, so only points beside the open segment can hit.
            double d2 = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (cross >= d2)
                return false;

            // r is the fraction along the segment and (px, py) the foot of the perpendicular.
            // Example: p1 (0,0), p2 (10,0), pf (5,2) and range 3 give cross 50, d2 100, r 0.5,
            // foot (5,0) and distance 2, so the point hits.
            double r = cross / d2;
            double px = p1.X + (p2.X - p1.X) * r;
            double py = p1.Y + (p2.Y - p1.Y) * r;
            return System.Math.Sqrt((pf.X - px) * (pf.X - px) + (py - pf.Y) * (py - pf.Y)) <= range;
        }

        public bool Contain(Point pt)
        {
            // The test works in design units from the Item values, with the tolerance taken from
            // the static DesignPanel.SelectedControlRange.
            return GetPointIsInLine(pt, new Point(ItemLeft, ItemTop), new Point(ItemLeft + ItemWidth, ItemTop + ItemHeight), DesignPanel.SelectedControlRange);
        }
    }
}

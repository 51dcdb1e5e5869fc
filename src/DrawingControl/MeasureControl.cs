/*
 * Draws a straight measurement as a solid arrowed line, two dashed guide lines along its
 * horizontal and vertical legs, and a text readout of length, width and height. The position and
 * size setters write the shared line endpoints and update the pixel-space Pix values from the
 * panel ratios. They then refresh the readout and, when a Shape is attached, copy the pixel
 * rectangle into its MeasureRegion as P0 and P1. Contain lets the panel hit-test the solid line.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using SemiconductorVisionAlgorithm.SemiCalib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    internal partial class MeasureControl : Canvas, IReportItemControl, INotifyPropertyChanged
    {
        #region Constructor

        public MeasureControl(DesignPanel panel)
        {
            // The panel is kept because the size setters and the readout later read its ratios,
            // camera ID and unit.
            this.Panel = panel;

            Canvas.SetTop(this, 0);
            Canvas.SetLeft(this, 0);

            // The solid line is the measured segment, and ItemLeft, ItemTop, ItemWidth and
            // ItemHeight are all read from its endpoints.
            InnerLine = new ArrowLine();
            InnerLine.Stroke = panel.FillColor;
            InnerLine.StrokeThickness = ComputeHelper.GetStokeThickness(panel);
            this.Children.Add(InnerLine);

            HorizontalLine = new ArrowLine();
            // A dash array of 3 gives dashes and gaps three stroke widths long, which sets the two
            // guide lines apart from the solid one.
            HorizontalLine.StrokeDashArray = new DoubleCollection { 3 };
            HorizontalLine.Stroke = panel.FillColor;
            HorizontalLine.StrokeThickness = ComputeHelper.GetStokeThickness(panel);
            this.Children.Add(HorizontalLine);

            VerticalLine = new ArrowLine();
            VerticalLine.StrokeDashArray = new DoubleCollection { 3 };
            VerticalLine.Stroke = panel.FillColor;
            VerticalLine.StrokeThickness = ComputeHelper.GetStokeThickness(panel);
            this.Children.Add(VerticalLine);

            // The readout receives the panel's width and height ratios, and OnShapeSizeChanged
            // later places it at the solid line's midpoint multiplied by these same ratios.
            Text = new TextStringControl();
            Text.TextFontSize = ComputeHelper.GetFontSize(panel);
            Text.FillColor = panel.FillColor;
            Text.WidthRatio = panel.WidthRatio;
            Text.HeightRatio = panel.HeightRatio;
            this.Children.Add(Text);

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            rotateTransform.Angle = this.Angle;
            // The origin (0.5, 0.5) is relative, so rotation by Angle turns the control about its
            // own center.
            this.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            this.RenderTransform = rotateTransform;
            // Setting the BorderThickness property also sets the arrow sizes of all three lines,
            // which the per-line StrokeThickness assignments above leave untouched.
            this.BorderThickness = ComputeHelper.GetStokeThickness(panel);
        }


        #endregion Constructor


        #region Implement IReportItemControl

        public event ReportItemSelectedEvent ReportItemSelected;

        public ArrowLine InnerLine { get; set; }

        public ArrowLine HorizontalLine { get; set; }

        public ArrowLine VerticalLine { get; set; }

        public TextStringControl Text { get; set; }

        private bool isItemSelected = false;
        /// <summary>
        /// Notifies only on a real change: the selection event goes out first, then the property
        /// notification, and setting the same value raises neither.
        /// </summary>
        public bool IsItemSelected
        {
            get => isItemSelected;
            set
            {
                if (isItemSelected != value)
                {
                    isItemSelected = value;
                    RaiseReportItemSelectedEvent(new SelectedItemEventArgs() { IsSelected = value });
                    this.OnPropertyChanged("IsItemSelected");
                }
            }
        }

        private bool isFocusedItem = false;
        public bool IsFocusedItem
        {
            get => isFocusedItem;
            set
            {
                if (this.isFocusedItem != value)
                {
                    isFocusedItem = value;
                    this.OnPropertyChanged("IsFocusedItem");
                }
            }
        }

        public DesignPanel Panel { get; set; }

        /// <summary>
        /// This is an explicit interface implementation, so this Parent is reachable only through
        /// IReportItemControl and does not replace the canvas's own WPF Parent.
        /// </summary>
        System.Windows.Controls.Canvas IReportItemControl.Parent { get; set; }

        /// <summary>
        /// Pixel-space geometry: the setters below derive these values from the canvas values times
        /// the panel's WidthRatio or HeightRatio. They feed both the readout and the MeasureRegion.
        /// </summary>
        public double PixTop { get; set; }

        public double PixLeft { get; set; }

        public double PixHeight { get; set; }

        public double PixWidth { get; set; }

        public string ItemName { get; set; }

        public double ItemTop
        {
            get => this.InnerLine.Y1;
            set
            {
                // Y2 is set first, while ItemHeight still reads the old Y2 − Y1, so the height is
                // kept. With Y1 = 10, Y2 = 50 and value 20, Y2 becomes 60 and Y1 becomes 20. The
                // horizontal guide is flattened onto the new top.
                this.InnerLine.Y2 = this.VerticalLine.Y2 = value + this.ItemHeight;
                this.InnerLine.Y1 = this.VerticalLine.Y1 = this.HorizontalLine.Y1 = this.HorizontalLine.Y2 = value;

                // Re-assigning the unchanged height runs the ItemHeight setter, which refreshes
                // PixHeight and the readout.
                this.ItemHeight = this.InnerLine.Y2 - this.InnerLine.Y1;
                this.OnShapeSizeChanged();

                this.OnPropertyChanged(nameof(this.Text));
                // PixTop is updated only after the height setter has written P1, so both region
                // points are rewritten below with the new top.
                this.PixTop = value * this.Panel.HeightRatio;
                if (Shape != null)
                {
                    MeasureRegion measureRegion = Shape.Region as MeasureRegion;
                    measureRegion.P0 = new System.Windows.Point(PixLeft, PixTop);
                    measureRegion.P1 = new System.Windows.Point(PixLeft + PixWidth, PixTop + PixHeight);

                }

            }
        }

        /// <summary>
        /// Places the readout at the solid line's midpoint and computes the lengths from PixWidth
        /// and PixHeight, scaled by the camera's pixel scale. For example, PixWidth 30, PixHeight
        /// 40 and scale 1 give Length 50.000, Width 30.000 and Height 40.000, followed by the
        /// panel's unit.
        /// </summary>
        private void OnShapeSizeChanged()
        {
            this.Text.X = (this.InnerLine.X1 + this.InnerLine.X2) / 2 * this.Panel.WidthRatio;
            this.Text.Y = (this.InnerLine.Y1 + this.InnerLine.Y2) / 2 * this.Panel.HeightRatio;

            double scaleX = 1.0;
            double scaleY = 1.0;
            // When the panel has no camera ID, both scales stay 1.0 and the readout shows unscaled
            // pixel distances.
            if (this.Panel.CameraID != "")
            {
                CalibManager.Instance.get_pixel_scale(this.Panel.CameraID, 0, ref scaleX, ref scaleY);
            }
            double width = Math.Abs(this.PixWidth * scaleX);
            double height = Math.Abs(this.PixHeight * scaleY);
            double length =Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
            // The length, formatted with three decimals, is passed to character_for_algorithm
            // together with the Measure item kind.
            character_for_algorithm(DrawingReportItem.Measure,length.ToString("0.000"));
            this.Text.Text = $"  Length: {length:N3}{this.Panel.ScaleUnit}\n  Width:   {width:N3}{this.Panel.ScaleUnit}\n  Height:  {height:N3}{this.Panel.ScaleUnit}";
        }
        public double ItemLeft
        {
            get => this.InnerLine.X1;
            set
            {
                // Same order as ItemTop: X2 is set first so the width is kept, then the vertical
                // guide is collapsed onto the new left edge.
                this.InnerLine.X2 = this.HorizontalLine.X2 = value + this.ItemWidth;
                this.InnerLine.X1 = this.HorizontalLine.X1 =
                    this.VerticalLine.X1 = this.VerticalLine.X2 = value;

                this.ItemWidth = this.InnerLine.X2 - this.InnerLine.X1;
                this.OnShapeSizeChanged();


                // PixLeft changes after the width setter has written P1, so P0 and P1 are both
                // rebuilt here.
                this.PixLeft = value * Panel.WidthRatio;
                if (Shape != null)
                {
                    MeasureRegion measureRegion = Shape.Region as MeasureRegion;
                    measureRegion.P0 = new System.Windows.Point(PixLeft, PixTop);
                    measureRegion.P1 = new System.Windows.Point(PixLeft + PixWidth, PixTop + PixHeight);

                }
            }
        }

        public double ItemHeight
        {
            get => this.InnerLine.Y2 - this.InnerLine.Y1;
            set
            {
                // Only the bottom end moves, so P0 is left as it is and only P1 is rewritten.
                this.InnerLine.Y2 = this.VerticalLine.Y2 = this.ItemTop + value;
                this.PixHeight = value * Panel.HeightRatio;
                this.OnShapeSizeChanged();
                if (Shape != null)
                {
                    MeasureRegion measureRegion = Shape.Region as MeasureRegion;

                    measureRegion.P1 = new System.Windows.Point(PixLeft + PixWidth, PixTop + PixHeight);

                }
            }
        }
        public double ItemWidth
        {
            get => this.InnerLine.X2 - this.InnerLine.X1;
            set
            {
                // Only the right end moves, together with the end of the horizontal guide, while
                // the left edge and P0 stay unchanged.
                this.InnerLine.X2 = this.HorizontalLine.X2 = this.ItemLeft + value;
                this.PixWidth = value * Panel.WidthRatio;
                this.OnShapeSizeChanged();
                if (Shape != null)
                {
                    MeasureRegion measureRegion = Shape.Region as MeasureRegion;

                    measureRegion.P1 = new System.Windows.Point(PixLeft + PixWidth, PixTop + PixHeight);

                }
            }
        }

        public DrawingReportItem ItemType => DrawingReportItem.Measure;

        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (this.ReportItemSelected != null)
            {
                this.ReportItemSelected(this, selectedObjectArg);
            }
        }

        public event ReportItemControlSizeHandler ReportItemSizeChanged;

        public void RaiseReportItemSizeChangedEvent()
        {
            if (this.ReportItemSizeChanged != null)
            {
                this.ReportItemSizeChanged(this, new EventArgs());
            }
        }

        private System.Windows.Media.RotateTransform rotateTransform = new System.Windows.Media.RotateTransform();


        #endregion Implement IReportItemControl


        /// <summary>
        /// Tests whether pf lies within range of the segment p1–p2, rejecting points whose foot
        /// falls at or beyond either end. r is the dot product of p1→p2 and p1→pf, and r1 is the
        /// squared segment length, so r / r1 is the foot's position along the segment. Example: p1
        /// (0,0), p2 (10,0) and pf (5,2) give r 50, r1 100, foot (5,0) and distance 2. If p1 equals
        /// p2, r is 0 and the result is false.
        /// </summary>
        private bool GetPointIsInLine(Point pf, Point p1, Point p2, double range)
        {
            double r = (p2.X - p1.X) * (pf.X - p1.X) + (p2.Y - p1.Y) * (pf.Y - p1.Y);
            if (r <= 0)
                return false;
            double r1 = (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
            if (r >= r1)
                return false;

            // 垂直相交点
            double r2 = r / r1;
            double x = p1.X + (p2.X - p1.X) * r2;
            double y = p1.Y + (p2.Y - p1.Y) * r2;
            //过此直线交点为切点的园
            double s = Math.Sqrt((pf.X - x) * (pf.X - x) + (y - pf.Y) * (y - pf.Y));

            return s <= range;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        public Brush BrushBorder { get => this.InnerLine.Stroke; set => this.InnerLine.Stroke = value; }
        public PrimShape Shape { get; set; }
        public int ID { get; set; }
        public double Angle
        {
            get => rotateTransform.Angle;
            set => rotateTransform.Angle = value;
        }

        public double BorderThickness
        {
            get => this.InnerLine.StrokeThickness;
            set
            {
                this.InnerLine.StrokeThickness = value;
                this.HorizontalLine.StrokeThickness = value;
                this.VerticalLine.StrokeThickness = value;
                // Arrow heads scale with the stroke, so a thickness of 2 gives arrows of size 6.
                this.InnerLine.ArrowSize = value * 3;
                this.HorizontalLine.ArrowSize = value * 3;
                this.VerticalLine.ArrowSize = value * 3;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This string overload serves INotifyPropertyChanged and is separate from the
        /// dependency-property override above; a null name stands for all properties.
        /// </summary>
        protected void OnPropertyChanged(string name = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Hit-tests the solid line from its start to its end, using the panel's
        /// SelectedControlRange as the tolerance.
        /// </summary>
        public bool Contain(Point pt)=> GetPointIsInLine(pt, new Point(ItemLeft, ItemTop), new Point(ItemLeft + ItemWidth, ItemTop + ItemHeight), DesignPanel.SelectedControlRange);


    }
}

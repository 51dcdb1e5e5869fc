/*
 * Displays an H-shaped measurement from a MeasureHShapeRegion: a solid line between the two picked
 * points, two dashed cross bars at its ends, and a label with the length. DrawControl builds the
 * children from Region.EndPoints taken in pairs, and Compute rebuilds that list from the two main
 * points and any stored bar sizes. Rendering handles a dragged thumb: the first two thumbs move
 * the main points and trigger Compute and a redraw. The remaining thumbs slide one bar end and
 * record its distance in Region.Sizes, which Compute reads back through GetSize. After either
 * case, the bounding box and the item position are refreshed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 选择工字型测量的区域
    /// </summary>
    public partial class MeasureHShapeControl : Canvas, IReportItemControl, INotifyPropertyChanged, IDrawControl
    {
        private bool _isItemSelected = false;
        #region Constructor

        public MeasureHShapeControl(DesignPanel panel, MeasureHShapeRegion region)
        {
            this.Panel = panel;
            // Region must be set before DrawControl runs, because DrawControl reads it.
            this.Region = region;
            DrawControl();
        }

        public void DrawControl()
        {
            // Fewer than two main points throws ArgumentException, so this control can draw a
            // region only after both points exist.
            if (Region.PointList.Count < 2)
            {
                throw new ArgumentException("工字型少于2个点，无法绘制工字型！");
            }
            
            Brush brush = this.Panel.FillColor;
            double thickness = ComputeHelper.GetStokeThickness(this.Panel);
            double fontSize = ComputeHelper.GetFontSize(this.Panel);

            // End points are consumed two at a time as start and end, so the list must hold an
            // even count. Compute's six points give three lines.
            List<System.Windows.Point> points = Region.EndPoints;

            for (int i = 0; i < points.Count; i+=2)
            {
                System.Windows.Point start = points[i];
                System.Windows.Point end = points[i + 1];
                Line line = new Line
                {
                    SnapsToDevicePixels = true,
                    Stroke = brush,
                    StrokeThickness = thickness,
                    X1 = start.X,
                    Y1 = start.Y,
                    X2 = end.X,
                    Y2 = end.Y
                };
                // The first pair is the measured line and stays solid, while every later pair is a
                // cross bar drawn with dashes and gaps of one unit.
                if (i >= 2)
                {
                    line.StrokeDashArray = new DoubleCollection(new double[] { 1, 1 });
                }
                this.Children.Add(line);
            }

            TextBlock textBlock = new TextBlock
            {
                Margin = new Thickness(10),
                TextWrapping = TextWrapping.Wrap,
                Text = Region.LengthText,
                Foreground = brush,
                FontSize = fontSize
            };

            // The label's top-left corner is placed at the midpoint of the main line, then shifted
            // by its 10-unit margin.
            Canvas.SetLeft(textBlock, Region.CenterPoint.X);
            Canvas.SetTop(textBlock, Region.CenterPoint.Y);
            this.Children.Add(textBlock);
        }

        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Updates the region while a resize thumb is dragged. A thumb's position in adorner.Thumbs
        /// is used as the index of the point it controls in Region.PointList or Region.EndPoints.
        /// </summary>
        public void Rendering(ResizingAdorner adorner, Thumb thumb, System.Windows.Point pos)
        {
            List<Thumb> thumbs = adorner.Thumbs;

            double halfWidth = thumb.Width / 2;
            double halfHeight = thumb.Height / 2;
            int index = thumbs.IndexOf(thumb);

             // Thumbs 0 and 1 are the main points: the pointer is clamped by GetLimitPoint, the
             // bars are recomputed around the new line, and every thumb is re-placed on the new
             // end points.
             if (index < 2)
            {
                System.Windows.Point point = ComputeHelper.GetLimitPoint(adorner, thumb, pos);
                Region.PointList[index] = point;
                Compute();
                this.Children.Clear();
                DrawControl();
                adorner.SetThumbsArrange(Region.EndPoints);
            }
            else
            {
                List<System.Windows.Point> allPoints = Region.EndPoints;
                System.Windows.Point start;
                System.Windows.Point end;
                // A bar's partner end is the other point of its pair: an even index pairs with
                // index + 1 and an odd one with index − 1. The new position comes from
                // ComputeHelper.GetProjectionPoint with the partner end, the current dragged end
                // and the pointer.
                int mid = index % 2;
                if (mid == 0)
                {
                    start = allPoints[index + 1];
                    end = allPoints[index];
                }
                else
                {
                    start = allPoints[index - 1];
                    end = allPoints[index];
                }

                System.Windows.Point ssPoint = pos;
                System.Windows.Point newPoint = ComputeHelper.GetProjectionPoint(start, end, ssPoint);
                // Maps a bar end to the main point the bar crosses: indices 2 and 3 give 0, the
                // first point, and indices 4 and 5 give 1, the second point.
                int i = (int)Math.Floor((double)index / 2) - 1;
                System.Windows.Point cPoint = allPoints[i];
                double newValue = ComputeHelper.GetLength(cPoint, newPoint);

                // Add runs only when the key is missing, and the indexer then writes the value in
                // both cases, so Sizes always holds the latest distance.
                if (!Region.Sizes.ContainsKey(index))
                {
                    Region.Sizes.Add(index, newValue);
                }
                Region.Sizes[index] = newValue;

                // Only the dragged end moves here; the stored size is applied by Compute the next
                // time a main point is dragged.
                Region.EndPoints[index] = newPoint;
                this.Children.Clear();
                DrawControl();
                thumb.Arrange(new Rect(
                    newPoint.X - halfWidth, newPoint.Y - halfHeight,
                    thumb.Width, thumb.Height));
            }

            // The bounding box is taken from the two main points in PointList, and its four tuple
            // items become MinX, MinY, MaxX and MaxY.
            var bounded = ComputeHelper.GetShapeRange(Region.PointList);
            Region.MinX = bounded.Item1;
            Region.MinY = bounded.Item2;
            Region.MaxX = bounded.Item3;
            Region.MaxY = bounded.Item4;

            // The item's left and top become the clamped top-left corner of that box, and the
            // moving thumb follows them.
            System.Windows.Point limitPoint = ComputeHelper.GetLimitPoint(adorner, adorner.GetMovingThumb(), new System.Windows.Point(Region.MinX, Region.MinY));
            ItemLeft = limitPoint.X;
            ItemTop = limitPoint.Y;
            adorner.SetMovingThumbsArrange(ItemLeft, ItemTop);
        }

        public void Scaling(double factor)
        {
            ComputeHelper.Scaling(Panel, this);
        }

        /// <summary>
        /// Rebuilds Region.EndPoints from the two main points. Each bar end is offset from its main
        /// point along the unit normal (−vy, vx), by its size from Region.Sizes or by half the main
        /// length if no size is stored. Example: p1 (0,0) and p2 (10,0) give normal (0,1) and half
        /// length 5, so the ends are (0,−5), (0,5), (10,−5) and (10,5). When the two points
        /// coincide, the method returns and leaves EndPoints unchanged.
        /// </summary>
        public void Compute()
        {
            System.Windows.Point p1 = Region.PointList[0];
            System.Windows.Point p2 = Region.PointList[1];

            // 如果两个点相同，则无法计算线的方向，直接返回
            if (p1 == p2) return;

            // 计算向量差
            // 创建一个新的向量，旋转90度
            // 归一化新向量，使其长度为1
            Vector measureVector = new Vector(p2.X - p1.X, p2.Y - p1.Y);
            Vector average = new Vector(-measureVector.Y, measureVector.X);
            average.Normalize();

            // 计算半长度，以便得出n个向量边长
            double halfLength = measureVector.Length / 2;
            // 根据n个点计算所有的点

            int num = 2;
            // num runs from 2 to 5, the same indices the bar ends hold in EndPoints, so a size
            // that Rendering stored under a thumb index is found here.
            double distance = GetSize(halfLength, num);
            System.Windows.Point p1d = new System.Windows.Point(
                p1.X - average.X * distance,
                p1.Y - average.Y * distance);

            num += 1;
            distance = GetSize(halfLength, num);
            System.Windows.Point p2d = new System.Windows.Point(
                p1.X + average.X * distance,
                p1.Y + average.Y * distance);

            num += 1;
            distance = GetSize(halfLength, num);
            System.Windows.Point p1i = new System.Windows.Point(
                p2.X - average.X * distance,
                p2.Y - average.Y * distance);

            num += 1;
            distance = GetSize(halfLength, num);
            System.Windows.Point p2i = new System.Windows.Point(
                p2.X + average.X * distance,
                p2.Y + average.Y * distance);

            // 计算文本内容及中心点坐标值
            Region.CenterPoint = new System.Windows.Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            // The length comes from ComputeHelper.GetMeasureLength with the panel and is shown
            // with three decimals and a fixed mm suffix.
            double length = ComputeHelper.GetMeasureLength(Panel, p1, p2);
            Region.LengthText = $"{length:N3}mm";

            // The order p1, p2, p1d, p2d, p1i, p2i is what DrawControl's pairing and Rendering's
            // index arithmetic rely on.
            Region.EndPoints.Clear();
            Region.EndPoints.Add(p1);
            Region.EndPoints.Add(p2);
            Region.EndPoints.Add(p1d);
            Region.EndPoints.Add(p2d);
            Region.EndPoints.Add(p1i);
            Region.EndPoints.Add(p2i);
        }

        /// <summary>
        /// Looks up a size for one bar end by its EndPoints index and falls back to defaultSize
        /// when none is stored.
        /// </summary>
        public double GetSize(double defaultSize, int index)
        {
            if (Region.Sizes.ContainsKey(index))
            {
                return Region.Sizes[index];
            }
            return defaultSize;
        }

        #endregion Public methods

        #region Implement IReportItemControl

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 设计器
        /// </summary>
        public DesignPanel Panel { get; set; }

        /// <summary>
        /// 报表项Region属性
        /// </summary>
        public PrimShape Shape { get; set; }

        /// <summary>
        /// 边框的粗细
        /// </summary>
        public double BorderThickness { get; set; }

        /// <summary>
        /// 报表项名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 报表项距离父控件Top的长度
        /// </summary>
        public double ItemTop { get; set; }

        /// <summary>
        /// 报表项距离父控件Left的长度
        /// </summary>
        public double ItemLeft { get; set; }

        /// <summary>
        /// 报表项高度
        /// </summary>
        public double ItemHeight { get; set; }

        /// <summary>
        /// 报表项宽度
        /// </summary>
        public double ItemWidth { get; set; }

        /// <summary>
        /// 报表项角度
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// 报表项距离父控件Top的长度
        /// </summary>
        public double PixTop { get; set; }

        /// <summary>
        /// 报表项距离父控件Left的长度
        /// </summary>
        public double PixLeft { get; set; }

        /// <summary>
        /// 报表项高度
        /// </summary>
        public double PixHeight { get; set; }

        /// <summary>
        /// 报表项宽度
        /// </summary>
        public double PixWidth { get; set; }

        /// <summary>
        /// Raises the selection event only when the value changes; this setter raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsItemSelected
        {
            get => this._isItemSelected;
            set
            {
                if (this._isItemSelected != value)
                {
                    _isItemSelected = value;
                    RaiseReportItemSelectedEvent(new SelectedItemEventArgs() { IsSelected = value });
                }
            }
        }

        /// <summary>
        /// 判断该报表项是否重点
        /// </summary>
        public bool IsFocusedItem { get; set; }

        /// <summary>
        /// 报表项类型
        /// </summary>
        public DrawingReportItem ItemType => DrawingReportItem.MeasureHShape;

        /// <summary>
        /// 边框画刷
        /// </summary>
        public Brush BrushBorder { get; set; }

        /// <summary>
        /// 报表项的父节点对象（Canvas）
        /// </summary>
        System.Windows.Controls.Canvas IReportItemControl.Parent { get; set; }

        public event ReportItemSelectedEvent ReportItemSelected;

        public event ReportItemControlSizeHandler ReportItemSizeChanged;

        public void RaiseReportItemSizeChangedEvent()
        {
            if (this.ReportItemSizeChanged != null)
            {
                this.ReportItemSizeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shared geometry: PointList holds the two main points, EndPoints holds the drawn line
        /// ends, and Sizes holds per-end bar distances keyed by end index.
        /// </summary>
        public MeasureHShapeRegion Region { get; set; }

        /// <summary>
        /// 选中报表项事件触发
        /// </summary>
        /// <param name="selectedObjectArg">选中报表项的参数</param>
        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (this.ReportItemSelected != null)
            {
                this.ReportItemSelected(this, selectedObjectArg);
            }
        }
        #endregion Implement IReportItemControl

    }
}

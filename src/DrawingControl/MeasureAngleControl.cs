/*
 * Canvas that shows a finished angle measurement from a MeasureAngleRegion: lines A–B and B–C, a
 * dotted arc near vertex B, and the angle in degrees as text. Compute works out the arc endpoints,
 * radius, large-arc flag and text from the region's first three points and stores them back on the
 * region. DrawControl then builds child elements from those stored values. Rendering handles a
 * thumb drag by moving one point, clearing the children, running Compute and DrawControl again,
 * and updating the region's bounding box and the adorner's position.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class MeasureAngleControl : Canvas, IReportItemControl, INotifyPropertyChanged, IDrawControl
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public int ID { get; set; }
        public DesignPanel Panel { get; set; }
        public PrimShape Shape { get; set; }
        public double BorderThickness { get; set; }
        public string ItemName { get; set; }
        public double ItemTop { get; set; }
        public double ItemLeft { get; set; }
        public double ItemHeight { get; set; }
        public double ItemWidth { get; set; }
        public double Angle { get; set; }
        public double PixTop { get; set; }
        public double PixLeft { get; set; }
        public double PixHeight { get; set; }
        public double PixWidth { get; set; }

        private bool _isItemSelected;
        /// <summary>
        /// ReportItemSelected fires only when the value actually changes, so setting the same value
        /// twice raises it once.
        /// </summary>
        public bool IsItemSelected
        {
            get => _isItemSelected;
            set
            {
                if (_isItemSelected != value)
                {
                    _isItemSelected = value;
                    RaiseReportItemSelectedEvent(new SelectedItemEventArgs { IsSelected = value });
                }
            }
        }

        public bool IsFocusedItem { get; set; }
        public DrawingReportItem ItemType
        {
            get { return DrawingReportItem.MeasureAngle; }
        }

        public Brush BrushBorder { get; set; }
        Canvas IReportItemControl.Parent { get; set; }

        private double _borderThickness;

        public MeasureAngleControl(DesignPanel panel, MeasureAngleRegion region)
        {
            Panel = panel;
            Region = region;

            // The order matters: DrawControl reads StartArcPoint, EndArcPoint, Size and AngleText
            // from the region, and Compute has to fill them first.
            Compute();
            DrawControl();
        }

        public bool Contain(Point pt)
        {
            return false;
        }

        public event ReportItemSelectedEvent ReportItemSelected;
        public event ReportItemControlSizeHandler ReportItemSizeChanged;

        //Item的大小发生变化
        public void RaiseReportItemSizeChangedEvent()
        {
            if (ReportItemSizeChanged != null)
            {
                ReportItemSizeChanged(this, new EventArgs());
            }
        }

        public MeasureAngleRegion Region { get; set; }

        //当前ReportItem被鼠标选中
        public void RaiseReportItemSelectedEvent(SelectedItemEventArgs selectedObjectArg)
        {
            if (ReportItemSelected != null)
            {
                ReportItemSelected(this, selectedObjectArg);
            }
        }

        /// <summary>
        /// Adds children without removing the old ones, so any caller that redraws must clear
        /// Children first, as Rendering does.
        /// </summary>
        public void DrawControl()
        {
            // 检查点集数量
            if (Region.PointList.Count < 3)
            {
                throw new ArgumentException("测量角度少于3个点，无法绘制测量角！");
            }

            // 获取三个点的坐标
            Point A = Region.PointList[0];
            Point B = Region.PointList[1];
            Point C = Region.PointList[2];

            // Stroke width and font size come from the panel's base values divided by its
            // scaleLevel.
            Brush brush = Panel.FillColor;
            double strokeThickness = ComputeHelper.GetStokeThickness(Panel);
            double fontSize = ComputeHelper.GetFontSize(Panel);

            // 创建连接直线
            Line lineAB = new Line { Stroke = brush, StrokeThickness = strokeThickness, X1 = A.X, Y1 = A.Y, X2 = B.X, Y2 = B.Y };
            Line lineBC = new Line { Stroke = brush, StrokeThickness = strokeThickness, X1 = B.X, Y1 = B.Y, X2 = C.X, Y2 = C.Y };
            Children.Add(lineAB);
            Children.Add(lineBC);

            // 创建PathGeometry来绘制圆弧
            PathGeometry pathGeometry = new PathGeometry();

            // 设置起点
            PathFigure pathFigure = new PathFigure { StartPoint = Region.StartArcPoint };
            // The arc runs from StartArcPoint to EndArcPoint with Region.Size as its radii. Its
            // sweep direction comes from the region; Compute does not set it.
            ArcSegment arcSegment = new ArcSegment
            {
                Size = Region.Size,
                SweepDirection = Region.Direction,
                IsLargeArc = Region.IsLargeArc,
                Point = Region.EndArcPoint
            };

            // 添加圆弧段到路径
            pathFigure.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pathFigure);

            // 使用Path元素来显示圆弧
            Path path = new Path
            {
                Stroke = brush,
                StrokeThickness = strokeThickness,
                StrokeDashArray = new DoubleCollection(new double[] { 1, 1 }),
                Fill = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                SnapsToDevicePixels = true,
                Data = pathGeometry
            };

            // The path's {1,1} dash array draws dashes and gaps that are each one stroke thickness
            // long, which makes the arc dotted.
            Children.Add(path);

            // 创建并添加角度文本
            TextBlock angleText = new TextBlock
            {
                Margin = new Thickness(10),
                TextWrapping = TextWrapping.Wrap,
                Text = Region.AngleText,
                Foreground = brush,
                FontSize = fontSize
            };

            // 根据需要调整文本位置
            SetLeft(angleText, Region.StartArcPoint.X);
            // The text's top-left corner sits at the arc's start point, and its 10-unit margin
            // pushes the text further in from there.
            SetTop(angleText, Region.StartArcPoint.Y);

            Children.Add(angleText);
        }

        // 缩放功能
        public void Scaling(double factor)
        {
            // Reapplies the panel's scaled stroke width and font size to this canvas's two lines,
            // its arc path and its text.
            ComputeHelper.Scaling(Panel, this);
        }

        // 绘制选中的角度视图，类型为选中角度视图
        public void Rendering(ResizingAdorner adorner, Thumb thumb, Point pos)
        {
            // 获取元素内的thumb
            List<Thumb> thumbs = adorner.Thumbs;
            double halfWidth = thumb.Width / 2;
            double halfHeight = thumb.Height / 2;

            // The thumb's index in adorner.Thumbs decides which point moves, so the thumbs must be
            // in the same order as PointList. A thumb that is not in the list gives index -1, and
            // the indexer then throws.
            int hotThumbIndex = thumbs.IndexOf(thumb);
            // The dragged position is clamped to the adorner's canvas before it is stored as the
            // new point.
            Point hotPos = ComputeHelper.GetLimitPoint(adorner, thumb, pos);
            Region.PointList[hotThumbIndex] = hotPos;

            // The old children must be removed before DrawControl runs, because it only adds
            // elements.
            Children.Clear();
            Compute();
            DrawControl();
            // Offsetting by half the thumb's size centers the thumb on the new point.
            thumb.Arrange(new Rect(hotPos.X - halfWidth, hotPos.Y - halfHeight, thumb.Width, thumb.Height));

            // A drag can shrink or grow the shape, so MinX through MaxY are recomputed from all
            // the points.
            Tuple<double, double, double, double> rangeResults = ComputeHelper.GetShapeRange(Region.PointList);

            Region.MinX = rangeResults.Item1;
            Region.MinY = rangeResults.Item2;
            Region.MaxX = rangeResults.Item3;
            Region.MaxY = rangeResults.Item4;

            // 设置该元素对应的Adorner的位置
            Point adornerPos = ComputeHelper.GetLimitPoint(adorner, adorner.GetMovingThumb(), new Point(Region.MinX, Region.MinY));
            // The adorner's moving thumb goes to the top-left of the bounding box, clamped the
            // same way as the dragged point. ItemLeft and ItemTop record that clamped position.
            ItemLeft = adornerPos.X;
            ItemTop = adornerPos.Y;
            adorner.SetMovingThumbsArrange(ItemLeft, ItemTop);
        }

        public void Compute()
        {
            // 获取三个点的坐标
            Point B = Region.PointList[1];
            Point A = Region.PointList[0];
            Point C = Region.PointList[2];

            // 检查两点是否重合
            if (B == C)
            {
                // If C equals B there is no direction for the second arm, so Compute returns and
                // the region keeps its previous arc values and text.
                return;
            }

            // 创建从中间点到其他两点的向量
            Vector vectorBA = new Vector(A.X - B.X, A.Y - B.Y);
            // Both vectors start at vertex B. Vector.AngleBetween returns the signed angle between
            // them in degrees, from -180 to 180.
            Vector vectorBC = new Vector(C.X - B.X, C.Y - B.Y);

            // 计算角度（度）
            double radAngle = Vector.AngleBetween(vectorBA, vectorBC);
            // 确保角度为正

            if (radAngle < 0)
            {
                // A negative angle becomes its 360 complement and is drawn as a large arc of
                // radius 20; otherwise it is a small arc of radius 50. With B (0,0) and A (10,0),
                // C (0,10) gives 90 and a small arc, while C (0,-10) gives -90, which is stored as
                // 270 with a large arc.
                radAngle += 360;
                Region.IsLargeArc = true;
                Region.Size = new Size(20, 20);

            }
            else
            {
                Region.IsLargeArc = false;
                Region.Size = new Size(50, 50);

            }

            // The angle is rounded to three decimals, for example "270°".
            Region.AngleText = $"{Math.Round(radAngle, 3)}°";

            // Both arc ends lie 30 units from B, one toward A and one toward C.
            double distance = 30.0;
            // 计算角度的标识线

            Region.StartArcPoint = ComputeHelper.GetPointAtDistance(B, A, distance);
            Region.EndArcPoint = ComputeHelper.GetPointAtDistance(B, C, distance);
        }
    }
}

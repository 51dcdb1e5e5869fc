/*
 * Collects an H-shaped measurement while the user draws. The first two MouseDown calls record the
 * main points in PointList. Between them, MouseMove treats the pointer as the second point and
 * rebuilds two preview cross bars in LineCollection, along with the center and the length text.
 * SetReportItem then copies the points, bounding box, text and end points into a
 * MeasureHShapeRegion. GetEndPoints lays the end points out as the main points followed by the two
 * ends of each bar.
 */
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 被编辑的测量工字型对象
    /// </summary>
    public class MeasureHShapeModel : ShapeModel
    {
        private bool _isDrawing;
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        private Point _centerPoint;
        private string _lengthText;
        /// <summary>
        /// Holds the two preview bars, replaced on each MouseMove; their ends become end points 2
        /// to 5 of the region.
        /// </summary>
        private ObservableCollection<LineShapeModel> _lines;

        private double _fontSize;

        /// <summary>
        /// 选中的坐标集
        /// </summary>
        public List<Point> PointList { get; } = new List<Point>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureHShapeModel"/> class.
        /// </summary>
        public MeasureHShapeModel()
        {
            // The model starts empty and not drawing, so GetEndPoints returns only PointList until
            // a preview has run.
            LineCollection = new ObservableCollection<LineShapeModel>();
            IsDrawing = false;
        }

        /// <summary>
        /// 绘制状态
        /// </summary>
        public bool IsDrawing
        {
            get => _isDrawing;
            set
            {
                _isDrawing = value;
                RaisePropertyChanged(nameof(IsDrawing));
            }
        }

        /// <summary>
        /// 选中区域的实际范围坐标X1
        /// </summary>
        public double X1
        {
            get => _x1;
            set
            {
                _x1 = value;
                RaisePropertyChanged(nameof(X1));
            }
        }
        /// <summary>
        /// 选中区域的实际范围坐标Y1
        /// </summary>
        public double Y1
        {
            get => _y1;
            set
            {
                _y1 = value;
                RaisePropertyChanged(nameof(Y1));
            }
        }
        /// <summary>
        /// 选中区域的实际范围坐标X2
        /// </summary>
        public double X2
        {
            get => _x2;
            set
            {
                _x2 = value;
                RaisePropertyChanged(nameof(X2));
            }
        }
        /// <summary>
        /// 选中区域的实际范围坐标Y2
        /// </summary>
        public double Y2
        {
            get => _y2;
            set
            {
                _y2 = value;
                RaisePropertyChanged(nameof(Y2));
            }
        }

        /// <summary>
        /// 文本中心点坐标
        /// </summary>
        public Point CenterPoint
        {
            get => _centerPoint;
            set
            {
                _centerPoint = value;
                RaisePropertyChanged(nameof(CenterPoint));
            }
        }

        /// <summary>
        /// 文本显示
        /// </summary>
        public string LengthText
        {
            get => _lengthText;
            set
            {
                _lengthText = value;
                RaisePropertyChanged(nameof(LengthText));
            }
        }

        public ObservableCollection<LineShapeModel> LineCollection
        {
            get => _lines;
            set
            {
                _lines = value;
                RaisePropertyChanged(nameof(LineCollection));
            }
        }

        public double FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                RaisePropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="pt">当前鼠标按下的点</param>
        public override void MouseDown(Point pt)
        {
            Point startPoint = pt;
            // A click after the second point still sets IsDrawing true here, but adds nothing
            // because the list already holds two points.
            if (!IsDrawing)
            {
                IsDrawing = true;
            }

            if (PointList.Count < 2)
            {
                IsDrawing = true;
                PointList.Add(startPoint);
                // The second click fixes X1 to Y2, the center midpoint and the length text with
                // three decimals and an mm suffix. It then clears IsDrawing, which stops the
                // preview in MouseMove.
                if (PointList.Count == 2)
                {
                    Point p1 = PointList[0];
                    Point p2 = PointList[1];
                    Vector measureVector = new Vector(p2.X - p1.X, p2.Y - p1.Y);
                    X1 = p1.X;
                    Y1 = p1.Y;
                    X2 = p2.X;
                    Y2 = p2.Y;

                    CenterPoint = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                    double length = ComputeHelper.GetMeasureLength(Panel, p1, p2);
                    LengthText = string.Format("{0:N3}mm", length);
                    IsDrawing = false;
                }
            }
        }

        public override void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType,
            System.Windows.Controls.Canvas drawingCanvas, DesignPanel panel = null)
        {
            // The preview runs only between the first and the second click.
            if (IsDrawing && PointList.Count < 2)
            {
                if (PointList.Count > 0)
                {
                    Point p1 = PointList[0];
                    Point p2 = point;

                    // 如果两个点相同，则无法计算线的方向，直接返回
                    if (p1 == p2) return;

                    // 计算向量差
                    // 创建一个新的向量，旋转90度
                    // 归一化新向量，使其长度为1
                    Vector measureVector = new Vector(p2.X - p1.X, p2.Y - p1.Y);
                    // The bar direction is the main vector turned a quarter turn to (−vy, vx) and
                    // scaled to length 1; a pointer resting on the first point returns before this
                    // step.
                    Vector average = new Vector(-measureVector.Y, measureVector.X);
                    average.Normalize();

                    // 计算半长度
                    double halfLength = measureVector.Length / 2;

                    // Each preview bar starts half the main length away from its main point along
                    // that normal. For p1 (0,0) and a pointer at (10,0), these starts are (0,5)
                    // and (10,5).
                    Point p1d = new Point(
                        p1.X + average.X * halfLength,
                        p1.Y + average.Y * halfLength);

                    Point p1i = new Point(
                        p2.X + average.X * halfLength,
                        p2.Y + average.Y * halfLength);

                    X1 = p1.X;
                    Y1 = p1.Y;
                    X2 = p2.X;
                    Y2 = p2.Y;

                    // 计算文本内容及中心点坐标值
                    CenterPoint = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                    // The length uses the Panel property, while the line thickness and font size
                    // further down come from the panel argument.
                    double length = ComputeHelper.GetMeasureLength(Panel, p1, p2);
                    LengthText = string.Format("{0:N3}mm", length);

                    // The other end of each bar comes from ComputeHelper.GetMirroredPoint, given
                    // the offset end and its main point.
                    Point p1dm = ComputeHelper.GetMirroredPoint(p1d, p1);
                    LineShapeModel line1 = new LineShapeModel
                    {
                        X1 = p1d.X,
                        Y1 = p1d.Y,
                        X2 = p1dm.X,
                        Y2 = p1dm.Y
                    };

                    Point p1im = ComputeHelper.GetMirroredPoint(p1i, p2);

                    LineShapeModel line2 = new LineShapeModel
                    {
                        X1 = p1i.X,
                        Y1 = p1i.Y,
                        X2 = p1im.X,
                        Y2 = p1im.Y,
                    };

                    // Clearing first keeps exactly two bars in the collection after each move.
                    LineCollection.Clear();
                    LineCollection.Add(line1);
                    LineCollection.Add(line2);

                    StrokeThinkness = ComputeHelper.GetStokeThickness(panel);
                    FontSize = ComputeHelper.GetFontSize(panel);
                }
            }
            else return;
        }

        /// <summary>
        /// 编辑时设置报表项属性，判断是移动，放大和缩小
        /// </summary>
        /// <param name="panel">设计器</param>
        /// <param name="reportControl">被编辑的报表项</param>
        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            var measureRegion = reportControl as MeasureHShapeRegion;
            // List is a reference type, so after this assignment the region and this model share
            // one PointList object.
            measureRegion.PointList = PointList;
            // The bounding box of the main points is stored on the region as MinX, MinY, MaxX and
            // MaxY.
            var bounded = ComputeHelper.GetShapeRange(measureRegion.PointList);
            measureRegion.MinX = bounded.Item1;
            measureRegion.MinY = bounded.Item2;
            measureRegion.MaxX = bounded.Item3;
            measureRegion.MaxY = bounded.Item4;

            measureRegion.CenterPoint = CenterPoint;
            measureRegion.LengthText = LengthText;
            measureRegion.EndPoints = GetEndPoints();
        }

        /// <summary>
        /// Returns a new list with the main points first, then X1,Y1 and X2,Y2 of each line in
        /// order. Two points and two bars give six points, in the layout that
        /// MeasureHShapeControl.Compute also produces.
        /// </summary>
        public List<Point> GetEndPoints()
        {
            List<Point> result = new List<Point>();
            for (int i = 0; i < PointList.Count; i++)
            {
                result.Add(PointList[i]);
            }
            for (int i = 0; i < LineCollection.Count; i++)
            {
                LineShapeModel line = LineCollection[i];
                result.Add(new Point(line.X1, line.Y1));
                result.Add(new Point(line.X2, line.Y2));
            }

            return result;
        }
    }
}

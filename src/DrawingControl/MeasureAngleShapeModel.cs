/*
 * Collects a three-click angle measurement while the user draws. MouseDown stores up to three
 * points and adds a LineShapeModel between each new point and the one before it; the third click
 * ends drawing. While drawing, MouseMove updates X1..Y2 as a rubber-band line from the last point
 * to the cursor. Once two points exist, it also previews the angle text, arc points, arc size and
 * font size. SetReportItem then hands the points and those preview values to a MeasureAngleRegion
 * for the control that draws the finished measurement.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class MeasureAngleShapeModel : ShapeModel
    {
        public MeasureAngleShapeModel()
        {
            IsDrawing = false;
            // Field initializers run before the constructor body, so _rad is already 50 here and
            // Size starts at 50 by 50.
            Size = new Size(_rad, _rad);
            LineCollection = new ObservableCollection<LineShapeModel>();
            // Direction is set only here in this class, so arcs built from this model sweep
            // clockwise unless a caller changes it.
            Direction = SweepDirection.Clockwise;
            IsLargeArc = false;
        }

        private bool _isDrawing = false;
        public bool IsDrawing
        {
            get => _isDrawing;
            set
            {
                _isDrawing = value;
                RaisePropertyChanged("IsDrawing");
            }
        }

        /// <summary>
        /// Holds the clicked points in order: index 0 is A, 1 is the vertex B and 2 is C.
        /// SetReportItem gives this same list instance to the region, so later edits made through
        /// either one show in both.
        /// </summary>
        private List<Point> PointList { get; } = new List<Point>();
        private Point _startArcPoint;
        public Point StartArcPoint
        {
            get => _startArcPoint;
            set
            {
                _startArcPoint = value;
                RaisePropertyChanged("StartArcPoint");
            }
        }

        private Point _endArcPoint;
        public Point EndArcPoint
        {
            get => _endArcPoint;
            set
            {
                _endArcPoint = value;
                RaisePropertyChanged("EndArcPoint");
            }
        }

        private string _angleText;
        public string AngleText
        {
            get => _angleText;
            set
            {
                _angleText = value;
                RaisePropertyChanged("AngleText");
            }
        }

        /// <summary>
        /// The starting arc radius used to seed Size. Once two points exist, MouseMove replaces
        /// Size with 50 or 20 depending on the angle's sign.
        /// </summary>
        private double _rad = 50.0;
        private Size _size;
        public Size Size
        {
            get => _size;
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }

        /// <summary>
        /// X1 through Y2 hold the preview segment from the last clicked point to the cursor, and
        /// each setter raises a property change for binding.
        /// </summary>
        private double _x1;
        public double X1
        {
            get => _x1;
            set
            {
                _x1 = value;
                RaisePropertyChanged("X1");
            }
        }

        private double _y1;
        public double Y1
        {
            get => _y1;
            set
            {
                _y1 = value;
                RaisePropertyChanged("Y1");
            }
        }

        private double _x2;
        public double X2
        {
            get => _x2;
            set
            {
                _x2 = value;
                RaisePropertyChanged("X2");
            }
        }

        private double _y2;
        public double Y2
        {
            get => _y2;
            set
            {
                _y2 = value;
                RaisePropertyChanged("Y2");
            }
        }

        private ObservableCollection<LineShapeModel> _lines;
        public ObservableCollection<LineShapeModel> LineCollection
        {
            get => _lines;
            set
            {
                _lines = value;
                RaisePropertyChanged("LineCollection");
            }
        }

        private SweepDirection _direction;
        public SweepDirection Direction
        {
            get => _direction;
            set
            {
                _direction = value;
                RaisePropertyChanged("Direction");
            }
        }

        private bool _isLargeArc;
        public bool IsLargeArc
        {
            get => _isLargeArc;
            set
            {
                _isLargeArc = value;
                RaisePropertyChanged("IsLargeArc");
            }
        }

        private double _fontSize;
        public double FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                RaisePropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// A click after the third sets IsDrawing back to true but adds no point; MouseMove then
        /// stops at its count check.
        /// </summary>
        public override void MouseDown(Point pt)
        {
            if (!IsDrawing)
            {
                IsDrawing = true;
            }

            if (PointList.Count < 3)
            {
                // 点保存到集合
                PointList.Add(pt);

                int count = PointList.Count;
                // From the second click on, a segment joins the previous point to the new one, so
                // three clicks give exactly two lines, A–B and B–C.
                if (count > 1)
                {
                    Point fir = PointList[count - 2];
                    Point sec = PointList[count - 1];

                    LineShapeModel lineModel = new LineShapeModel
                    {
                        X1 = fir.X,
                        Y1 = fir.Y,
                        X2 = sec.X,
                        Y2 = sec.Y,
                    };

                    LineCollection.Add(lineModel);
                }

                if (PointList.Count == 3)
                {
                    IsDrawing = false;
                }
            }
        }

        public override void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas, DesignPanel panel = null)
        {
            if (!IsDrawing)
            {
                return;
            }

            if (PointList.Count >= 3)
            {
                // 不再执行逻辑
                return;
            }

            #region 画内圆

            // The rubber-band segment starts at the last clicked point, so it follows the cursor
            // from A and then from B.
            if (PointList.Count > 0)
            {
                Point pt = PointList.Last();

                X1 = pt.X;
                Y1 = pt.Y;

                X2 = point.X;
                Y2 = point.Y;
            }

            // With A and B fixed, the cursor acts as C, using the same angle rules as
            // MeasureAngleControl.Compute.
            if (PointList.Count == 2)
            {
                // 获取三个点的坐标
                Point B = PointList[1];
                Point A = PointList[0];
                Point C = point;

                // 检查两点是否重合
                if (B == C)
                {
                    // If the cursor is on B there is no arm direction, so the earlier preview
                    // values stay.
                    return;
                }

                // 创建从中间点到其他两点的向量
                Vector vectorBA = new Vector(A.X - B.X, A.Y - B.Y);
                Vector vectorBC = new Vector(C.X - B.X, C.Y - B.Y);

                // 计算角度（度）
                double radAngle = Vector.AngleBetween(vectorBA, vectorBC);
                // 确保角度为正

                if (radAngle < 0)
                {
                    // A negative signed angle becomes its 360 complement, drawn as a large arc of
                    // radius 20; otherwise it is a small arc of radius 50. A (10,0), B (0,0) and
                    // cursor (0,-10) give -90, which is shown as "270°".
                    radAngle += 360;
                    IsLargeArc = true;
                    Size = new Size(20, 20);

                }
                else
                {
                    IsLargeArc = false;
                    Size = new Size(50, 50);

                }

                AngleText = $"{Math.Round(radAngle, 3)}°";

                // Both arc ends are placed 30 units from B, toward A and toward the cursor.
                double distance = 30.0;

                StartArcPoint = ComputeHelper.GetPointAtDistance(B, A, distance);
                EndArcPoint = ComputeHelper.GetPointAtDistance(B, C, distance);

                // panel must not be null here: it defaults to null in the signature, and
                // GetFontSize reads its FontSize and scaleLevel.
                FontSize = ComputeHelper.GetFontSize(panel);
            }
            #endregion
        }

        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            // reportControl must be a MeasureAngleRegion. Any other type makes the cast null, and
            // the next line then throws a NullReferenceException.
            MeasureAngleRegion region = reportControl as MeasureAngleRegion;
            region.PointList = this.PointList;

            // The bounding box of the clicked points becomes the region's MinX through MaxY. An
            // empty list would pass on the double.MaxValue and double.MinValue starting values.
            Tuple<double, double, double, double> rangeResults = ComputeHelper.GetShapeRange(region.PointList);

            region.MinX = rangeResults.Item1;
            region.MinY = rangeResults.Item2;
            region.MaxX = rangeResults.Item3;
            region.MaxY = rangeResults.Item4;

            // These values come from the last MouseMove that ran with two points, which used the
            // cursor position then. They are not recomputed from the stored third point.
            region.StartArcPoint = StartArcPoint;
            region.EndArcPoint = EndArcPoint;
            region.AngleText = AngleText;
            region.Size = Size;
            region.PointList = PointList;
            region.Direction = Direction;
            region.IsLargeArc = IsLargeArc;
        }
    }
}

/*
 * Builds a polygon from successive clicks and exposes it as bindable edges. The first MouseDown
 * starts drawing with an empty LineCollection. Each later MouseDown adds an edge from the anchor
 * (X1,Y1) to the click and makes the click the new anchor. MouseMove sets X1,Y1 and X2,Y2 from the
 * start point and the pointer, and copies the panel ratios. A right click while drawing closes the
 * shape back to the first edge's start; SetReportItem then writes the bounding box in image pixels
 * and the edges to a PolygonRegion.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class PolygonShapeModel : ShapeModel
    {
        #region ctor

        public PolygonShapeModel()
        {
            LineCollection = new ObservableCollection<LineShapeModel>();
        }

        /// <summary>
        /// Sets panel, which MouseDown reads for thickness and scale; with the parameterless
        /// constructor, panel stays null until it is assigned.
        /// </summary>
        public PolygonShapeModel(DesignPanel designPanel)
        {
            LineCollection = new ObservableCollection<LineShapeModel>();
            panel = designPanel;
        }

        #endregion
        #region bindingproperties

        public ObservableCollection<LineShapeModel> LineCollection
        {
            get { return _lineCollection; }
            set
            {
                _lineCollection = value;
                RaisePropertyChanged("LineCollection");
            }
        }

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

        public string Text //文本框中显示的文本
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        //获取文本x轴位置
        public double TextPosX
        {
            // Midpoint of the segment, scaled by the ratio copied in the last MouseMove: X1 10, X2
            // 30 and WidthRatio 2 give 40. Before any MouseMove the ratio is 0, so this is 0.
            get { return ((X1 + X2) / 2) * WidthRatio; }
        }

        //获取文本y轴位置
        public double TextPosY
        {
            get { return ((Y1 + Y2) / 2) * HeightRatio; }
        }

        public double FontSize //文字大小
        {
            // Derived from stroke thickness alone: a thickness of 2 gives 6.
            get { return StrokeThinkness * 3; }
            set
            {
                _fontSize = value;
                RaisePropertyChanged("FontSize");
            }
        }

        public DesignPanel panel { get; set; }

        public Visibility TextVisibility //文本框是否可见
        {
            get { return _textVisibility; }
            set
            {
                _textVisibility = value;
                RaisePropertyChanged("TextVisibility");
            }
        }

        #endregion
        #region fields

        private string _text = "Width:0.00    Height:0.00";
        private double _fontSize = 18;
        private ObservableCollection<LineShapeModel> _lineCollection;
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        private Visibility _textVisibility = Visibility.Collapsed;

        /// <summary>
        /// 判断是否绘制
        /// </summary>
        private bool isDrawing;

        public bool IsDrawing
        {
            set
            {

                isDrawing = value;
                RaisePropertyChanged("IsDrawing");
            }
            get
            {
                return isDrawing;
            }
        }

        /// <summary>
        /// 宽高比
        /// </summary>
        public double WidthRatio { get; private set; }
        public double HeightRatio { get; private set; }

        #endregion
        #region overrridemethods

        public override void MouseDown(Point pt)
        {
            // The first press only starts a drawing and resets the edges. It adds no edge, so the
            // first edge starts at whatever X1,Y1 hold at the second press, which MouseMove
            // normally sets.
            if (!IsDrawing)
            {
                IsDrawing = true;
                LineCollection=new ObservableCollection<LineShapeModel>();
            }
            else
            {
                // For example, ShapeThickness 4 at scaleLevel 2 gives 2.
                StrokeThinkness = panel.ShapeThickness / panel.scaleLevel;
                LineShapeModel line = new LineShapeModel(X1, Y1, pt.X, pt.Y);
                LineCollection.Add(line);
                // The click becomes the next edge's start, and X2,Y2 collapse onto it, so the
                // pending segment has zero length until the pointer moves.
                X1 = pt.X;
                Y1 = pt.Y;
                X2 = X1;
                Y2 = Y1;
                TextVisibility = Visibility.Collapsed;
            }
        }

        public override void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas, DesignPanel panel)
        {
            StrokeThinkness = panel.ShapeThickness / panel.scaleLevel;

            //图形属性
            X1 = itemStartPoint.X;
            Y1 = itemStartPoint.Y;
            X2 = point.X;
            Y2 = point.Y;
            WidthRatio = panel.WidthRatio;
            HeightRatio = panel.HeightRatio;
        }

        public override void MouseRightButtonDown()
        {
            // Does nothing unless a drawing is in progress with at least one edge, because the
            // closing edge needs LineCollection[0].
            if (!IsDrawing || LineCollection.Count == 0)
            {
            }
            else
            {
                // The closing edge runs from the current anchor back to the first edge's start
                // point.
                LineShapeModel line = new LineShapeModel(X1, Y1, _lineCollection[0].X1, _lineCollection[0].Y1);
                LineCollection.Add(line);
                IsDrawing = false;
                base.MouseRightButtonDown();
            }
        }

        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            // reportControl must be a PolygonRegion for the writes below.
            var polygonStructrue = reportControl as PolygonRegion;

            #region 修改model

            // The extremes start at opposite limits so the first edge sets them. With no edges
            // they stay at double.MaxValue and double.MinValue and are scaled as they are.
            // Example: edges (10,20)-(30,5) and (30,5)-(5,15), with both ratios 2, give P0 (10,10)
            // and P1 (60,40).
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var line in LineCollection)
            {
                minX = Math.Min(minX, Math.Min(line.X1, line.X2));
                minY = Math.Min(minY, Math.Min(line.Y1, line.Y2));
                maxX = Math.Max(maxX, Math.Max(line.X1, line.X2));
                maxY = Math.Max(maxY, Math.Max(line.Y1, line.Y2));
            }
            polygonStructrue.P0 = new Point(minX * panel.WidthRatio, minY * panel.HeightRatio);
            polygonStructrue.P1 = new Point(maxX * panel.WidthRatio, maxY * panel.HeightRatio);
            polygonStructrue.LineCollection = LineCollection;
            #endregion
        }

        #endregion
        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}

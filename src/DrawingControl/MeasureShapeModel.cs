/*
 * Tracks a straight measurement while it is dragged out. MouseDown sets both ends to the pressed
 * point. MouseMove fixes the first end at the drag start and moves the second to the pointer,
 * optionally locked to one axis. It then turns the offsets into calibrated width, height and
 * length for Text and also sends the length to CalibManager. SetReportItem stores the start and
 * end, multiplied by the panel ratios, as the MeasureRegion's P0 and P1.
 */
using System.Windows;
using SemiconductorVisionAlgorithm.SemiCalib;
using System;
using System.Windows.Controls;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 被编辑的测量对象
    /// </summary>
    public class MeasureShapeModel : ShapeModel
    {
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        /// <summary>
        /// Placeholder text that stays until the first MouseMove replaces it.
        /// </summary>
        private string _text = "Width:0.00mm    Height:0.00mm";
        private Visibility _textVisibility = Visibility.Collapsed;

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
        /// 文本中心点坐标X
        /// </summary>
        public double TextPosX
        {
            get
            {
                // The midpoint is multiplied by the ratio captured in MouseMove; both ratios are 0
                // before that, so the position is (0, 0).
                return (this.X1 + X2) / 2 * this.WidthRatio;
            }
        }

        /// <summary>
        /// 文本中心点坐标Y
        /// </summary>
        public double TextPosY
        {
            get
            {
                return (this.Y1 + Y2) / 2 * this.HeightRatio;
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public double FontSize
        {
            // Text and arrow heads scale with the stroke, so a thickness of 2 gives 6 for both.
            get => StrokeThinkness * 3;
        }
        public double ArrowSize => StrokeThinkness * 3;

        public DesignPanel panel { get; set; }
        /// <summary>
        /// 文本显示，宽度和高度的可视性
        /// </summary>
        public Visibility TextVisibility
        {
            get => _textVisibility;
            set
            {
                _textVisibility = value;
                RaisePropertyChanged(nameof(TextVisibility));
            }
        }

        public double WidthRatio { get; private set; }
        public double HeightRatio { get; private set; }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="pt">当前鼠标按下的点</param>
        public override void MouseDown(Point pt)
        {
            X1 = pt.X;
            Y1 = pt.Y;
            X2 = X1;
            Y2 = Y1;
        }

        public override void MouseMove(Point point, Point itemStartPoint,
            DrawingReportItem selectedReportItemType, System.Windows.Controls.Canvas drawingCanvas, DesignPanel panel)
        {
            X1 = itemStartPoint.X;
            Y1 = itemStartPoint.Y;

            // While the selection key is held, the smaller offset is dropped. From (0,0), a
            // pointer at (10,3) becomes (10,0) and one at (3,10) becomes (0,10); equal offsets
            // snap to the vertical.
            if (panel.isSelectionkeypressed)
            {
                if (Math.Abs(point.X - X1) > Math.Abs(point.Y - Y1))
                {
                    point.Y = Y1;
                }
                else
                {
                    point.X = X1;
                }
            }
            X2 = point.X;
            Y2 = point.Y;
            double scaleX = 1.0;
            double scaleY = 1.0;
            if (panel.CameraID != "")
            {
                CalibManager.Instance.get_pixel_scale(panel.CameraID, 0, ref scaleX, ref scaleY);
            }

            // Offsets are multiplied by the calibration scale and the panel ratio. With scale and
            // ratio 1, an offset of 30 by 40 gives width 30.000, height 40.000 and length 50.000.
            double width = Math.Abs((X2 - X1) * scaleX * panel.WidthRatio);
            double height = Math.Abs((Y2 - Y1) * scaleY * panel.HeightRatio);
            double length = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));


            // The unit comes from the Panel property, which may differ from the panel argument
            // used above.
            Text = $"  Length: {length:N3}{Panel.ScaleUnit}\n  Width:   {width:N3}{Panel.ScaleUnit}\n  Height:  {height:N3}{Panel.ScaleUnit}";
            // TextPosX and TextPosY have no setter, so they are announced explicitly below, after
            // the ratios they read are stored.
            this.WidthRatio = panel.WidthRatio;
            this.HeightRatio = panel.HeightRatio;

            RaisePropertyChanged(nameof(TextPosX));
            RaisePropertyChanged(nameof(TextPosY));
            character_for_algorithm(DrawingReportItem.Measure, length.ToString("0.000"));
        }

        /// <summary>
        /// 编辑时设置报表项属性，判断是移动，放大和缩小
        /// </summary>
        /// <param name="panel">设计器</param>
        /// <param name="reportControl">被编辑的报表项</param>
        public override void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {
            var measureRegion = reportControl as MeasureRegion;

            // Canvas points are turned into pixel coordinates through the panel ratios.
            measureRegion.P0 = new Point(start.X * panel.WidthRatio, start.Y * panel.HeightRatio);
            measureRegion.P1 = new Point(end.X * panel.WidthRatio, end.Y * panel.HeightRatio);
        }
        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Reports a measured value of the given item kind to the vision algorithm.
        /// </summary>
        private void character_for_algorithm(DrawingReportItem item, string value)
        {
            // The item kind is passed by its enum name, such as Measure, together with the value
            // string as the caller formatted it.
            CalibManager.Instance.character_for_algorithm(item.ToString(), value);
        }
    }
}

using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using ZalmeFen.Controls.ControlCanvas.Model;


namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 图形 类型
    /// </summary>
    public enum DrawingReportItem
    {
        /// <summary>
        /// The default value, so a new ShapeModel whose ItemType is never set matches no template.
        /// </summary>
        None = 0,
        /// <summary>
        /// 点
        /// </summary>
        Point = 1,
        /// <summary>
        /// 线段
        /// </summary>
        Line = 2,
        /// <summary>
        /// 矩形
        /// </summary>
        Rectangle = 3,

        /// <summary>
        /// 圆
        /// </summary>
        Circle = 4,

        /// <summary>
        /// 测试
        /// </summary>
        Measure = 5,

        /// <summary>
        /// 多边形
        /// </summary>
        Polygon = 6,
        /// <summary>
        /// 角度
        /// </summary>
        MeasureAngle = 7,

        /// <summary>
        /// H测试形状 类型
        /// </summary>
        MeasureHShape = 8

    }

    /// <summary>
    /// 大小改变
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReportItemControlSizeHandler(object sender, EventArgs e);

    /// <summary>
    /// 选择
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ReportItemSelectedEvent(object sender, SelectedItemEventArgs e);


    /// <summary>
    /// 图形的基类 继承INotifyPropertyChanged 不表示为刷新
    /// </summary>
    public class ShapeModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The default stroke width is 1 until it is set.
        /// </summary>
        private double _strokeThinkness = 1;     //边框的大小

        /// <summary>
        /// 元素的类型
        /// </summary>
        public DrawingReportItem ItemType { get; set; }

        /// <summary>
        /// 图形的边框大小
        /// </summary>
        public double StrokeThinkness
        {
            // Every set raises PropertyChanged, even when the value is unchanged.
            get
            {
                return _strokeThinkness;
            }
            set
            {
                _strokeThinkness = value;
                RaisePropertyChanged("StrokeThinkness");
            }
        }


        /// <summary>
        /// 设计面板
        /// </summary>
        public DesignPanel Panel { get; set; }

        /// <summary>
        /// Shapes start hidden until ShapeVisiable is set true.
        /// </summary>
        private bool _shapeVisiable = false;
        /// <summary>
        /// 是否可见
        /// </summary>
        public bool ShapeVisiable
        {
            get
            {
                return _shapeVisiable;
            }

            set
            {
                _shapeVisiable = value;
                RaisePropertyChanged("ShapeVisiable");
            }
        }




        /// <summary>
        /// 要选中的图形位置发生变化
        /// </summary>
        /// <param name="point"></param>
        /// <param name="itemStartPoint"></param>
        /// <param name="selectedReportItemType"></param>
        /// <param name="drawingCanvas"></param>
        public virtual void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas)
        {

        }

        /// <summary>
        /// 要选中的图形位置发生变化
        /// </summary>
        /// <param name="point"></param>
        /// <param name="itemStartPoint"></param>
        /// <param name="selectedReportItemType"></param>
        /// <param name="drawingCanvas"></param>
        /// <param name="panel">如拷贝部份元素，需要传过来画布</param>
        public virtual void MouseMove(Point point, Point itemStartPoint, DrawingReportItem selectedReportItemType, Canvas drawingCanvas, DesignPanel panel = null)
        {

        }

        /// <summary>
        /// 模拟鼠标点击一下，相当于MouseDown 和MouseUp 组合
        /// </summary>
        public virtual void MouseDown(Point pt)
        {
        }


        /// <summary>
        /// 鼠标右击
        /// </summary>
        public virtual void MouseRightButtonDown()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local first keeps a subscriber that leaves between the check
        /// and the call from causing a null call.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The base version does nothing; subclasses bind the shape to a panel region and its start
        /// and end points.
        /// </summary>
        public virtual void SetReportItem(DesignPanel panel, RegionBase reportControl, Point start, Point end)
        {

        }
    }
}

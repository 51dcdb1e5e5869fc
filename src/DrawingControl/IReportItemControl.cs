using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 绘图元素接口
    /// </summary>
    public interface IReportItemControl
    {
        /// <summary>
        /// ID
        /// </summary>
        int ID { get; set; }      
        /// <summary>
        /// 面板
        /// </summary>
        DesignPanel Panel { get; set; }


        /// <summary>
        /// 额外的基本属性信息
        /// </summary>
        PrimShape Shape { get; set; }

        /// <summary>
        /// 使用宽度边框
        /// </summary>
        double BorderThickness { get; set; }
        /// <summary>
        /// Item名称
        /// </summary>
        string ItemName { get; set; }

        /// <summary>
        /// Item顶部间距
        /// </summary>
        double ItemTop { get; set; }

        /// <summary>
        /// Item左面的距离
        /// </summary>
        double ItemLeft { get; set; }

        /// <summary>
        /// Item高度
        /// </summary>
        double ItemHeight { get; set; }

        /// <summary>
        /// Item的宽度
        /// </summary>
        double ItemWidth { get; set; }

        /// <summary>
        /// 角度
        /// </summary>
        double Angle { get; set; }


        /// <summary>
        /// 该项距离顶部画布间距
        /// </summary>
        double PixTop { get; set; }

        /// <summary>
        /// 该项距离左面画布间距
        /// </summary>
        double PixLeft { get; set; }

        /// <summary>
        /// 该项的高度
        /// </summary>
        double PixHeight { get; set; }

        /// <summary>
        /// 该项所占宽度
        /// </summary>
        double PixWidth { get; set; }

        /// <summary>
        /// 当前项是否显示
        /// </summary>
        bool IsItemSelected { get; set; }

        /// <summary>
        /// 是否获得焦点
        /// </summary>
        bool IsFocusedItem { get; set; }

        /// <summary>
        /// 父类Parent(容器Canvas)
        /// </summary>
        Canvas Parent { get; set; }

        /// <summary>
        /// 设计元素类型
        /// </summary>
        DrawingReportItem ItemType { get; }

        /// <summary>
        /// 元素选择事件
        /// </summary>
        event ReportItemSelectedEvent ReportItemSelected;

        /// <summary>
        /// 添加元素事件
        /// </summary>
        event ReportItemControlSizeHandler ReportItemSizeChanged;        
        /// <summary>
        /// 通知形状发生变化
        /// </summary>
        void RaiseReportItemSizeChangedEvent();

        /// <summary>
        /// 若该点击在图形内，则返回true
        /// </summary>
        /// <param name="pt">点击的点</param>
        /// <returns></returns>
        bool Contain(System.Windows.Point pt);

        /// <summary>
        /// This is the brush used to draw the item's border.
        /// </summary>
        System.Windows.Media.Brush BrushBorder { get; set; }


    }
}

/*
 * Chooses a DataTemplate for an item by reading the ItemType of a ShapeModel and returning the
 * matching template property. Those properties are assigned from outside and stay null until then.
 * The checks run in order and return at the first match. A null item, DrawingReportItem.None, or
 * any other value that matches no check gives null.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{

    /// <summary>
    /// A type whose template property was never assigned also gets null, since SelectTemplate
    /// returns that property as it stands.
    /// </summary>
    public class ShapeContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 矩形模板
        /// </summary>
        public DataTemplate RectTemplate { get; set; }

        /// <summary>
        /// 圆形模板
        /// </summary>
        public DataTemplate CircleTemplate { get; set; }

        /// <summary>
        /// 线模板
        /// </summary>
        public DataTemplate LineTemplate { get; set; }

        /// <summary>
        /// 点模板
        /// </summary>
        public DataTemplate PointTemplate { get; set; }

        /// <summary>
        /// 测量模板
        /// </summary>
        public DataTemplate MeasureTemplate { get; set; }

        /// <summary>
        /// 多边形 模板
        /// </summary>
        public DataTemplate PolygonTemplate { get; set; }

        /// <summary>
        /// 测角模版
        /// </summary>
        public DataTemplate MeasureAngleTemplate { get; set; }

        /// <summary>
        /// 测H模版
        /// </summary>
        public DataTemplate MeausreHTemplate { get; set; }

        /// <summary>
        /// 重载实现DatatempleSeletor的选择属性
        /// 根据item不同的类型返回对应的模板
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item stops here, before the cast, so no template is applied to it.
            if (item == null)
                return null;

            ShapeModel shape = item as ShapeModel;
            if (shape.ItemType == DrawingReportItem.Line)
            {
                return LineTemplate;
            }
            if (shape.ItemType == DrawingReportItem.Rectangle)
            {
                return RectTemplate;
            }
            if (shape.ItemType == DrawingReportItem.Circle)
            {
                return CircleTemplate;
            }


            if (shape.ItemType == DrawingReportItem.Point)
            {
                return PointTemplate;

            }
            if (shape.ItemType == DrawingReportItem.Measure)
            {
                return MeasureTemplate;
            }
            if (shape.ItemType == DrawingReportItem.Polygon)
            {
                return PolygonTemplate;
            }

            if (shape.ItemType == DrawingReportItem.MeasureAngle)
            {
                return MeasureAngleTemplate;
            }
            // MeasureHShape maps to the property spelled MeausreHTemplate, so markup that sets it
            // must use that exact name.
            if (shape.ItemType == DrawingReportItem.MeasureHShape)
            {
                return MeausreHTemplate;
            }
            // DrawingReportItem.None and any value outside the listed cases end here with no
            // template.
            return null;
        }
    }
}

/*
 * Chooses a DataTemplate for a drawing object from its exact runtime type instead of a type field.
 * It compares item.GetType() with each drawing class in turn and returns the first matching
 * template property. Because the test is exact type equality, a class derived from one of these
 * types matches none of them. Such a class, like any unlisted type, gets null.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{

    public class ShapeDrawingTemplateSeletor : DataTemplateSelector
    {
        /// <summary>
        /// 十字
        /// </summary>
        public DataTemplate CrosingTemplate { get; set; }

        /// <summary>
        /// 文本
        /// </summary>
        public DataTemplate TextTemplate { get; set; }

        /// <summary>
        /// 线
        /// </summary>
        public DataTemplate LineTemplate { get; set; }

        /// <summary>
        /// 点
        /// </summary>
        public DataTemplate PointTemplate { get; set; }

        /// <summary>
        /// 矩形Gdi
        /// </summary>
        public DataTemplate RectTemplate { get; set; }

        /// <summary>
        /// 有角度矩形模板
        /// </summary>
        public DataTemplate Rect2Template { get; set; }



        /// <summary>
        /// 测量模版
        /// </summary>
        public DataTemplate MeasureTemplate { get; set; }

        /// <summary>
        /// 多边形模版
        /// </summary>
        public DataTemplate PolygonTemplate { get; set; }

        /// <summary>
        /// 圆模版
        /// </summary>
        public DataTemplate CircleTemplate { get; set; }

        /// <summary>
        /// 测角模版
        /// </summary>
        public DataTemplate MeasureAngleTemplate { get; set; }

        /// <summary>
        /// H测试模版
        /// </summary>
        public DataTemplate MeasureHTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // GetType is called on item directly, so item must be non-null when this method runs.
            // Only an object whose type is exactly ShapeDrawing gets the cross template, not a
            // type derived from it.
            if (item.GetType() == typeof(ShapeDrawing))
            {
                return CrosingTemplate;
            }
            if (item.GetType() == typeof(TextShapeDrawing))
            {
                return TextTemplate;
            }
            if (item.GetType() == typeof(LineShapeDrawing))
            {
                return LineTemplate;
            }
            // RectShape2Drawing is tested before RectShapeDrawing. Each test is exact equality, so
            // swapping the two checks would not change which template either type gets.
            if (item.GetType() == typeof(RectShape2Drawing))
            {
                return Rect2Template;
            }
            if (item.GetType() == typeof(RectShapeDrawing))
            {
                return RectTemplate;
            }
            if (item.GetType() == typeof(PointShapeDrawing))
            {
                return PointTemplate;
            }
            if (item.GetType() == typeof(MeasureShapeDrawing))
            {
                return MeasureTemplate;
            }
            if (item.GetType() == typeof(PolygonShapeDrawing))
            {
                return PolygonTemplate;
            }
            if (item.GetType() == typeof(CircleShapeDrawing))
            {
                return CircleTemplate;
            }

            if (item.GetType() == typeof(MeasureAngleShapeDrawing))
            {
                return MeasureAngleTemplate;
            }
            if (item.GetType() == typeof(MeasureHShapeDrawing))
            {
                return MeasureHTemplate;
            }

            // Any type not listed above returns null, and the container argument is never
            // consulted.
            return null;

        }
    }
}

/*
 * Draws a rectangle outline on a CordControl between the inherited corner X,Y and a second corner
 * X1,Y1. Changing X1 or Y1 calls OnPropertyChange through the shared callback.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class RectShapeControl : CordControl
    {
        #region 终点X坐标属性

        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(RectShapeControl), new PropertyMetadata(0.0, PropertyChangedCallback));

        public double X1
        {
            get => (double)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        #endregion
        #region 终点Y坐标属性
        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(RectShapeControl), new PropertyMetadata(0.0, PropertyChangedCallback));

        public double Y1
        {
            get => (double)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }
        #endregion

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sample = d as RectShapeControl;
            sample.OnPropertyChange();
        }

        /// <summary>
        /// 同时根据座标和长宽渲染图片
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Min and Abs let the corners come in any order: X 50, X1 10, Y 30 and Y1 70, with
            // both ratios 2, give a rect at (5,15) sized 20 by 20. The null fill leaves only the
            // outline.
            drawingContext.DrawRectangle(null, new Pen(FillColor, GetScaledLineWidth(3, this.WidthRatio)), new Rect(Math.Min(X, X1) / (this.WidthRatio), Math.Min(Y, Y1) / (this.HeightRatio), Math.Abs((X1 - X)) / (this.WidthRatio), Math.Abs((Y1 - Y)) / (this.HeightRatio)));
        }
    }
}

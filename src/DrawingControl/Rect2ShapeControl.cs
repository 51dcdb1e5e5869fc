/*
 * Draws the outline of a rotated rectangle from a centre, two half sizes and an angle in radians.
 * These are all dependency properties, and a change to any of them runs OnPropertyChange through
 * one shared static callback. OnRender divides each value by the inherited WidthRatio or
 * HeightRatio. It pushes a rotation about the scaled centre, then a shift back by the scaled half
 * sizes, and strokes the rectangle with no fill.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 有角度矩形
    /// </summary>
    
    public class Rect2ShapeControl : CordControl
    {
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(Rect2ShapeControl), new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChangedCallback)));
        /// <summary>
        /// All five properties default to 0 and share the same change callback, so a new control
        /// has zero size until the half sizes are set.
        /// </summary>
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(Rect2ShapeControl), new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChangedCallback)));
        public static readonly DependencyProperty HalfWidthProperty = DependencyProperty.Register("HalfWidth", typeof(double), typeof(Rect2ShapeControl), new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChangedCallback)));
        public static readonly DependencyProperty HalfHeigthProperty = DependencyProperty.Register("HalfHeigth", typeof(double), typeof(Rect2ShapeControl), new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChangedCallback)));
        /// <summary>
        /// Angle is kept in radians, while RotateTransform expects degrees; OnRender does the
        /// conversion.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Rect2ShapeControl), new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChangedCallback)));

        
        /// <summary> 
        /// 中心点X位置
        /// </summary>
        public double CenterX
        {
            get { return (double)GetValue(CenterXProperty); }
            set { SetValue(CenterXProperty, value); }
        }


        /// <summary>
        /// 中心点Y位置
        /// </summary>
        public double CenterY
        {
            get { return (double)GetValue(CenterYProperty); }
            set { SetValue(CenterYProperty, value); }
        }
        /// <summary>
        /// 一半宽度
        /// </summary>
        public double HalfWidth
        {
            get { return (double)GetValue(HalfWidthProperty); }
            set { SetValue(HalfWidthProperty, value); }
        }

        /// <summary>
        /// 一半高度
        /// </summary>
        public double HalfHeigth
        {
            get { return (double)GetValue(HalfHeigthProperty); }
            set { SetValue(HalfHeigthProperty, value); }
        }

        /// <summary>
        /// 弧度
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Each property change calls OnPropertyChange once, so setting all five values in a row
        /// makes five calls.
        /// </summary>
        static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as Rect2ShapeControl;
            shape.OnPropertyChange();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Angle is in radians and is turned into degrees with its sign flipped. For example,
            // 0.5 rad becomes a rotation of about -28.65°. The pivot is the scaled centre.
            drawingContext.PushTransform(new RotateTransform(-Angle * 180 / Math.PI, CenterX / WidthRatio, CenterY / HeightRatio));
            // The rectangle below is laid out with its top-left corner at the centre, so this
            // shift recentres it. For example, HalfWidth=10 and HalfHeigth=5 with both ratios at 1
            // move a rectangle that starts at (50,40) to start at (40,35). It is pushed after the
            // rotation, so it applies to the rectangle before the rotation about the centre.
            drawingContext.PushTransform(new TranslateTransform(-HalfWidth / WidthRatio, -HalfHeigth / HeightRatio));

            // Width and height are twice the half sizes. For example, HalfWidth=10 with
            // WidthRatio=1 gives a width of 20.
            Rect rect = new Rect(CenterX / WidthRatio, CenterY / HeightRatio, HalfWidth / WidthRatio * 2, HalfHeigth / HeightRatio * 2);
            // The null brush leaves the inside unfilled. The pen width comes from
            // GetScaledLineWidth, given 0.2 and WidthRatio.
            drawingContext.DrawRectangle(null, new Pen(FillColor, GetScaledLineWidth(0.2, WidthRatio)), rect);

            
        }
    }
}

/*
 * Draws a text string at (X, Y), scaled by the inherited WidthRatio and HeightRatio, in Arial at
 * TextFontSize using FillColor. Text defaults to an empty string and TextFontSize defaults to 10.
 * A change to either runs OnPropertyChange through the shared static callback.
 */
using ZalmeFen.Controls.ControlCanvas.Model;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    /// <summary>
    /// 文本
    /// </summary>
    public class TextStringControl : CordControl
    {
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextStringControl), new PropertyMetadata("", new PropertyChangedCallback(PropertyChangedCallback)));


        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty TextFontSizeProperty = DependencyProperty.Register("TextFontSize", typeof(double), typeof(TextStringControl), new PropertyMetadata(10.0, new PropertyChangedCallback(PropertyChangedCallback)));



        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// 文字大小
        /// </summary>
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = d as TextStringControl;
            shape.OnPropertyChange();
        }


        protected override void OnRender(DrawingContext drawingContext)
        {

            // Formatting uses the current thread's culture. The font size is not divided by the
            // ratios, so the text keeps its size when the position is scaled. FormattedText throws
            // ArgumentNullException if Text is null.
            FormattedText formattedText = new FormattedText(Text, Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Arial"), TextFontSize, FillColor);


            // The point is the top-left of the text box. For example, X=100 with WidthRatio=2 puts
            // the left edge at 50.
            drawingContext.DrawText(formattedText, new Point(X / WidthRatio, Y / HeightRatio));
        }



    }
}

/*
 * Base control for canvas markers. It exposes X and Y, per-axis WidthRatio and HeightRatio, a fill
 * brush and an optional line width as dependency properties. Each of these registers the same
 * change callback, which calls InvalidateVisual so that a subclass's OnRender runs again with the
 * new values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class CordControl : Control
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(CordControl),
                new PropertyMetadata(0.0, PropertyChangedCallback));
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(CordControl),
                new PropertyMetadata(0.0, PropertyChangedCallback));
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }

        /// <summary>
        /// Shared change handler for the base properties. They are registered with CordControl as
        /// owner, so d is a CordControl or one of its subclasses.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CordControl sender = d as CordControl;
            sender.OnPropertyChange();
        }

        public static readonly DependencyProperty WidthRatioProperty = DependencyProperty.Register("WidthRatio", typeof(double), typeof(CordControl),
                        new PropertyMetadata(1.0, PropertyChangedCallback));
        public double WidthRatio { get { return (double)GetValue(WidthRatioProperty); } set { SetValue(WidthRatioProperty, value); } }

        public static readonly DependencyProperty HeightRatioProperty = DependencyProperty.Register("HeightRatio", typeof(double), typeof(CordControl),
                new PropertyMetadata(1.0, PropertyChangedCallback));
        public double HeightRatio { get { return (double)GetValue(HeightRatioProperty); } set { SetValue(HeightRatioProperty, value); } }

        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(Brush), typeof(CordControl),
                        new PropertyMetadata(Brushes.Blue, PropertyChangedCallback));
        public Brush FillColor { get { return (Brush)GetValue(FillColorProperty); } set { SetValue(FillColorProperty, value); } }

        /// <summary>
        /// NaN means the width is not set. While LineWidth stays NaN, width calculations fall back
        /// to a default supplied by the caller.
        /// </summary>
        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(CordControl),
                        new PropertyMetadata(double.NaN, PropertyChangedCallback));
        public double LineWidth { get { return (double)GetValue(LineWidthProperty); } set { SetValue(LineWidthProperty, value); } }

        /// <summary>
        /// Uses LineWidth when it is set and defaultLineWidth otherwise, then divides by ratio so
        /// the stroke gets thinner as the ratio grows. A default of 3 with ratio 2 gives 1.5. A
        /// ratio of zero or below returns the base width without dividing.
        /// </summary>
        protected double GetScaledLineWidth(double defaultLineWidth, double ratio)
        {
            var baseWidth = double.IsNaN(LineWidth) ? defaultLineWidth : LineWidth;

            if (ratio <= 0)
            {
                return baseWidth;
            }
            else return baseWidth / ratio;
        }

        /// <summary>
        /// This only queues a new render pass; WPF calls OnRender later, not inside this call.
        /// </summary>
        public void OnPropertyChange()
        {
            InvalidateVisual();
        }
    }
}

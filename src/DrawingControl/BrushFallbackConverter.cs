/*
 * Returns the first bound value that is a Brush, scanning in binding order and skipping nulls and
 * non-brushes. If none is found, or values is null, it returns Brushes.Blue. It converts one way
 * only, and ProvideValue returns the instance so XAML can use it inline.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class BrushFallbackConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    var brush = values[i] as Brush;
                    if (brush != null)
                        return brush;
                }
            }
            //Fallback Brush
            return Brushes.Blue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}

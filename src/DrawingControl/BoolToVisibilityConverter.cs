/*
 * Converts a boolean to Visibility for XAML bindings. True shows the element, false gives
 * FalseState (Collapsed unless set), and Invert swaps the two; ConvertBack maps Visible to true,
 * flipped by Invert.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public bool Invert { get; set; }
        public Visibility FalseState { get; set; }

        public BoolToVisibilityConverter()
        {
            FalseState = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The == operator binds tighter than ^, so this reads as value ^ !Invert. With true
            // and Invert false, true ^ true is false, so the result is Visible.
            return ((System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) ^ Invert == false) ? FalseState : Visibility.Visible);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((Visibility)value == Visibility.Visible) ^ Invert;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}

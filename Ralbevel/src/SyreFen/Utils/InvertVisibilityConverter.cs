/*
 * Turns Collapsed into Visible, and both Visible and Hidden into Collapsed, for bindings whose
 * target type is Visibility; other targets throw, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace SyreFen.Utils
{
    public class InvertVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (targetType == typeof(Visibility))
            {
                // The value must be a boxed Visibility, or the cast throws.
                return (Visibility)value == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }

            throw new InvalidOperationException("Converter can only convert to value of type Visibility.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

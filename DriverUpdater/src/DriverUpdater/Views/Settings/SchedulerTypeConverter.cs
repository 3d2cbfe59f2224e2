using System;
using System.Globalization;
using System.Windows.Data;

namespace DriverUpdater.Views
{
    /// <summary>
    /// Ticks the scheduler type's radio button whose ConverterParameter is the SchedulerType value,
    /// and sets that value when the button is ticked.
    /// </summary>
    public class SchedulerTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? int.Parse(parameter.ToString()) : Binding.DoNothing;
        }
    }
}

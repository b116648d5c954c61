using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeRel.Common.Converters
{
    /// <summary>
    /// True when a value is there: not null and, for text, not empty. ConverterParameter=True
    /// inverts the result.
    /// </summary>
    public class AvailableBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isAvailable = value is string text ? !string.IsNullOrEmpty(text) : value != null;
            return bool.TryParse(parameter?.ToString(), out var invert) && invert ? !isAvailable : isAvailable;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}

/*
 * Negates a bound bool both ways, so ConvertBack simply reuses Convert.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeRel.Common.Converters
{
    /// <summary>
    /// Negates a bool, both ways.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that is not a bool counts as false, so it converts to true.
            return !(value is bool boolValue && boolValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}

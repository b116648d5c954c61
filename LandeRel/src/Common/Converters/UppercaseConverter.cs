using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeRel.Common.Converters
{
    /// <summary>
    /// The text in upper case (invariant casing); null stays null.
    /// </summary>
    public class UppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

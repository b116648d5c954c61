/*
 * Maps a bool binding to an int when the target property is int: true gives Value and anything
 * else gives 0. Other targets get the value unchanged, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    [ContentProperty(nameof(Value))]
    public class BoolToIntTypeConverter : IValueConverter
    {
        public int Value { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(int))
            {
                // Parsing the string form accepts real bools and text such as "True"; a null value
                // fails to parse and yields 0.
                if (bool.TryParse(value?.ToString(), out var boolValue))
                {
                    return boolValue ? Value : 0;
                }
                else
                {
                    return 0;
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using LandeRel.Common.Extensions;
using Xamarin.Forms;

namespace LandeRel.Common.Converters
{
    /// <summary>
    /// An image name, file path or URL to an ImageSource (see ImageSourceEx.FromPath); an
    /// ImageSource passes through, null or "" gives no image.
    /// </summary>
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as ImageSource ?? (value is string path && path.Length > 0 ? ImageSourceEx.FromPath(path) : null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

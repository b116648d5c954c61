using System;
using System.IO;
using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Image sources from paths and bytes.
    /// </summary>
    public static class ImageSourceEx
    {
        /// <summary>
        /// An http(s) URL loads from the web, a "file://" URL or a path from the file, any other
        /// name from the app's images.
        /// </summary>
        public static ImageSource FromPath(string path)
        {
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return ImageSource.FromUri(uri);
            }

            return ImageSource.FromFile(uri?.IsFile == true ? uri.LocalPath : path);
        }

        public static ImageSource FromByteArray(byte[] bytes)
        {
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}

/*
 * A WebView that adds a bindable string Uri property with a null default.
 */
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class PdfView : WebView
    {
        /// <summary>
        /// This class only stores Uri; it never assigns the WebView Source itself.
        /// </summary>
        public static readonly BindableProperty UriProperty =
                BindableProperty.Create("Uri", typeof(string), typeof(PdfView), null);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}

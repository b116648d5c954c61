using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Image whose opaque pixels a platform renderer draws in TintColor.
    /// </summary>
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(
            nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}

/*
 * Gives a content view a shadow offset and a shadow color as bindable properties, so both can be
 * set or bound from XAML; the class only stores these values and draws nothing itself.
 */
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class ShadowView : ContentView
    {
        /// <summary>
        /// The default is picked once, when the type is first initialized: 8 units downward on
        /// Android and 3 on every other platform, with no horizontal shift.
        /// </summary>
        public static readonly BindableProperty ShadowOffsetProperty =
            BindableProperty.Create(propertyName: nameof(ShadowOffsetProperty),
                                    returnType: typeof(Size),
                                    declaringType: typeof(ShadowView),
                                    Device.RuntimePlatform == Device.Android ? new Size(0, 8) : new Size(0, 3),
                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ShadowColorProperty =
            BindableProperty.Create(propertyName: nameof(ShadowColorProperty),
                                    returnType: typeof(Color),
                                    declaringType: typeof(ShadowView),
                                    Colors.WeltaviaMidGray,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Both properties read and write through GetValue and SetValue, so bindings see each
        /// change.
        /// </summary>
        public Size ShadowOffset
        {
            get => (Size)GetValue(ShadowOffsetProperty);
            set => SetValue(ShadowOffsetProperty, value);
        }

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class NavigationContentPage : BaseContentPage
    {
        public NavigationContentPage()
        {
        }

        /// <summary>
        /// Bindable flag, false by default, so pages keep the navigation shadow unless they opt
        /// out.
        /// </summary>
        public static readonly BindableProperty HideNavigationShadowProperty
            = BindableProperty.Create(nameof(HideNavigationShadowProperty), typeof(bool), typeof(BaseContentPage), false, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets whether the page hides it's navigation shadow
        /// </summary>
        public bool HideNavigationShadow
        {
            get => (bool)GetValue(HideNavigationShadowProperty);
            set => SetValue(HideNavigationShadowProperty, value);
        }

        /// <summary>
        /// False by default; set it on pages that must leave room for the top safe area inset.
        /// </summary>
        public static readonly BindableProperty HasSafeAreaInsetsTopProperty
            = BindableProperty.Create(nameof(HasSafeAreaInsetsTopProperty), typeof(bool), typeof(BaseContentPage), false, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets whether the page has safe area insets at the top
        /// </summary>
        public bool HasSafeAreaInsetsTop
        {
            get => (bool)GetValue(HasSafeAreaInsetsTopProperty);
            set => SetValue(HasSafeAreaInsetsTopProperty, value);
        }
    }
}

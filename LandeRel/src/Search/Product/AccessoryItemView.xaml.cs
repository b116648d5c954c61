/*
 * A Grid-based view whose layout comes from compiled XAML, built in its constructor, and which
 * exposes one bindable boolean, ShowSeparator.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessoryItemView : Grid
    {
        #region ShowSeparatorProperty

        #region Public property

        /// <summary>
        /// Defaults to true, so it reads true until a binding or setter supplies false; bindings
        /// flow one way by default.
        /// </summary>
        public static readonly BindableProperty ShowSeparatorProperty =
            BindableProperty.Create(nameof(ShowSeparator), typeof(bool), typeof(AccessoryItemView), true,
                BindingMode.OneWay);

        #region Getter/Setter

        public bool ShowSeparator
        {
            // Goes through the bindable store rather than a field, so bindings and styles see each
            // change.
            get => (bool) GetValue(ShowSeparatorProperty);
            set => SetValue(ShowSeparatorProperty, value);
        }

        #endregion getter/setter

        #endregion Public property

        #endregion ShowSeparatorProperty

        #region LifeCycle

        public AccessoryItemView()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();

        }

        #endregion
    }
}

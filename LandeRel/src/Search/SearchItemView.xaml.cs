/*
 * A search result view with two bindable flags that show or hide a type label and a menu image.
 * Each flag's change callback copies the current value onto its element. The constructor does the
 * same once after InitializeComponent, so both elements start hidden under the false defaults.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchItemView : Grid
    {
        /// <summary>
        /// The propertyChanged callback fires only when the value actually changes, so keeping the
        /// default false never invokes it; the constructor handles that initial state.
        /// </summary>
        public static readonly BindableProperty ShowItemTypeProperty =
            BindableProperty.Create(
                propertyName: "ShowItemType",
                returnType: typeof(bool),
                declaringType: typeof(SearchItemView),
                defaultValue: false,
                propertyChanged: OnShowItemTypePropertyChanged);

        public bool ShowItemType
        {
            get => (bool)GetValue(ShowItemTypeProperty);
            set => SetValue(ShowItemTypeProperty, value);
        }

        public static readonly BindableProperty ShowContextMenuProperty =
            BindableProperty.Create(
                propertyName: "ShowContextMenu",
                returnType: typeof(bool),
                declaringType: typeof(SearchItemView),
                defaultValue: false,
                propertyChanged: OnShowContextMenuPropertyChanged);

        public bool ShowContextMenu
        {
            get => (bool)GetValue(ShowContextMenuProperty);
            set => SetValue(ShowContextMenuProperty, value);
        }

        public SearchItemView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns mItemTypeLabel and mMenuImage from
            // the XAML; earlier, both would be null.
            UpdateShowItemType();
            UpdateShowContextMenu();
        }

        private static void OnShowItemTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SearchItemView)bindable).UpdateShowItemType();
        }

        private void UpdateShowItemType()
        {
            // IsVisible false keeps the label in the grid but drops it from layout and input.
            mItemTypeLabel.IsVisible = ShowItemType;
        }

        private static void OnShowContextMenuPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SearchItemView)bindable).UpdateShowContextMenu();
        }

        private void UpdateShowContextMenu()
        {
            // Shows the menu image only while ShowContextMenu is true.
            mMenuImage.IsVisible = ShowContextMenu;
        }
    }
}

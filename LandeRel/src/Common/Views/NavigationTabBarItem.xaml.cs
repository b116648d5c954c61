/*
 * A bottom tab bar button that recomputes its icon, border colour and border width from its
 * bindable properties. Every bindable property here shares one static change callback, which calls
 * UpdateControl. IsEnabled is inherited and has no such callback, so its changes are caught by the
 * instance OnPropertyChanged override instead. UpdateControl picks the icon from the enabled and
 * selected state, then sets the border from SelectedColor and IsFixableBorder.
 */
using System;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    public partial class NavigationTabBarItem : Button
    {
        /// <summary>
        /// The change callback runs only when a value actually changes, not for defaults. The
        /// control is therefore not updated until some property is set.
        /// </summary>
        public static readonly BindableProperty SelectedProperty
            = BindableProperty.Create(nameof(Selected), typeof(bool), typeof(NavigationTabBarItem), false, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty SelectedColorProperty
            = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(NavigationTabBarItem), Colors.WeltaviaBlue, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty UnselectedColorProperty
            = BindableProperty.Create(nameof(UnselectedColor), typeof(Color), typeof(NavigationTabBarItem), Colors.WeltaviaMidGray, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty SelectedIconProperty
            = BindableProperty.Create(nameof(SelectedIcon), typeof(string), typeof(NavigationTabBarItem), null, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty UnselectedIconProperty
            = BindableProperty.Create(nameof(UnselectedIcon), typeof(string), typeof(NavigationTabBarItem), null, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty InActiveIconProperty
            = BindableProperty.Create(nameof(InActiveIcon), typeof(string), typeof(NavigationTabBarItem), null, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty TitleProperty
            = BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationTabBarItem), null, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty IsFixableBorderProperty
            = BindableProperty.Create(nameof(IsFixableBorder), typeof(bool), typeof(NavigationTabBarItem), true, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty CornerRadiusButtonProperty
               = BindableProperty.Create(nameof(CornerRadiusButton), typeof(int), typeof(NavigationTabBarItem), 0, BindingMode.TwoWay, propertyChanged: OnPropertyChanged);
        public NavigationTabBarItem()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so it overrides any background set in the XAML.
            BackgroundColor = Color.White;
        }
        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public Color UnselectedColor
        {
            get => (Color)GetValue(UnselectedColorProperty);
            set => SetValue(UnselectedColorProperty, value);
        }

        public string SelectedIcon
        {
            get => (string)GetValue(SelectedIconProperty);
            set => SetValue(SelectedIconProperty, value);
        }

        public string UnselectedIcon
        {
            get => (string)GetValue(UnselectedIconProperty);
            set => SetValue(UnselectedIconProperty, value);
        }

        public string InActiveIcon
        {
            get => (string)GetValue(InActiveIconProperty);
            set => SetValue(InActiveIconProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool IsFixableBorder
        {
            get => (bool)GetValue(IsFixableBorderProperty);
            set => SetValue(IsFixableBorderProperty, value);
        }

        public int CornerRadiusButton
        {
            get => (int)GetValue(CornerRadiusButtonProperty);
            set => SetValue(CornerRadiusButtonProperty, value);
        }

        /// <summary>
        /// Shared by all nine properties. The cast holds because each property is registered with
        /// NavigationTabBarItem as its declaring type.
        /// </summary>
        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NavigationTabBarItem)bindable).UpdateControl();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled changes arrive here by name. The comparison ignores case, and a null name
            // does not match.
            if (string.Equals(propertyName, nameof(IsEnabled), StringComparison.InvariantCultureIgnoreCase) == true)
                UpdateControl();
        }

        void UpdateControl()
        {
            string imageName;
            // Disabled items ignore selection and show InActiveIcon, falling back to
            // UnselectedIcon when no inactive icon is set.
            if (!IsEnabled)
                imageName = InActiveIcon ?? UnselectedIcon;
            else
                imageName = Selected ? SelectedIcon : UnselectedIcon;

            // The icon name is turned into an image source through ImageSource's implicit
            // conversion from string.
            ImageSource = imageName;
            // The border always uses SelectedColor, even when unselected, so selection shows only
            // through the width.
            BorderColor = SelectedColor;
            // With IsFixableBorder on, a selected item gets a border 2 wide and an unselected one
            // 0.5. With it off, the border width is 0 in both states.
            if (IsFixableBorder)
                BorderWidth = Selected ? 2 : 0.5;
            else
                BorderWidth = 0;
        }
    }
}

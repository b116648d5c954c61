/*
 * A label that works as one tab: the constructor fixes its text layout and turns taps into
 * Clicked, and the Selected bindable property recolours the text through OnSelectedChanged and
 * UpdateColor, so setting Selected in code or by binding has the same effect.
 */
using System;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Text tab of a TabBarControl: a tap raises Clicked, and the selected tab is drawn in blue.
    /// </summary>
    public class TabBarItem : Label
    {
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(
            nameof(Selected), typeof(bool), typeof(TabBarItem), false, propertyChanged: OnSelectedChanged);

        public event EventHandler Clicked;

        public TabBarItem()
        {
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalTextAlignment = TextAlignment.Center;
            Padding = new Thickness(4, 13);
            FontSize = 14;
            // UpdateColor is called once here because the property-changed callback fires only on
            // a change, so the default of false would otherwise leave TextColor unset.
            UpdateColor();

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tapGesture);
        }

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        private static void OnSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabBarItem)bindable).UpdateColor();
        }

        private void UpdateColor()
        {
            TextColor = Selected ? Colors.WeltaviaBlue : Colors.WeltaviaMidGray;
        }
    }
}

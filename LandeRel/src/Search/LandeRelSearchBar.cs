using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace LandeRel.Search
{
    /// <summary>
    /// SearchBar whose platform renderer reports the keyboard size and runs BackCommand when the
    /// close icon is tapped.
    /// </summary>
    public class LandeRelSearchBar : SearchBar
    {
        public static readonly BindableProperty SearchEntryColorProperty = BindableProperty.Create(
            nameof(SearchEntryColor), typeof(Color), typeof(LandeRelSearchBar), Color.Default);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(LandeRelSearchBar), Color.Default);

        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(
            nameof(CancelCommand), typeof(ICommand), typeof(LandeRelSearchBar));

        public static readonly BindableProperty BackCommandProperty = BindableProperty.Create(
            nameof(BackCommand), typeof(ICommand), typeof(LandeRelSearchBar));

        private int mKeyboardHeight = -1;

        /// <summary>
        /// Raised with the new height whenever the renderer sets KeyboardHeight.
        /// </summary>
        public event EventHandler<int> KeyboardHeightChanged;

        /// <summary>
        /// Background colour of the text field inside the bar.
        /// </summary>
        public Color SearchEntryColor
        {
            get => (Color)GetValue(SearchEntryColorProperty);
            set => SetValue(SearchEntryColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// Run by the platform's cancel button, where the platform shows one.
        /// </summary>
        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        /// <summary>
        /// Run by the renderer after it cleared and unfocused the bar through its close icon.
        /// </summary>
        public ICommand BackCommand
        {
            get => (ICommand)GetValue(BackCommandProperty);
            set => SetValue(BackCommandProperty, value);
        }

        public bool TopAlign { get; set; }

        public bool ShowsCancelButton { get; set; }

        /// <summary>
        /// Keyboard height divided by the window height, set by the renderer before KeyboardHeight.
        /// </summary>
        public double KeyboardCoefficient { get; set; }

        /// <summary>
        /// Keyboard height in pixels; -1 while unknown.
        /// </summary>
        public int KeyboardHeight
        {
            get => mKeyboardHeight;
            set
            {
                mKeyboardHeight = value;
                KeyboardHeightChanged?.Invoke(this, value);
            }
        }
    }
}

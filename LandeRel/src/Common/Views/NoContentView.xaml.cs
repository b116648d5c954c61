/*
 * Shows a message when there is no content. The bindable Text property is copied into the label
 * mLabel through a property-changed callback, so bound and directly set values both reach the
 * label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    public partial class NoContentView : ContentView
    {
        /// <summary>
        /// The default is null. Xamarin raises propertyChanged only when a value changes, so the
        /// label keeps its XAML text until a non-null Text is assigned.
        /// </summary>
        public static readonly BindableProperty TextProperty =
                                  BindableProperty.Create(
                                      propertyName: "Text",
                                      returnType: typeof(string),
                                      declaringType: typeof(NoContentView),
                                      defaultValue: default(string),
                                      propertyChanged: OnTextPropertyChanged);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        #region Methods
        private static void OnTextPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            NoContentView view = bindable as NoContentView;

            // A null value clears the label. Any other value goes through ToString, so "Empty"
            // stays "Empty".
            view.mLabel.Text = newValue == null ? null : newValue.ToString();
        }
        #endregion

        public NoContentView()
        {
            InitializeComponent();
        }
    }
}

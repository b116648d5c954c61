/*
 * A tappable grid that toggles between an expanded and a collapsed state, showing upper-cased
 * collapse or expand text and an up or down arrow. Changing the bindable Expanded value runs
 * UpdateControl, which refreshes the label and image. A click flips Expanded, runs the bound
 * Command with CommandParameter, then raises Clicked.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Strings = LandeRel.Resources.Strings;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpandButtonView : Grid
    {
        private const string IconArrowUp = "icon_arrow_up";
        private const string IconArrowDown = "icon_arrow_down";

        public static readonly BindableProperty ExpandedProperty = BindableProperty.Create(nameof(Expanded), typeof(bool), typeof(ExpandButtonView), false, propertyChanged: OnExpandedChanged);

        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set { SetValue(ExpandedProperty, value); }
        }

        private static void OnExpandedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ExpandButtonView)?.UpdateControl();
        }

        public ExpandButtonView()
        {
            InitializeComponent();
            // The default false does not trigger OnExpandedChanged, so without this call the
            // visuals would not reflect the state until the first change.
            UpdateControl();
        }

        void UpdateControl()
        {

            // Expanded true shows the collapse text with the up arrow; false shows the expand text
            // with the down arrow.
            mLabel.Text = (Expanded ? Strings.ProductTabButtonCollapse : Strings.ProductTabButtonExpand).ToUpper();
            mImage.Source = Expanded ? IconArrowUp : IconArrowDown;
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ExpandButtonView), null, BindingMode.TwoWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event EventHandler Clicked;

        #region Need this for using in lists

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ExpandButtonView), null, BindingMode.TwoWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        void OnButtonClicked(object sender, EventArgs args)
        {
            // Flipped first, so the command and Clicked handlers already see the new state, and
            // the change callback has already refreshed the visuals.
            Expanded = !Expanded;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}

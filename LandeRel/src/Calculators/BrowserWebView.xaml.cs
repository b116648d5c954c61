/*
 * A WebView subclass that adds three bindable properties: a command that defaults to null and two
 * flags that default to false. It also exposes a Title whose getter upper-cases the stored text,
 * and a close action, built in the constructor, that pops the current page from the navigation
 * stack.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Calculators
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserWebView : WebView
    {
        public BrowserWebView()
        {
            this.InitializeComponent();

            // CloseWebView is get-only, so this is its one assignment; the pop runs through the
            // main-thread dispatcher, so callers on any thread can use it.
            CloseWebView = () => Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync(true);
                });
        }

        public static BindableProperty OpenArticleCommandProperty
            = BindableProperty.Create(nameof(OpenArticleCommand), typeof(ICommand), typeof(BrowserWebView), null);

        public ICommand OpenArticleCommand
        {
            get => (ICommand)GetValue(OpenArticleCommandProperty);
            set => SetValue(OpenArticleCommandProperty, value);
        }

        public static BindableProperty OpenExternalLinksProperty
            = BindableProperty.Create(nameof(OpenExternalLinks), typeof(bool), typeof(BrowserWebView), false);

        public bool OpenExternalLinks
        {
            get => (bool)GetValue(OpenExternalLinksProperty);
            set => SetValue(OpenExternalLinksProperty, value);
        }

        public static BindableProperty EnableKeyboardAdjustmentProperty
            = BindableProperty.Create(nameof(EnableKeyboardAdjustment), typeof(bool), typeof(BrowserWebView), false);

        public bool EnableKeyboardAdjustment
        {
            get => (bool)GetValue(EnableKeyboardAdjustmentProperty);
            set => SetValue(EnableKeyboardAdjustmentProperty, value);
        }

        private string mTitle;

        public string Title
        {
            // An unset title stays null rather than throwing; "Help" is stored as given and read
            // back as "HELP".
            get => mTitle?.ToUpperInvariant();
            set => mTitle = value;
        }

        public Action CloseWebView { get; }
    }
}

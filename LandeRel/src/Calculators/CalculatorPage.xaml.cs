/*
 * A page that hosts the XAML-declared mWebView and keeps the CalculatorViewModel's spinner,
 * connection-error flag and title in step with web navigation events. It remembers the first
 * successfully loaded URL and the first non-empty page title. When a page at that start URL later
 * reports no title, the remembered title is shown instead. The back button steps back through the
 * web view's history, or pops the page when there is none or a connection error is showing. A new
 * binding context gets the page interaction context injected.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Views;
using Xamarin.Forms.Xaml;

namespace LandeRel.Calculators
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorPage : NavigationContentPage, INavigationBackButton
    {
        public CalculatorPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!(BindingContext is CalculatorViewModel viewModel))
                return;

            // This runs on every appearance, so the margin follows the current iOS safe-area
            // insets.
            viewModel.NavigationBarMargin = On<iOS>().SafeAreaInsets();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (!(BindingContext is BaseViewModel contextViewModel))
                return;

            // Any BaseViewModel receives the context here, not only a CalculatorViewModel.
            contextViewModel.Context = Get<IPageInteractionContext>();
        }

        private CalculatorViewModel ViewModel => BindingContext as CalculatorViewModel;

        /// <summary>
        /// Both fields act as write-once fallbacks, filled by SetStartLink and SetStartTitle from
        /// successful navigations.
        /// </summary>
        private string mStartTitle;
        private string mStartLink;

        private void OnWebViewNavigating(object sender, WebNavigatingEventArgs webNavigatingEventArgs)
        {
            ViewModel.ShowActivityIndicator = true;
        }

        private void OnWebViewNavigated(object sender, WebNavigatedEventArgs webNavigatedEventArgs)
        {
            if (ViewModel == null) return;

            if (webNavigatedEventArgs.NavigationEvent == WebNavigationEvent.Back)
            {
                // A back navigation reloads the page before the result is handled.
                mWebView.Reload();
            }

            switch (webNavigatedEventArgs.Result)
            {
                case WebNavigationResult.Success:
                    SetTitleAndLink(mWebView.Title, webNavigatedEventArgs.Url);
                    // This runs after SetTitleAndLink, so on the first success the fallback is
                    // still unset. An empty first title is stored as "" and overwritten again
                    // until a non-empty one arrives.
                    SetStartTitle(mWebView.Title);
                    ViewModel.HasConnectionError = false;
                    break;

                case WebNavigationResult.Failure:
                    // Failure and Timeout both only raise the error flag, leaving the title
                    // unchanged.
                    ViewModel.HasConnectionError = true;
                    break;
                case WebNavigationResult.Timeout:
                    ViewModel.HasConnectionError = true;
                    break;
            }

            ViewModel.ShowActivityIndicator = false;
        }

        private void SetTitleAndLink(string title, string url)
        {
            SetStartLink(url);

            if (ViewModel == null) return;

            // For example, if the start URL first loaded with the title "Calc", returning to it
            // with an empty title shows "Calc". An empty title on any other URL is shown as empty.
            if (string.IsNullOrEmpty(title) && url.Equals(mStartLink))
            {
                ViewModel.Title = mStartTitle;
                return;
            }

            ViewModel.Title = title;
        }

        private void SetStartLink(string url)
        {
            // Only the first URL is kept, so later navigations never move the start link.
            if (mStartLink != null) return;
            mStartLink = url;
        }

        private void SetStartTitle(string title)
        {
            if (!string.IsNullOrEmpty(mStartTitle)) return;
            mStartTitle = title;
        }

        protected override bool OnBackButtonPressed()
        {
            void GoOnePageBack()
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync(true);
                    });
            }

            // With an error showing, the web history is skipped and the page is popped directly.
            if (ViewModel.HasConnectionError)
            {
                GoOnePageBack();
                return true;
            }

            if (mWebView.CanGoBack)
            {
                mWebView.GoBack();
                return true;
            }

            GoOnePageBack();
            // Returning true in every branch suppresses the default back handling, because this
            // method does the navigation itself.
            return true;
        }

        public void BackButtonPressed()
        {
            // This is the entry point for INavigationBackButton, and it discards the bool result.
            OnBackButtonPressed();
        }
    }
}

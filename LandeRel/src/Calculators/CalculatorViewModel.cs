/*
 * Backs a single in-app calculator page that shows the content at Url, with an optional navigation
 * bar and its margin. The no-connection popover is chosen at construction, and HasError is set
 * from the current network access then and again on every connectivity change. Setting Url also
 * raises ShowActivityIndicator so a loading state can be shown.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Calculators
{
    public class CalculatorViewModel : BaseViewModel
    {
        public CalculatorViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // The popover is assigned before UpdateHasError so that an error detected at
            // construction is paired with the no-connection message.
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            UpdateHasError(Connectivity.NetworkAccess);
        }

        public string Title
        {
            get => mTitle;
            set => SetValue(ref mTitle, value);
        }

        public bool HasNavigationBar
        {
            get => mHasNavigationBar;
            set => SetValue(ref mHasNavigationBar, value);
        }

        public Thickness NavigationBarMargin
        {
            get => mMargin;
            set => SetValue(ref mMargin, value);
        }

        public string Url
        {
            get => mUrl;
            set
            {
                // ShowActivityIndicator is set to true after every assignment, whether or not
                // SetValue treats the value as changed.
                SetValue(ref mUrl, value);
                ShowActivityIndicator = true;
            }
        }

        public bool ShowActivityIndicator
        {
            get => mShowActivityIndicator;
            set => SetValue(ref mShowActivityIndicator, value);
        }

        public bool HasConnectionError
        {
            get => mHasConnectionError;
            set => SetValue(ref mHasConnectionError, value);
        }

        public ICommand OpenArticleCommand { get; set; }

        /// <summary>
        /// Each read builds a new Command that wraps Close.
        /// </summary>
        public ICommand CloseCommand => new Command(Close);

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);

            // Recomputes the error state from the new NetworkAccess on every connectivity event.
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
        }

        private string mTitle;
        private string mUrl;
        private bool mShowActivityIndicator;
        private bool mHasConnectionError;
        private bool mHasNavigationBar;
        private Thickness mMargin;
    }
}

using System;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.InAppChat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveChatPage : BaseContentPage
    {
        private readonly LiveChatViewModel mViewModel;
        private HtmlWebViewSource mHtmlWebViewSource;

        public LiveChatPage()
        {
            InitializeComponent();
            mViewModel = new LiveChatViewModel(Get<IApp>(), Get<IPageInteractionContext>());
            mViewModel.LoadHtml = LoadHtml;
            BindingContext = mViewModel;
            // The spinner runs from assigning the chat HTML until the web view has loaded it.
            mWebview.Navigated += (sender, e) => mViewModel.IsScriptLoading = false;
            // The snippet is awaited, so the UI thread is not blocked while it is fetched; until it
            // arrives LoadHtml has no source to assign.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var html = await OnlineSettingsManager.GetLiveChatSnippetAsync();

                mHtmlWebViewSource = new HtmlWebViewSource { Html = html };

                // Covers the case where the view model is already available once the snippet
                // arrives and OnAvailabilityChanged may not fire.
                LoadHtml();
            });
        }

        private void LoadHtml()
        {
            // Assigns the source only once; a later availability change must not reload an already
            // loaded chat.
            if (mViewModel.IsAvailable && mHtmlWebViewSource != null && mWebview.Source == null)
            {
                mViewModel.IsScriptLoading = true;
                mWebview.Source = mHtmlWebViewSource;
            }
        }
    }

    class LiveChatViewModel : BaseAvailableViewModel
    {
        public LiveChatViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            // Sets the error state from the current network access, since OnConnectivityChanged
            // fires only on later changes.
            UpdateHasError(Connectivity.NetworkAccess);

            Title = Strings.SupportLiveChatTitle;
        }

        string mTitle;
        public string Title
        {
            get => mTitle;
            set => SetValue(ref mTitle, value);
        }

        bool mIsScriptLoading;
        public bool IsScriptLoading
        {
            get => mIsScriptLoading;
            set => SetValue(ref mIsScriptLoading, value);
        }

        public Action LoadHtml { get; set; }

        protected override void OnConnectivityChanged(Xamarin.Essentials.ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
        }

        protected override void OnAvailabilityChanged(bool isAvailable)
        {
            base.OnAvailabilityChanged(isAvailable);
            if (isAvailable)
            {
                // Null-conditional because availability can change before the page assigns
                // LoadHtml.
                LoadHtml?.Invoke();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Common.Services;
using LandeRel.ImageRecognition;
using LandeRel.MarketSelection;
using LandeRel.MyStuff;
using LandeRel.ProductIdentification;
using LandeRel.Resources;
using LandeRel.Search.Product;
using LandeRel.SpareParts;
using LandeRel.Tutorial;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Base of the view models: change notification, error state, navigation, tutorial and the
    /// shared ways to open products, spare parts, finders and image recognition.
    /// </summary>
    public abstract class BaseViewModel : BaseNotificationObject, INavigationAwareContext, IDisposable
    {
        private readonly IConnectivityProvider mConnectivityProvider;
        private readonly EventHandler<ConnectivityChangedEventArgs> mConnectivityChangedHandler;
        private ErrorPopover mErrorPopover;
        private bool mHasError;
        private bool mHasNavigationBar = true;
        private bool mIsRefreshing;

        #region Constructors

        protected BaseViewModel(IApp app, IPageInteractionContext context)
        {
            App = app;
            Context = context;
            CloseCommand = new Command(Close);

            // The handler reaches this view model only through a weak reference, so view models
            // that are never disposed can still be collected.
            var connectivityProvider = app?.Services?.GetService<IConnectivityProvider>();
            if (connectivityProvider != null)
            {
                var weakSelf = new WeakReference<BaseViewModel>(this);
                EventHandler<ConnectivityChangedEventArgs> handler = null;
                handler = (sender, args) =>
                {
                    if (weakSelf.TryGetTarget(out var self)) self.OnConnectivityChanged(args);
                    else connectivityProvider.ConnectivityChanged -= handler;
                };
                mConnectivityProvider = connectivityProvider;
                mConnectivityChangedHandler = handler;
                connectivityProvider.ConnectivityChanged += handler;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The app: services, main navigation and event tracking.
        /// </summary>
        public IApp App { get; }

        /// <summary>
        /// Dialogs and navigation of the page or view that shows this view model.
        /// </summary>
        public IPageInteractionContext Context { get; set; }

        /// <summary>
        /// The app's preference store.
        /// </summary>
        protected IPreferencesProvider PreferencesProvider => App.Services.GetService<IPreferencesProvider>();

        /// <summary>
        /// False while a navigation command of this view model runs, so a second tap does nothing.
        /// </summary>
        public bool CanNavigate { get; set; } = true;

        /// <summary>
        /// Whether the error popover is shown; a change calls <see cref="OnHasErrorChanged"/>.
        /// </summary>
        public bool HasError
        {
            get => mHasError;
            set => SetValue(ref mHasError, value, nameof(HasError), () => OnHasErrorChanged(value));
        }

        /// <summary>
        /// The popover shown while <see cref="HasError"/> is set. A popover without a primary
        /// command gets one that checks the connection again.
        /// </summary>
        public ErrorPopover ErrorPopover
        {
            get => mErrorPopover;
            set
            {
                if (value != null && value.PrimaryButtonCommand == null)
                {
                    value.PrimaryButtonCommand = new Command(() => UpdateHasError(Connectivity.NetworkAccess));
                }

                SetValue(ref mErrorPopover, value);
            }
        }

        /// <summary>
        /// Whether data is being loaded; a change calls <see cref="OnIsRefreshingSet"/>.
        /// </summary>
        public bool IsRefreshing
        {
            get => mIsRefreshing;
            set => SetValue(ref mIsRefreshing, value, nameof(IsRefreshing), () => OnIsRefreshingSet(value));
        }

        /// <summary>
        /// Whether the page shows its navigation bar.
        /// </summary>
        public bool HasNavigationBar
        {
            get => mHasNavigationBar;
            set => SetValue(ref mHasNavigationBar, value);
        }

        /// <summary>
        /// Closes the page, see <see cref="Close"/>.
        /// </summary>
        public virtual ICommand CloseCommand { get; }

        /// <summary>
        /// The tutorial this view model's page shows; No shows none.
        /// </summary>
        internal virtual TutorialType TutorialType => TutorialType.No;

        #endregion

        #region Error

        /// <summary>
        /// Any network access other than Internet counts as an error.
        /// </summary>
        public void UpdateHasError(NetworkAccess networkAccess)
        {
            HasError = networkAccess != NetworkAccess.Internet;
        }

        /// <summary>
        /// Shows the error text with a retry button; while offline it counts as a connection
        /// error.
        /// </summary>
        protected void CreateErrorPopover(string error, ICommand retryCommand)
        {
            var errorPopover = ErrorPopover.GetGeneralRetryPopover(error, retryCommand);
            if (Connectivity.NetworkAccess != NetworkAccess.Internet || error == Strings.ConnectionError)
            {
                errorPopover.ErrorType = ErrorType.NoConnection;
            }

            ErrorPopover = errorPopover;
        }

        /// <summary>
        /// Same as above; the retry runs the given method.
        /// </summary>
        protected void CreateErrorPopover(string error, Func<Task> retry)
        {
            CreateErrorPopover(error, new CanNavigateAsyncCommand(this, retry));
        }

        /// <summary>
        /// Shows a general error text with a retry button.
        /// </summary>
        protected void CreateGeneralRetryPopover(string text, ICommand retryCommand)
        {
            ErrorPopover = ErrorPopover.GetGeneralRetryPopover(text, retryCommand);
        }

        /// <summary>
        /// Hides a general error; a connection error stays.
        /// </summary>
        public void ResetGeneralError()
        {
            if (ErrorPopover?.ErrorType == ErrorType.General)
            {
                HasError = false;
            }
        }

        protected virtual void OnHasErrorChanged(bool value)
        {
        }

        protected virtual void OnIsRefreshingSet(bool value)
        {
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Pops the page. The language page opened from the country page leaves both.
        /// </summary>
        public void Close()
        {
            var stack = Context.Navigation.NavigationStack;
            if (stack.Count > 2 && stack[stack.Count - 2] is MarketSelectionPage countryPage)
            {
                Context.Navigation.RemovePage(countryPage);
            }

            PopAsync();
        }

        /// <summary>
        /// Pops the page from the context's navigation.
        /// </summary>
        public async void PopAsync()
        {
            await Context.Navigation.PopAsync();
        }

        /// <summary>
        /// True pushes a full-screen page on the app's main navigation, above the tab bar; false
        /// pushes it inside the current tab.
        /// </summary>
        public Task NavigateToPageAsync(Page page, bool fullScreen)
        {
            return fullScreen ? App.MainNavigation.PushAsync(page) : Context.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Tracks the event for the current market, then pushes the page full-screen.
        /// </summary>
        public Task NavigateToPageAsync(Page page, string analyticsEventName)
        {
            if (analyticsEventName != null)
            {
                App.TrackMarketEventAsync(analyticsEventName);
            }

            return NavigateToPageAsync(page, true);
        }

        /// <summary>
        /// Shows the page modally.
        /// </summary>
        public Task NavigateToModalPageAsync(Page page)
        {
            return Context.Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Shows the page modally until it completes the task, then removes it if it is still
        /// shown, and returns the result.
        /// </summary>
        public async Task<T> PushModalWithResultAsync<T>(Page page, TaskCompletionSource<T> taskCompletionSource, bool animated)
        {
            await Context.Navigation.PushModalAsync(page, animated);
            var result = await taskCompletionSource.Task;
            if (Context.Navigation.ModalStack.Contains(page))
            {
                await Context.Navigation.PopModalAsync(animated);
            }

            return result;
        }

        /// <summary>
        /// Opens the product finders of the current market.
        /// </summary>
        public async Task OpenProductFindersAsync()
        {
            var productFindersResult = await App.Services.GetService<IProductIdentificationService>()
                .GetProductfindersAsync(MarketManager.CurrentMarketCode);
            App.TrackMarketEventAsync(AnalyticsKeys.ProductFinderEventName);
            await NavigateToPageAsync(new ChooserPage { BindingContext = new ProductFindersViewModel(App, Context, productFindersResult) }, true);
        }

        /// <summary>
        /// Opens the camera page of image recognition once the camera is permitted.
        /// </summary>
        public async Task OpenImageRecognitionAsync(string headerTitle)
        {
            if (!await Permissions.RequestCameraPermission(Context))
            {
                return;
            }

            await NavigateToPageAsync(new ImageRecognitionPage { BindingContext = new ImageRecognitionViewModel(App, Context, headerTitle) }, true);
        }

        /// <summary>
        /// Loads a spare part of the current market; null when it cannot be loaded.
        /// </summary>
        public async Task<SparePartDefinition> GetSparePartAsync(string key)
        {
            try
            {
                return await App.Services.GetService<ISparePartsSearchService>().SearchSparePartById(key);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the product and opens its page; nothing opens when it cannot be loaded.
        /// </summary>
        public async Task AsyncOpenProduct(string key)
        {
            ProductDefinition product;
            try
            {
                product = await App.Services.GetService<IProductSearchService>().GetProduct(MarketManager.CurrentMarketCode, key);
            }
            catch (Exception)
            {
                return;
            }

            if (product != null)
            {
                await NavigateToPageAsync(new ProductPage(product), true);
            }
        }

        /// <summary>
        /// Loads the spare part and opens its page; nothing opens when it cannot be loaded.
        /// </summary>
        public async Task AsyncOpenSpareParts(string key)
        {
            var sparePart = await GetSparePartAsync(key);
            if (sparePart != null)
            {
                await NavigateToPageAsync(new SparePartsPage(sparePart), true);
            }
        }

        /// <summary>
        /// Entries of the page's "more" menu; none by default.
        /// </summary>
        public virtual IList<BaseSheetMenuItem> GetMenuItems()
        {
            return new List<BaseSheetMenuItem>();
        }

        /// <summary>
        /// The page or tab of this view model became visible.
        /// </summary>
        public virtual void OnContextActivated()
        {
        }

        /// <summary>
        /// The page or tab of this view model was hidden.
        /// </summary>
        public virtual void OnContextDeactivated()
        {
        }

        /// <summary>
        /// Called when the user returns to the root of the view model's tab.
        /// </summary>
        public virtual void OnContextShowRoot()
        {
        }

        #endregion

        #region Tutorial

        /// <summary>
        /// Shows the tutorial of this view model's type, if any tips are new.
        /// </summary>
        public void ShowTutorial()
        {
            ShowTutorial(TutorialType);
        }

        public void ShowTutorial(Action beforeShowAction)
        {
            ShowTutorial(TutorialType, beforeShowAction);
        }

        /// <summary>
        /// Shows the tutorial of the given type; beforeShowAction runs just before it appears.
        /// </summary>
        public void ShowTutorial(TutorialType tutorialType, Action beforeShowAction = null)
        {
            App.Services.GetService<ITutorialManager>()?.ShowTutorial(tutorialType, beforeShowAction);
        }

        /// <summary>
        /// Removes the tutorial that is shown or about to be shown.
        /// </summary>
        public void CancelTutorial()
        {
            App.Services.GetService<ITutorialManager>()?.CancelTutorial();
        }

        #endregion

        #region Events

        protected virtual void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
        }

        protected virtual void OnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && mConnectivityProvider != null)
            {
                mConnectivityProvider.ConnectivityChanged -= mConnectivityChangedHandler;
            }
        }

        #endregion
    }
}

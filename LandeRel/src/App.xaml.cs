using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using System.Linq;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Common.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.MarketSelection;
using LandeRel.Onboarding;
using LandeRel.Tutorial;

namespace LandeRel
{
	public partial class App : Application, IApp
	{
        //AppCenter IDs
        private const string AppCenterAndroidLiveId = "<appcenter-android-live-id>";
        private const string AppCenterAndroidTestId = "<appcenter-android-test-id>";

        private const string AppCenterIosLiveId = "<appcenter-ios-live-id>";
        private const string AppCenterIosTestId = "<appcenter-ios-test-id>";

        /// <summary>
        /// Gets the current application instance.
        /// </summary>
        public static IApp Current
        {
            // An explicitly set instance wins over the running Forms application, so another IApp
            // can stand in for App.
            get { return sCurrentApp ?? (App)Application.Current; }
            set { sCurrentApp = value; }
        }
        private static IApp sCurrentApp;
        private MarketChangeHandler mMarketChangeHandler;


        /// <summary>
        /// Gets the service container of the application.
        /// </summary>
        public IContainer Services { get; }

        /// <summary>
        /// Gets the main navigation.
        /// </summary>
        public INavigation MainNavigation { get; private set; }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        public Version Version { get { return AppInfoEx.ParseVersion(AppInfo.VersionString); } }


        public static bool IsProduction { get { return BuildConfig == BuildConfig.Production; } }

        public App(Action<IApp> initialConfiguration)
        {
            InitializeComponent();

            //configure services
            Services = new ServicesContainer();
            // Runs after the container exists but before any service below is registered, so the
            // callback can replace App.Current or set up services the later constructors depend
            // on.
            initialConfiguration?.Invoke(this); // allow initialization after container creation and before service construction and other services that may require the container

            var connectivity = new ConnectivityProvider();
            var preferences = new PreferencesProvider();
            Services.ConfigureService<IPreferencesProvider>(preferences);
            IApiServices apiServices = new ApiServices(Services, connectivity);
            Services.ConfigureService<IApiServices>(apiServices);
            ILocalStorage localStorage = new LocalStorage();
            Services.ConfigureService<ILocalStorage>(localStorage);

            // Registered lazily, so the client is created on first request; by then IsProduction
            // reflects the final BuildConfig. Singleton lifetime then keeps that one instance.
            Services.ConfigureLacyService<ICatalogApiClient>(() => apiServices.CreateCatalogDataApiClient(IsProduction), ContainerLifetime.Singleton);   // will be called when the API client is first requested
            Services.ConfigureLacyService<IMobileAppsApiClient>(() => ApiServices.CreateMobileAppsApiClient(IsProduction, AppInfoEx.GetVersionString(false)), ContainerLifetime.Singleton);
            Services.ConfigureLacyService<ISparePartsApiClient>(() => ApiServices.CreateSparePartsApiClient(IsProduction), ContainerLifetime.Singleton);
            Services.ConfigureLacyService<IImageRecognitionApiClient>(() => ApiServices.CreateImageRecognitionApiClient(IsProduction), ContainerLifetime.Singleton);

            Services.ConfigureService<IOnlineSettingsService>(new OnlineSettingsService(apiServices));

            // setup page services
            var mainPage = InitializeMainPage();

			// setup bottom navigation page service
            Services.ConfigureService<IBottomNavigationService>(new BottomNavigationService());

            // Transient, so each request gets a new interaction context instead of sharing one
            // across pages.
            Services.ConfigureLacyService<IPageInteractionContext>(() => new FormsPageInteractionContext(), ContainerLifetime.Transient);

            // setup application services
            Services.ConfigureService<IConnectivityProvider>(connectivity);
            Services.ConfigureService<ITextSearchService>(new TextSearchService(apiServices));
            Services.ConfigureService<ISparePartsSearchService>(new SparePartsSearchService(apiServices));
            Services.ConfigureService<IProductSearchService>(new ProductSearchService(apiServices));
            Services.ConfigureService<ICategorySearchService>(new CategorySearchService(apiServices));
            Services.ConfigureService<IEanSearchService>(new EanSearchService(apiServices));
            Services.ConfigureService<IProductIdentificationService>(new ProductIdentificationService(apiServices));
            Services.ConfigureService<IImageRecognitionService>(new ImageRecognitionService(apiServices));

            // The recent-search list is built with a limit of 5 entries.
            Services.ConfigureService<IRecentSearchService>(new RecentSearchService(localStorage, 5)); 
            Services.ConfigureService<IBookmarkService>(new BookmarkService(localStorage, connectivity)); 
            // Gets the NavigationPage from InitializeMainPage, so InitializeMainPage must run
            // before this line.
            Services.ConfigureService<ITutorialManager>(new TutorialManager(preferences, mainPage)); 

            //show first page
            Services.ConfigureService<ISupportService>(new SupportService());
            // Runs last because the first page and the pages it creates may resolve any of the
            // services registered above.
            NavigateToFirstPage();
        }


        /// <summary>
        /// Provides access to the resource dictionary values for automation purpose (XAML resolves the properties of this class as resources).
        /// </summary>
        protected App()
        {
            // Used only for resource resolution; it sets up the main page but registers no
            // services and navigates nowhere.
            InitializeComponent();
            InitializeMainPage();
        }

        #region Routing Stuff

        private NavigationPage InitializeMainPage()
        {
            var mainPage = new NavigationPage();
            MainNavigation = mainPage.Navigation;
            base.MainPage = mainPage;
            return mainPage;
        }

        /// <summary>
        /// Determines if a content page should be shown instead of the market selection need to setup. In this case, the content page can redirect to the market selection page.
        /// </summary>
        protected void NavigateToFirstPage()
        {
            MainNavigation.PushAsync(GetFirstPage());
        }

        /// <summary>
        /// Determines whether the content page contains an onboarding) - this can be overwritten by an subclass.
        /// </summary>
        /// <returns><c>true</c> if this instance should show on; otherwise, <c>false</c>.</returns>
        protected virtual bool ShowOnboarding()
        {
            if (!MarketManager.CurrentMarket.HasOnboarding) return false;

            // Onboarding shows again whenever the app ships a higher onboarding version than the
            // one stored in preferences. Equal or lower means it was already seen.
            return AppSettings.OnboardingPageVersion > GetPreferencesProvider().GetVersion(PreferenceKeys.OnboardingVersion);
        }
        
        private Page GetFirstPage()
        {
            // An unset or invalid market always opens market selection first; the true argument is
            // passed to MarketSelectionPage.
            return !MarketManager.IsMarketSetAndValid
                ? new MarketSelectionPage(true)
                : CreateFirstPage();
        }

        public Page CreateFirstPage()
        {
            if (ShowOnboarding())
                return new OnboardingWelcomePage();

            return CreateRootPage();
        }

        public Page CreateRootPage()
        {
            return new BottomNavigationPage(Current);
        }

        public void PopToRootAndPush(Page page)
        {
            if (!SetRootPage(page))
                return;

            // Only reached when the new page was inserted, so popping to root leaves the inserted
            // page as the sole page on the stack and shows it. If a page of the same type is
            // already at the root, nothing changes.
            MainPage.Navigation.PopToRootAsync();
        }

        private bool SetRootPage(Page page)
        {
            var firstPage = MainPage.Navigation.NavigationStack.FirstOrDefault();
            // Compares only the runtime type, not the instance. A second page of the root page's
            // type is ignored, even if it was built with other arguments.
            if (firstPage?.GetType() == page.GetType())
                return false;

            // InsertPageBefore places the new page under the current root so the following
            // PopToRootAsync makes it the root. An empty stack gives a null firstPage here.
            MainPage.Navigation.InsertPageBefore(page, firstPage);
            return true;
        }

        private IPreferencesProvider GetPreferencesProvider()
        {
            return Services.GetService<IPreferencesProvider>();
        }
        #endregion


        #region AppCenter Analytics

        //IMPORTANT: access AppSetting.AnalyticsEnabled trough function - we dont want instantiate AppSettings before it was read from Prefernces
        public bool AppCenterEnabled => GetPreferencesProvider().Get(PreferenceKeys.AnalyticsEnabled, bool.TrueString) == bool.TrueString; 

        public bool IsTestMode => false;


        public void TrackMarketEventAsync(string eventName, params string[] marketEventNames)
        {
            if (!AppCenterEnabled)
                return;

            var eventProperty = new Dictionary<string, string>();

            // A null params array (an explicit null argument) adds nothing, and the event is still
            // sent with only the market event. A repeated name throws on Add, because every name
            // maps to the same market code.
            if (marketEventNames != null)
                foreach (var item in marketEventNames)
                    eventProperty.Add(item, MarketManager.CurrentMarketCode);

            TrackEventAsync(eventName, eventProperty, true);
        }

        public void TrackEventAsync(string eventName, Dictionary<string, string> eventProperties, bool addMarketEvent)
        {
            if (!AppCenterEnabled)
                return;

            // The market code is added and the event sent on a worker thread, so the caller never
            // waits on Analytics. The caller's dictionary is changed in place; when addMarketEvent
            // is true, passing one that already holds AnalyticsKeys.MarketEvent makes Add throw
            // inside the task.
            Task.Run(() =>
            {        
                if (addMarketEvent)
                    eventProperties.Add(AnalyticsKeys.MarketEvent, MarketManager.CurrentMarketCode);
                      
                Analytics.TrackEvent(eventName, eventProperties);
            });
        }

        #endregion

        #region Forms Application Events

        protected override void OnStart()
        {
            // AppCenter Initialization
            if (AppCenterEnabled)
            {
                // The app secret string carries one ID per platform; production and test builds
                // report to separate App Center apps. When the user has turned analytics off, App
                // Center is never started, which covers crash reporting too.
                if (IsProduction)
                    AppCenter.Start($"android={AppCenterAndroidLiveId};ios={AppCenterIosLiveId}",  typeof(Analytics), typeof(Crashes));
                else
                    AppCenter.Start($"android={AppCenterAndroidTestId};ios={AppCenterIosTestId}",  typeof(Analytics), typeof(Crashes));
            }

            // Market change events are registered on start no matter whether analytics is enabled;
            // the field keeps the handler alive, as MessagingCenter holds its subscribers weakly.
            mMarketChangeHandler = new MarketChangeHandler(this);
            mMarketChangeHandler.RegisterEvents();
        }

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}

        #endregion
    }
 
}

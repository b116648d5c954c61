/*
 * Backs the More tab by building one row view model each for country, language, feedback, support,
 * apps, imprint, legal information and privacy policy, and by rebuilding all of them whenever the
 * market changes. Each row carries its display text and a tap command. The command either
 * navigates to a page, opens a mailto link, or fetches a URL from online settings and opens it
 * externally. Several boolean properties read and write state held in AppSettings, MarketManager
 * or preferences, so their setters raise change notifications themselves. A hidden toggle reveals
 * endpoint diagnostics, and the apps row keeps an event subscription on a child view model that is
 * swapped on each rebuild and released on dispose.
 */
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.Resources;
using LandeRel.Tutorial;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.More
{
    public class MoreTabViewModel : BaseTabContentViewModel
    {
        /// <summary>
        /// The language, feedback and support rows are set to null when the current market or
        /// service offers nothing for them; the other rows are always built.
        /// </summary>
        private MoreItemViewModel mCountryViewModel;
        private MoreItemViewModel mLanguageViewModel;
        private MoreItemViewModel mSupportViewModel;
        private MoreItemViewModel mFeedbackViewModel;
        private MoreItemViewModel mPrivacyPolicyViewModel;
        private MoreItemViewModel mLegalInformationViewModel;
        private MoreItemViewModel mAppsViewModel;
        private MoreItemViewModel mImpressumViewModel;
        /// <summary>
        /// Flipped by ShowAdditionalFeatureCommand; while false, AppPaths returns an empty string.
        /// </summary>
        private bool mShowTestingStuff;
        private bool mIsSwitchPrivacyPolicyToggled;

        public MoreTabViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // The switch starts from the app's AppCenterEnabled flag, not from the
            // AnalyticsEnabled preference that the setter writes.
            mIsSwitchPrivacyPolicyToggled = app.AppCenterEnabled;
            // Builds every row at construction so bindings have values on first display;
            // OnMarketChanged repeats this with the new market.
            UpdateViewModel();
        }

        public string Title => string.Empty;
        public string ImageSource => "weltavia_logo";

        public MoreItemViewModel CountryViewModel
        {
            get => mCountryViewModel;
            set => SetValue(ref mCountryViewModel, value);
        }

        public MoreItemViewModel LanguageViewModel
        {
            get => mLanguageViewModel;
            set => SetValue(ref mLanguageViewModel, value);
        }

        public MoreItemViewModel SupportViewModel
        {
            get => mSupportViewModel;
            set => SetValue(ref mSupportViewModel, value);
        }

        public MoreItemViewModel FeedbackViewModel
        {
            get => mFeedbackViewModel;
            set
            {
                SetValue(ref mFeedbackViewModel, value);
                // FeedbackIsVisible is derived from the field and has no setter, so its change is
                // raised here after every assignment, including assignments of null.
                RaisePropertyChanged(nameof(FeedbackIsVisible));
            }
        }

        /// <summary>
        /// False whenever CreateFeedbackViewModel found no feedback address for the current market.
        /// </summary>
        public bool FeedbackIsVisible => mFeedbackViewModel != null;

        public MoreItemViewModel AppsViewModel
        {
            get => mAppsViewModel;
            set => SetValue(ref mAppsViewModel, value);
        }

        public MoreItemViewModel ImpressumViewModel
        {
            get => mImpressumViewModel;
            set => SetValue(ref mImpressumViewModel, value);
        }

        public MoreItemViewModel LegalInformationViewModel
        {
            get => mLegalInformationViewModel;
            set => SetValue(ref mLegalInformationViewModel, value);
        }

        public MoreItemViewModel PrivacyPolicyViewModel
        {
            get => mPrivacyPolicyViewModel;
            set => SetValue(ref mPrivacyPolicyViewModel, value);
        }

        public string PrivacyPolicyToggleButtonText => Strings.MorePrivacyPolicySwitchText;

        public bool IsSwitchPrivacyPolicyToggled
        {
            get => mIsSwitchPrivacyPolicyToggled;
            set
            {
                SetValue(ref mIsSwitchPrivacyPolicyToggled, value);
                // Writes the value's string form ("True" or "False") under AnalyticsEnabled on
                // every set, whether or not SetValue saw a change.
                PreferencesProvider.Set(PreferenceKeys.AnalyticsEnabled, mIsSwitchPrivacyPolicyToggled.ToString());
            }
        }

        public string AppVersion => $"{Strings.MoreVersionTitle} {AppInfoEx.GetVersionString(true)}";

        public bool ShowMarketCode
        {
            // The value lives in MarketManager rather than in a field here, so the setter raises
            // the notification itself.
            get => MarketManager.ShowMarketCode;
            set
            {
                MarketManager.ShowMarketCode = value;
                RaisePropertyChanged(nameof(ShowMarketCode));
            }
        }

        public bool ShowTestingStuff
        {
            get => mShowTestingStuff;
            set
            {
                SetValue(ref mShowTestingStuff, value);
                // AppPaths depends on this flag, so its binding must be refreshed whenever the
                // flag changes.
                RaisePropertyChanged(nameof(AppPaths));
            }
        }

        #region TutorialStuff

        public bool IsTutorialInfinite
        {
            // Backed by AppSettings rather than a field, so the setter notifies by hand;
            // CanBackNavigateTutorial below follows the same pattern.
            get => AppSettings.IsTutorialInfinite;
            set
            {
                AppSettings.IsTutorialInfinite = value;
                RaisePropertyChanged(nameof(IsTutorialInfinite));
            }
        }

        public bool CanBackNavigateTutorial
        {
            get => AppSettings.CanBackNavigateTutorial;
            set
            {
                AppSettings.CanBackNavigateTutorial = value;
                RaisePropertyChanged(nameof(CanBackNavigateTutorial));
            }
        }

        /// <summary>
        /// A new command is created on every read; running it sets each tutorial type's preference
        /// key to null.
        /// </summary>
        public ICommand ResetTutorialCommand => new CanNavigateCommand(this, () =>
        {
            foreach (var tutorialType in TutorialTypeExtensions.ToList())
                PreferencesProvider.Set(tutorialType.GetTutorialPreferenceKey(), null);
        });

        #endregion

        #region DebuggingStuff

        public ICommand OpenAppSettingsCommand => new CanNavigateCommand(this, AppInfo.ShowSettingsUI);

        public ICommand ClearRecentItemsCommand => new CanNavigateCommand(this, () =>
        {
            // The null-conditional call means nothing happens when no IRecentSearchService is
            // registered.
            App.Services.GetService<IRecentSearchService>()?.Clear();
        });

        public bool IsMobileAppsApiBroken
        {
            // This and the three flags below are stored in AppSettings; each setter raises its own
            // change notification.
            get => AppSettings.IsMobileAppsApiBroken;
            set
            {
                AppSettings.IsMobileAppsApiBroken = value;
                RaisePropertyChanged(nameof(IsMobileAppsApiBroken));
            }
        }

        public bool IsCatalogApiBroken
        {
            get => AppSettings.IsCatalogApiBroken;
            set
            {
                AppSettings.IsCatalogApiBroken = value;
                RaisePropertyChanged(nameof(IsCatalogApiBroken));
            }
        }
        public bool IsSparePartsApiBroken
        {
            get => AppSettings.IsSparePartsApiBroken;
            set
            {
                AppSettings.IsSparePartsApiBroken = value;
                RaisePropertyChanged(nameof(IsSparePartsApiBroken));
            }
        }

        public bool IsImageRecognitionApiBroken
        {
            get => AppSettings.IsImageRecognitionApiBroken;
            set
            {
                AppSettings.IsImageRecognitionApiBroken = value;
                RaisePropertyChanged(nameof(IsImageRecognitionApiBroken));
            }
        }       

        public string AppPaths
        {
            get
            {
                // Returns empty text unless the testing section is shown; otherwise every endpoint
                // is queried again on each read.
                if (!ShowTestingStuff)
                    return string.Empty;

                // One "Label: value" entry per line, separated by CRLF, with the mobile apps URL
                // taken from AppSettings instead of OnlineSettingsManager.
                return $"CatalogBaseUrl: {OnlineSettingsManager.GetCatalogBaseUrl()} " +
                       $"\r\nCatalogDataApiBaseUrl: {OnlineSettingsManager.GetCatalogDataApiBaseUrl()} " +
                       $"\r\nCatalogServicesApiBaseUrl: {OnlineSettingsManager.GetCatalogServicesApiBaseUrl()} " +
                       $"\r\nSparePartsApiUrl: {OnlineSettingsManager.GetSparePartsApiUrl()} " +
                       $"\r\nMobileAppsApiUrl: {AppSettings.MobileAppsApiBaseUrl} " +
                       $"\r\nImageRecognitionApiUrl: {OnlineSettingsManager.GetImageRecognitionApiUrl()}";
            }
        }

        #endregion

        /// <summary>
        /// Going through the property setter also refreshes AppPaths.
        /// </summary>
        public ICommand ShowAdditionalFeatureCommand => new CanNavigateCommand(this, () => ShowTestingStuff = !ShowTestingStuff);

        #region Market Methods

        protected override void OnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
            // Base handling runs first, then every row is rebuilt from the new CurrentMarketCode.
            base.OnMarketChanged(marketChangedEventArgs);
            UpdateViewModel();
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Each assignment goes through its property setter, so every row raises a change.
        /// Rebuilding the apps row also replaces the app hub view model and its subscription.
        /// </summary>
        private void UpdateViewModel()
        {
            CountryViewModel = CreateCountryViewModel(MarketManager.CurrentMarketCode);
            LanguageViewModel = CreateLanguageViewModel(MarketManager.CurrentMarketCode);
            FeedbackViewModel = CreateFeedbackViewModel();
            SupportViewModel = CreateSupportViewModel();
            AppsViewModel = CreateAppsViewModel();
            ImpressumViewModel = CreateImpressumViewModel();
            LegalInformationViewModel = CreateLegalInformationViewModel();
            PrivacyPolicyViewModel = CreatePrivacyPolicyViewModel();
        }

        private MoreItemViewModel CreateCountryViewModel(string marketCode)
        {
            // The country's Countrytext becomes the row's second line; tapping opens the market
            // selection page.
            var country = MarketManager.GetCountry(marketCode);

            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreCountryTitle,
                SecondText = country.Countrytext,
                TapGestureCommand = new CanNavigateAsyncCommand(this, () => NavigateToPageAsync(new MarketSelection.MarketSelectionPage(false), true))
            };
        }

        private MoreItemViewModel CreateLanguageViewModel(string marketCode)
        {
            var country = MarketManager.GetCountry(marketCode);

            // A country with a single market has no language to choose, so the row is null.
            if (!country.HasMultipleMarkets)
                return null;

            var market = MarketManager.GetMarket(marketCode);

            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreLanguageTitle,
                SecondText = market.MarketName,
                TapGestureCommand = new CanNavigateAsyncCommand(this, () => NavigateToPageAsync(new MarketSelection.MarketSelectionPage(country, false), true))
            };
        }

        private MoreItemViewModel CreateFeedbackViewModel()
        {
            // The address is captured when the row is built, so a later change takes effect only
            // after the next rebuild.
            var feedbackEMail = MarketManager.CurrentFeedbackEMail;

            // With no address the row is null, which also makes FeedbackIsVisible false.
            if (string.IsNullOrEmpty(feedbackEMail))
                return null;

            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreFeedbackTitle,
                TapGestureCommand = new CanNavigateCommand(this, () => Launcher.TryOpenAsync($"mailto:{feedbackEMail}"))
            };
        }

        private MoreItemViewModel CreateSupportViewModel()
        {
            // The support list is built eagerly so the row can be dropped when it is empty. The
            // same instance is bound to the page on every tap, so its entries date from this
            // rebuild.
            var supportItemsViewModel = new SupportItemsViewModel(App, Context);
            if (!supportItemsViewModel.HasEntries)
                return null;

            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreSupportTitle,
                SecondText = Strings.MoreSupportDescription,
                TapGestureCommand = new CanNavigateAsyncCommand(this, () =>
                {
                    var supportPage = new SupportPage { BindingContext = supportItemsViewModel };
                    return NavigateToPageAsync(supportPage, false);
                })
            };
        }

        /// <summary>
        /// False when no app hub view model exists or when it reports no entries.
        /// </summary>
        public bool AppHubViewModelHasEntries => AppHubViewModel?.HasEntries ?? false;

        private AppHubViewModel mAppHubViewModel;

        private AppHubViewModel AppHubViewModel => mAppHubViewModel;

        private MoreItemViewModel CreateAppsViewModel()
        {
            // Detaches from the previous instance before replacing it, so the old instance stops
            // forwarding HasEntries changes and no longer references this view model through the
            // handler.
            if (mAppHubViewModel != null)
            {
                mAppHubViewModel.PropertyChanged -= AppHubViewModel_OnPropertyChanged;
            }

            mAppHubViewModel = new AppHubViewModel(App, Context);
            mAppHubViewModel.PropertyChanged += AppHubViewModel_OnPropertyChanged;

            // The new instance may report a different HasEntries, so dependent bindings are
            // refreshed at once.
            RaisePropertyChanged(nameof(AppHubViewModelHasEntries));

            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreWeltaviaAppsTitle,
                TapGestureCommand = new CanNavigateAsyncCommand(this, () =>
                {
                    // The field is read at tap time, so the page always binds to the current
                    // instance rather than the one present when the row was built.
                    var appHubPage = new AppHubPage { BindingContext = mAppHubViewModel };
                    // The refresh is started and navigation proceeds without waiting for it, so
                    // the page appears while data loads.
                    mAppHubViewModel.UpdateViewModelAsync();
                    return NavigateToPageAsync(appHubPage, false);
                })
            };
        }

        private void AppHubViewModel_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only HasEntries is forwarded; other property changes on the app hub view model are
            // ignored.
            if (e.PropertyName.Equals(nameof(AppHubViewModel.HasEntries)))
            {
                RaisePropertyChanged(nameof(AppHubViewModelHasEntries));
            }
        }

        private MoreItemViewModel CreateImpressumViewModel()
        {
            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreImpressumTitle,
                TapGestureCommand = new CanNavigateAsyncCommand(this, async () =>
                {
                    // The URL is fetched on every tap; a null or empty result leaves the tap with
                    // no effect.
                    var imprintUrl = await OnlineSettingsManager.GetImprintUrlAsync();

                    if (string.IsNullOrEmpty(imprintUrl)) return;

                    BrowserEx.OpenExternalAsync(imprintUrl);
                })
            };
        }

        private MoreItemViewModel CreateLegalInformationViewModel()
        {
            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MoreLegalInformationTitle,
                TapGestureCommand = new CanNavigateAsyncCommand(this, async () =>
                {
                    // Same flow as the imprint row: fetch on tap, then skip when the URL is empty.
                    var termsOfUseUrl = await OnlineSettingsManager.GetTermsOfUseUrlAsync();

                    if (string.IsNullOrEmpty(termsOfUseUrl)) return;

                    BrowserEx.OpenExternalAsync(termsOfUseUrl);
                })
            };
        }

	/// <summary>
	/// mAppHubViewModel is set during construction through UpdateViewModel, so the current instance
	/// is the one unsubscribed here.
	/// </summary>
	protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mAppHubViewModel.PropertyChanged -= AppHubViewModel_OnPropertyChanged;
            }
            base.Dispose(disposing);
        }

        private MoreItemViewModel CreatePrivacyPolicyViewModel()
        {
            return new MoreItemViewModel(App, Context)
            {
                FirstText = Strings.MorePrivacyPolicyTitle,
                TapGestureCommand = new CanNavigateAsyncCommand(this, async () =>
                {
                    // Same flow as the other link rows, using the data protection URL.
                    var dataProtectionUrl = await OnlineSettingsManager.GetDataProtectionUrlAsync();

                    if (string.IsNullOrEmpty(dataProtectionUrl)) return;

                    BrowserEx.OpenExternalAsync(dataProtectionUrl);
                })
            };
        }

        #endregion
    }
}

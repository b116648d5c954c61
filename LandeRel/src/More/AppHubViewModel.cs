/*
 * Shows the apps returned by the online settings service as tappable items, each opening that
 * app's store page for the current device platform. The list is rebuilt on construction and again
 * on each connectivity change. Every rebuild reads HasError, which is set from the network state
 * first; while HasError is set, the list is empty and the service is not called. Replacing the
 * list also raises a change for HasEntries, which is derived from it.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LandeRel.More
{
    public class AppHubViewModel : BaseMoreViewModel
    {

        #region Constructors

        public AppHubViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();

            // Sets HasError from the current network state before the first refresh reads it.
            UpdateHasError(Connectivity.NetworkAccess);

            UpdateViewModelAsync();

        }

        #endregion

        #region Properties

        public override string Title => Strings.MoreWeltaviaAppsTitle;

        private List<MoreItemViewModel> mAppsViewModels;

        /// <summary>
        /// Determines whether the information is available in the App Hub list.
        /// </summary>
        public bool HasEntries => AppsViewModels == null ? false : AppsViewModels.Any();

        public List<MoreItemViewModel> AppsViewModels
        {
            get => mAppsViewModels;
            set
            {
                SetValue(ref mAppsViewModels, value);
                // HasEntries has no backing field, so bindings only learn that it changed through
                // this notification whenever the list is replaced.
                RaisePropertyChanged(nameof(HasEntries));
            }
        }
        #endregion

        #region Events

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);

            // HasError has to be updated before the refresh, because GetAppsViewModelsAsync reads it.
            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);

            UpdateViewModelAsync();
        }

        #endregion

        #region Methods

        internal async Task UpdateViewModelAsync()
        {
            // Makes bindings read Title again.
            RaisePropertyChanged(nameof(Title));

            ErrorPopover = ErrorPopover.GetNoConnectionPopover();

            AppsViewModels = await GetAppsViewModelsAsync();
        }

        /// <summary>
        /// Retrieves all available Weltavia apps from the Online Settings service and returns a list of {MoreItemViewModel} containing the retrieved app data.
        /// </summary>
        /// <returns>A <see cref="List{MoreItemViewModel}"/> containing the retrieved Weltavia app list.</returns>
        private async Task<List<MoreItemViewModel>> GetAppsViewModelsAsync()
        {
            // When offline, returns an empty list without calling the service, so HasEntries
            // becomes false.
            if (HasError)
            {
                return new List<MoreItemViewModel>();
            }
           
            var weltaviaApps = await OnlineSettingsManager.GetAppsAsync();
                
            List<MoreItemViewModel> viewModels = new List<MoreItemViewModel>();

            // A null response from the service yields an empty list rather than null.
            if (weltaviaApps == null)
            {
                return viewModels;
            }

            foreach (var weltaviaApp in weltaviaApps)
            {
                string appStoreUrl = GetStoreUrl(weltaviaApp);
                if (string.IsNullOrEmpty(appStoreUrl))
                {
                    //no appstore entry found for this platform, hide it
                    continue;
                }

                // appStoreUrl is declared inside the loop, so each command's lambda opens its own
                // app's URL.
                viewModels.Add(new MoreItemViewModel(App, Context)
                {
                    FirstText = weltaviaApp.AppName,
                    SecondText = weltaviaApp.Description,
                    ImageSource = weltaviaApp.Icon,
                    TapGestureCommand = new CanNavigateCommand(this, () => { Launcher.TryOpenAsync(appStoreUrl); })
                });
            }

            return viewModels;
        }

        private static string GetStoreUrl(WeltaviaApp weltaviaApp)
        {
            // Takes the first StoreUrl entry whose key matches the platform name ignoring case, so
            // a key of "IOS" matches iOS. Returns null when no key matches, and the caller then
            // skips the app.
            return weltaviaApp.StoreUrl.Where(storeUrl => storeUrl.Key.Equals(DeviceInfo.Platform.ToString(), StringComparison.InvariantCultureIgnoreCase)).Select(storeUrl => storeUrl.Value).FirstOrDefault();
        }

        #endregion
    }
}

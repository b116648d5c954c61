/*
 * Builds the calculators tab's list of tiles from the online tool settings and keeps it in step
 * with market and connectivity changes. Each settings entry becomes a CalculatorsViewModel whose
 * tap either pushes a CalculatorPage or opens the URL externally, depending on its ToolType.
 * Loading runs on construction, on every market or connectivity change, and when HasError turns
 * false while mIsViewModelDirty is set. The dirty flag is cleared only when a load finishes with
 * no error, so a load made while offline is repeated once the error clears. While HasError is true
 * the list is empty, which makes IsEnabled false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using Xamarin.Essentials;

namespace LandeRel.Calculators
{
    public class CalculatorsTabViewModel : BaseTabContentViewModel
    {
        public CalculatorsTabViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            HasNavigationBar = true;
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();
            UpdateHasError(Connectivity.NetworkAccess);
            // The returned Task is not awaited, so the constructor returns before the list is
            // loaded.
            UpdateViewModel();
        }

        /// <summary>
        /// The tab is enabled only when at least one tile exists; an empty list, such as one built
        /// under an error, disables it.
        /// </summary>
        public override bool IsEnabled => CalculatorsViewModels.Any();

        public string Title => Strings.CalculatorsTitle;

        public List<CalculatorsViewModel> CalculatorsViewModels
        {
            get => mCalculatorsViewModels;
            set
            {
                SetValue(ref mCalculatorsViewModels, value);
                // IsEnabled is derived from this list, so its change notification is raised with
                // every assignment.
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool ShowActivityIndicator
        {
            get => mShowActivityIndicator;
            set => SetValue(ref mShowActivityIndicator, value);
        }

        private bool mShowActivityIndicator;
        /// <summary>
        /// Starts as an empty list so IsEnabled can call Any() before the first load completes.
        /// </summary>
        private List<CalculatorsViewModel> mCalculatorsViewModels = new List<CalculatorsViewModel>();

        /// <summary>
        /// Determines, whether the view model has to be updated when network access is given.
        /// </summary>
        private bool mIsViewModelDirty = true;

        protected override void OnMarketChanged(MarketChangedEventArgs marketChangedEventArgs)
        {
            base.OnMarketChanged(marketChangedEventArgs);

            // The flag is set before reloading so that, if this reload runs under an error,
            // recovery in OnHasErrorChanged loads again.
            mIsViewModelDirty = true;
            UpdateViewModel();
        }

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);

            UpdateHasError(connectivityChangedEventArgs.NetworkAccess);
            // Reloads regardless of the dirty flag; with HasError true this yields an empty list.
            UpdateViewModel();
        }

        protected override void OnHasErrorChanged(bool value)
        {
            base.OnHasErrorChanged(value);

            // Only the change to no error triggers a reload.
            if (!value)
            {
                UpdateIfNeeded();
            }
        }

        private void UpdateIfNeeded()
        {
            // Nothing to do when the last load completed without an error.
            if (!mIsViewModelDirty)
            {
                return;
            }

            UpdateViewModel();
        }

        private async Task UpdateViewModel()
        {
            ShowActivityIndicator = true;

            // Title has no setter, so notification is raised here to make bindings read
            // Strings.CalculatorsTitle again.
            RaisePropertyChanged(nameof(Title));
            ErrorPopover = ErrorPopover.GetNoConnectionPopover();

            CalculatorsViewModels = await GetCalculatorsViewModels();

            ShowActivityIndicator = false;

            // HasError is read after the await, so an error that arose during loading leaves the
            // flag set for a later retry.
            if (!HasError)
            {
                mIsViewModelDirty = false;
            }
        }

        private async Task<List<CalculatorsViewModel>> GetCalculatorsViewModels()
        {
            // No settings are requested while an error is present.
            if (HasError)
            {
                return new List<CalculatorsViewModel>();
            }

            var toolSettings = await OnlineSettingsManager.GetToolSettingsAsync();
            var calculatorsViewModels = new List<CalculatorsViewModel>();

            // A null result is treated like an empty settings list.
            if (toolSettings == null)
            {
                return calculatorsViewModels;
            }

            foreach (var settings in toolSettings)
            {
                // Each lambda captures its own loop variable, so every tile acts on its own
                // settings entry.
                var calculatorsViewModel = new CalculatorsViewModel(App, Context)
                {
                    DisplayText = settings.DisplayText,
                    TapGestureCommand = new CanNavigateAsyncCommand(this,
                        () =>
                        {
                            switch (settings.ToolType)
                            {
                                case ToolType.App:
                                    // The pushed page gets a fresh CalculatorViewModel carrying
                                    // this entry's Url and ShowHeader; settings.Id is passed with
                                    // the page.
                                    return NavigateToPageAsync(new CalculatorPage
                                        {
                                            BindingContext = new CalculatorViewModel(App, Context)
                                            {
                                                Url = settings.Url,
                                                HasNavigationBar = settings.ShowHeader
                                            }
                                        }, settings.Id);
                                case ToolType.Browser:
                                    // The external open is not awaited; the command completes
                                    // immediately.
                                    settings.Url.OpenExternalAsync();
                                    return Task.CompletedTask;
                                default:
                                    // An unlisted ToolType throws only when the tile is tapped,
                                    // not while the list is built.
                                    throw new ArgumentOutOfRangeException();
                            }
                        })
                };

                calculatorsViewModels.Add(calculatorsViewModel);
            }

            return calculatorsViewModels;
        }
    }
}

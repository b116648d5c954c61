/*
 * View models for choosing a market: a sorted country list, a sorted language list for one
 * country, and a shared base that tracks the flagged row and finishes the choice. Each list builds
 * MarketItemViewModel rows, and UpdateSelectedMarket keeps at most one row's IsSelectedMarket set.
 * The base reads the flagged row's market code to find its country or to save it through
 * MarketManager. On a country page, choosing a country with several markets pushes a
 * MarketSelectionPage for that country instead of saving. When no valid market exists yet, closing
 * replaces the navigation stack with the app's first page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Resources;
using Xamarin.Forms;

namespace LandeRel.MarketSelection
{
    public sealed class CountrySelectionViewModel : MarketSelectionBaseViewModel
    {
        public CountrySelectionViewModel(IApp app, IPageInteractionContext context, bool showCancel,
            bool hasBackButton) : base(app, context, Strings.MarketSelectionCountryTitle, showCancel, hasBackButton)
        {
            MarketItems = new List<MarketItemViewModel>();

            // Each country gets its own tap command, which captures that iteration's country, so a
            // tap acts on the row that was tapped.
            foreach (var country in MarketManager.Markets.Countries.OrderBy(m => m.Countrytext))
            {
                var tapCommand = new CanNavigateAsyncCommand<MarketItemViewModel>(this, viewModel =>
                    ItemSelected(country, viewModel));
                // A country row starts flagged when any of its markets, combined with the country
                // code, gives the current market code.
                var viewModel = new MarketItemViewModel(app, context, country.Countrytext, country.ToMarketCode(), tapCommand)
                {
                    IsSelectedMarket = country.Markets.Any(m => m.ToMarketCode(country.CountryCode).Equals(MarketManager.CurrentMarketCode))
                };
                MarketItems.Add(viewModel);
            }

            // On the first run no market matches, so the first country in sorted order is flagged;
            // the Done command can then find a flagged row. First needs at least one country here.
            if (IsInitialCall)
            {
                MarketItems.First().IsSelectedMarket = true;
            }
        }

        public override List<MarketItemViewModel> MarketItems { get; }

        /// <summary>
        /// The tapped row is flagged first. A single-market country then waits for Done, while a
        /// multi-market country goes straight to the language page.
        /// </summary>
        private async Task ItemSelected(Country country, MarketItemViewModel viewModel)
        {
            UpdateSelectedMarket(viewModel);

            if (country.HasMultipleMarkets)
            {
                await Context.Navigation.PushAsync(new MarketSelectionPage(country, true));
            }
        }
    }

    sealed class LanguageSelectionViewModel : MarketSelectionBaseViewModel
    {
        /// <summary>
        /// The back button is shown exactly when cancel is hidden.
        /// </summary>
        public LanguageSelectionViewModel(IApp app, IPageInteractionContext context, string countryCode, List<Market> markets,
            bool showCancel) : base(app, context, Strings.MarketSelectionLanguageTitle, showCancel, !showCancel)
        {
            MarketItems = new List<MarketItemViewModel>();

            // When no market matches the current code, the first market in the given order is
            // flagged, which is not necessarily the first row after sorting. The markets list must
            // not be empty.
            var selectedMarket = markets.FirstOrDefault(m => m.ToMarketCode(countryCode).Equals(MarketManager.CurrentMarketCode)) ?? markets.First();
            foreach (var market in markets.OrderBy(ma => ma.MarketName))
            {
                // Here a tap only moves the flag; saving happens through CloseCommand.
                var tapCommand = new Command<MarketItemViewModel>(ItemSelected);
                var viewModel = new MarketItemViewModel(app, context, market.MarketName, market.ToMarketCode(countryCode), tapCommand)
                {
                    IsSelectedMarket = ReferenceEquals(market, selectedMarket)
                };
                MarketItems.Add(viewModel);
            }
        }

        public override List<MarketItemViewModel> MarketItems { get; }

        private void ItemSelected(MarketItemViewModel viewModel)
        {
            UpdateSelectedMarket(viewModel);
        }
    }

    public class MarketItemViewModel : BaseViewModel
    {
        private bool mIsSelectedMarket;

        public MarketItemViewModel(IApp app, IPageInteractionContext context, string text, string marketCode, ICommand command) : base(app, context)
        {
            DisplayText = text;
            TapCommand = command;
            MarketCode = marketCode;
        }

        public string DisplayText { get; }

        public string MarketCode { get; }

        public ICommand TapCommand { get; }

        public bool IsSelectedMarket
        {
            get => mIsSelectedMarket;
            set => SetValue(ref mIsSelectedMarket, value, nameof(IsSelectedMarket));
        }
    }

    public abstract class MarketSelectionBaseViewModel : BaseViewModel
    {
        private bool mHasBackButton;
        private bool mIsCancelVisible;

        public abstract List<MarketItemViewModel> MarketItems { get; }

        protected MarketSelectionBaseViewModel(IApp app, IPageInteractionContext context, string pageTitle, bool showCancel, bool hasBackButton) : base(app, context)
        {
            // This is read once at construction. It decides the cancel button, the tab refresh,
            // and whether closing pops one page or resets the stack.
            IsInitialCall = !MarketManager.IsMarketSetAndValid;

            PageTitle = pageTitle;
            // Cancel is never offered on the first run, because the user must choose a market
            // before leaving.
            IsCancelVisible = showCancel && !IsInitialCall;
            HasBackButton = hasBackButton;

            // For example, pressing Done on the country page with a multi-market country flagged
            // pushes its language page and saves nothing. Otherwise the flagged code is saved and
            // the page closes, and AfterExecute runs after the command.
            CloseCommand = new AsyncLoadingCommand(async () =>
            {
                var selectedCountry = GetSelectedCountry();
                // The type check means the language page, which shares this command, always saves.
                if (selectedCountry.HasMultipleMarkets && this is CountrySelectionViewModel)
                {
                    await Context.Navigation.PushAsync(new MarketSelectionPage(selectedCountry, true));
                    return;
                }

                SaveMarket();
                ClosePage();
            }, AfterExecute);
            CancelCommand = new Command(ClosePage);
        }

        public ICommand CancelCommand { get; }

        public ICommand CloseCommand { get; }

        public bool IsInitialCall { get; }

        public string PageTitle { get; }

        public string DoneText => Strings.Done;

        public bool IsCancelVisible
        {
            get => mIsCancelVisible;
            set
            {
                SetValue(ref mIsCancelVisible, value, nameof(IsCancelVisible), () =>
                {
                    RaisePropertyChanged(nameof(CancelText));
                });
                // The back-button notification fires on every set, even when the value is
                // unchanged.
                RaisePropertyChanged(nameof(HasBackButton));
            }
        }

        /// <summary>
        /// The text is null while cancel is hidden.
        /// </summary>
        public string CancelText => !mIsCancelVisible ? null : Strings.Cancel;

        public bool HasBackButton
        {
            get => mHasBackButton;
            set => SetValue(ref mHasBackButton, value, nameof(HasBackButton));
        }

        /// <summary>
        /// Only the first run sends the tab refresh.
        /// </summary>
        private Task AfterExecute()
        {
            if (!IsInitialCall)
            {
                return Task.CompletedTask;
            }

            // change the tab title when the market is set initially
            MessagingCenter.Send(new RefreshNavigationTabMessage(), nameof(RefreshNavigationTabMessage));
            return Task.CompletedTask;
        }

        private Country GetSelectedCountry()
        {
            return MarketManager.GetCountry(GetSelectedModel().MarketCode);
        }

        /// <summary>
        /// This takes the first flagged row and throws if none is flagged.
        /// </summary>
        private MarketItemViewModel GetSelectedModel()
        {
            return MarketItems.First(i => i.IsSelectedMarket);
        }

        private void SaveMarket()
        {
            MarketManager.SaveMarket(GetSelectedModel().MarketCode);
        }

        /// <summary>
        /// On the first run there is no earlier page to return to, so the stack is rebuilt from the
        /// first page.
        /// </summary>
        private void ClosePage()
        {
            if (!IsInitialCall)
            {
                Close();
                return;
            }

            App.PopToRootAndPush(App.CreateFirstPage());
        }

        /// <summary>
        /// Rows are compared by reference, so only the sender is flagged; a sender that is not in
        /// MarketItems clears every flag.
        /// </summary>
        protected void UpdateSelectedMarket(MarketItemViewModel senderViewModel)
        {
            foreach (var viewModel in MarketItems)
            {
                viewModel.IsSelectedMarket = ReferenceEquals(viewModel, senderViewModel);
            }
        }
    }
}

using System.Linq;
using System.Windows.Input;
using LandeRel.Calculators;
using LandeRel.Common.Infrastructure;
using LandeRel.Home;
using LandeRel.More;
using LandeRel.MyStuff;
using LandeRel.Resources;
using LandeRel.Search;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// View model of the bottom navigation page: one NavigationPageViewModel per tab, of which
    /// exactly one is visible. Switching tabs deactivates the old tab's view model and activates
    /// the new one.
    /// </summary>
    public class BottomNavigationPageViewModel : BaseViewModel
    {
        private NavigationPageViewModel mSelectedNavigationPageViewModel;
        private bool mIsActive;

        public BottomNavigationPageViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            HomeNavigationPageViewModel = CreateNavigationPageViewModel(new HomeTabViewModel(app, context), BottomNavigationTab.HomeTab);
            MyStuffNavigationPageViewModel = CreateNavigationPageViewModel(new MyStuffTabViewModel(app, context), BottomNavigationTab.MyStuffTab);
            SearchNavigationPageViewModel = CreateNavigationPageViewModel(new SearchTabViewModel(app, context), BottomNavigationTab.SearchTab);
            ToolsNavigationPageViewModel = CreateNavigationPageViewModel(new CalculatorsTabViewModel(app, context), BottomNavigationTab.ToolsTab);
            MoreNavigationPagViewModel = CreateNavigationPageViewModel(new MoreTabViewModel(app, context), BottomNavigationTab.MoreTab);

            // A button takes its command's CanExecute as IsEnabled; it follows the tab's own IsEnabled, which the tab bar binds.
            ActivateTabCommand = new Command<NavigationPageViewModel>(ActivateTab, n => n?.TabContentViewModel.IsEnabled != false);

            // The home tab is shown first; its view model is activated when the page appears.
            mSelectedNavigationPageViewModel = HomeNavigationPageViewModel;
            HomeNavigationPageViewModel.IsVisible = true;

            MessagingCenter.Subscribe<BottomNavigationTabMessage>(this, nameof(BottomNavigationTabMessage),
                message => ActivateTab(NavigationPageViewModels.FirstOrDefault(n => n.BottomNavigationTab == message.BottomNavigationTab)));
            // The texts come from the market's strings, which change with the first market choice.
            MessagingCenter.Subscribe<RefreshNavigationTabMessage>(this, nameof(RefreshNavigationTabMessage),
                message => RaisePropertyChanged(string.Empty));
        }

        #region Properties

        public NavigationPageViewModel HomeNavigationPageViewModel { get; }

        public NavigationPageViewModel MyStuffNavigationPageViewModel { get; }

        public NavigationPageViewModel SearchNavigationPageViewModel { get; }

        public NavigationPageViewModel ToolsNavigationPageViewModel { get; }

        public NavigationPageViewModel MoreNavigationPagViewModel { get; }

        /// <summary>
        /// The tab shown now. The page shows the first visible child when this changes.
        /// </summary>
        public NavigationPageViewModel SelectedNavigationPageViewModel
        {
            get => mSelectedNavigationPageViewModel;
            private set => SetValue(ref mSelectedNavigationPageViewModel, value);
        }

        /// <summary>
        /// Takes the NavigationPageViewModel of the tab to show.
        /// </summary>
        public ICommand ActivateTabCommand { get; }

        public string TutorialNavigationHomeTitle => Strings.TutorialNavigationHomeTitle;
        public string TutorialNavigationHomeText => Strings.TutorialNavigationHomeDesc;
        public string TutorialNavigationMyWeltaviaTitle => Strings.TutorialNavigationMyWeltaviaTitle;
        public string TutorialNavigationMyWeltaviaText => Strings.TutorialNavigationMyWeltaviaDesc;
        public string TutorialNavigationSearchTitle => Strings.TutorialNavigationSearchTitle;
        public string TutorialNavigationSearchText => Strings.TutorialNavigationSearchDesc;
        public string TutorialNavigationToolsTitle => Strings.TutorialNavigationToolsTitle;
        public string TutorialNavigationToolsText => Strings.TutorialNavigationToolsDesc;
        public string TutorialNavigationMoreTitle => Strings.TutorialNavigationMoreTitle;
        public string TutorialNavigationMoreText => Strings.TutorialNavigationMoreDesc;

        private NavigationPageViewModel[] NavigationPageViewModels => new[]
        {
            HomeNavigationPageViewModel, MyStuffNavigationPageViewModel, SearchNavigationPageViewModel,
            ToolsNavigationPageViewModel, MoreNavigationPagViewModel
        };

        #endregion

        #region Methods

        /// <summary>
        /// Activates the shown tab's view model when the page appears.
        /// </summary>
        public override void OnContextActivated()
        {
            mIsActive = true;
            SelectedNavigationPageViewModel.TabContentViewModel.OnContextActivated();
        }

        /// <summary>
        /// Deactivates the shown tab's view model when the page disappears.
        /// </summary>
        public override void OnContextDeactivated()
        {
            mIsActive = false;
            SelectedNavigationPageViewModel.TabContentViewModel.OnContextDeactivated();
        }

        private NavigationPageViewModel CreateNavigationPageViewModel(BaseTabContentViewModel tabContentViewModel, BottomNavigationTab bottomNavigationTab)
        {
            return new NavigationPageViewModel(App, Context, tabContentViewModel, bottomNavigationTab);
        }

        /// <summary>
        /// Shows the given tab. Choosing the shown tab again takes it back to its root.
        /// </summary>
        private void ActivateTab(NavigationPageViewModel navigationPageViewModel)
        {
            if (navigationPageViewModel == null)
            {
                return;
            }

            var previous = SelectedNavigationPageViewModel;
            if (previous == navigationPageViewModel)
            {
                navigationPageViewModel.TabContentViewModel.Context?.Navigation.PopToRootAsync();
                navigationPageViewModel.TabContentViewModel.OnContextShowRoot();
                return;
            }

            if (mIsActive)
            {
                previous.TabContentViewModel.OnContextDeactivated();
            }

            // Exactly one tab is visible when the page looks for the visible child.
            previous.IsVisible = false;
            navigationPageViewModel.IsVisible = true;
            SelectedNavigationPageViewModel = navigationPageViewModel;

            if (mIsActive)
            {
                navigationPageViewModel.TabContentViewModel.OnContextActivated();
            }

            MessagingCenter.Send(new OnActivatedMessage(navigationPageViewModel.BottomNavigationTab), nameof(OnActivatedMessage));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MessagingCenter.Unsubscribe<BottomNavigationTabMessage>(this, nameof(BottomNavigationTabMessage));
                MessagingCenter.Unsubscribe<RefreshNavigationTabMessage>(this, nameof(RefreshNavigationTabMessage));
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}

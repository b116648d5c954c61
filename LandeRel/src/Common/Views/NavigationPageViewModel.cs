/*
 * Pairs a tab's content view model with its bottom navigation tab, both fixed at construction.
 */
using LandeRel.Common.Infrastructure;

namespace LandeRel.Common.Views
{
    public class NavigationPageViewModel : BaseViewModel
    {
        bool mIsVisible;

        public NavigationPageViewModel(IApp app, IPageInteractionContext context, BaseTabContentViewModel tabContentViewModel,
                                       BottomNavigationTab bottomNavigationTab) : base(app, context)
        {
            TabContentViewModel = tabContentViewModel;
            BottomNavigationTab = bottomNavigationTab;
        }

        /// <summary>
        /// Only this flag can change after construction, so it is the only member that notifies
        /// bindings.
        /// </summary>
        public bool IsVisible
        {
            get => mIsVisible;
            set => SetValue(ref mIsVisible, value);
        }

        public BaseTabContentViewModel TabContentViewModel { get; }

        public BottomNavigationTab BottomNavigationTab { get; }
    }
}

/*
 * Builds a tabbed page bound to a BottomNavigationPageViewModel, which gets the app and a page
 * interaction context tied to this page. When the view model changes its selected navigation page,
 * the page shows the first visible child tab. Appearing and disappearing are passed on as context
 * activation and deactivation.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomNavigationPage : BaseBottomNavigationPage
    {
        public BottomNavigationPage (IApp app)
        {
	        // Resolves the interaction context from the app's services and points it at this page
	        // before the view model receives it.
	        IPageInteractionContext GetPageInteractionContext() {
		        IPageInteractionContext pageInteractionContext = App.Current.Services.GetService<IPageInteractionContext>();
		        pageInteractionContext.SetNavigableElement(this);
		        return pageInteractionContext;
	        }

            InitializeComponent ();

            var bottomNavigationPageViewModel = new BottomNavigationPageViewModel(app, GetPageInteractionContext());
            BindingContext = bottomNavigationPageViewModel;

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, LandeRel.Resources.Strings.Back);

            bottomNavigationPageViewModel.PropertyChanged += BottomNavigationPageViewModel_OnPropertyChanged;
        }

        BottomNavigationPageViewModel BottomNavigationPageViewModel => BindingContext as BottomNavigationPageViewModel;

        void BottomNavigationPageViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(BottomNavigationPageViewModel.SelectedNavigationPageViewModel))
            {
                // The first visible child becomes current; if no child is visible, CurrentPage
                // stays as it was.
                Page page = Children.Where(child => child.IsVisible).FirstOrDefault();
                if (page != null)
                {
                    CurrentPage = page;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cast yields null when BindingContext holds another type, so the call is skipped.
            BottomNavigationPageViewModel?.OnContextActivated();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BottomNavigationPageViewModel?.OnContextDeactivated();
        }
    }
}

/*
 * Shows the onboarding welcome page without a navigation bar, binds it to a view model built from
 * services the base page's Get supplies, and ignores the back button.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using LandeRel.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingWelcomePage : BaseContentPage
    {
        public OnboardingWelcomePage()
        {
            InitializeComponent();

            BindingContext = new OnboardingWelcomePageViewModel(
                Get<Common.Infrastructure.IApp>(),
                Get<Common.Infrastructure.IPageInteractionContext>());

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button cannot
            // leave this page.
            return true;
        }
    }
}

using LandeRel.Common.Views;
using System.Net.Mail;
using LandeRel.Shared.Services.DialogService;
using LandeRel.Shared.Services.LoadingService;
using LandeRel.Common.SwipableNavigationPage;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LandeRel.Common.Views.Popups;
using LandeRel.Common.Popups.IconsTitlesDescriptionsListPopup;
using LandeRel.Shared.Abstractions;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : NavigationContentPage
    {
        public SupportPage()
        {
            // Builds the XAML layout; the page sets no BindingContext here, so SupportViewModels
            // binds to whatever context it's given.
            InitializeComponent();
        }
    }
}

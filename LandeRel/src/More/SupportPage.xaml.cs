/*
 * A support screen whose layout comes from compiled XAML and which derives from
 * NavigationContentPage.
 */
using LandeRel.Common.Views;
using System.Net.Mail;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : NavigationContentPage
    {
        public SupportPage()
        {
            // Loads the page's XAML; elements named there are only set after this call.
            InitializeComponent();
        }
    }
}

/*
 * Part of the App class: pins a fixed build configuration and exposes the Xamarin.Forms main page
 * through IApp.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace LandeRel
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application, IApp
    {
        /// <summary>
        /// Static and get-only, so it is fixed at Production for the whole process.
        /// </summary>
        public static BuildConfig BuildConfig { get; } = BuildConfig.Production;

        /// <summary>
        /// Explicit implementation: reachable only through IApp, and read-only there.
        /// </summary>
        Page IApp.MainPage
        {
            get => MainPage;
        }
    }
}

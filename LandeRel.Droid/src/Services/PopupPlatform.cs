using System.Threading.Tasks;
using Android.Views;
using LandeRel.Droid.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

[assembly: Dependency(typeof(PopupPlatform))]
namespace LandeRel.Droid.Services
{
    /// <summary>
    /// Puts the popups of the popup stack on the phone's screen: each popup page's Forms renderer lies over the activity's
    /// window content.
    /// </summary>
    public class PopupPlatform : IPopupPlatform
    {
        /// <summary>
        /// Creates the popup page's renderer, adds its view over the window content, lays the page out to the window's size
        /// and sends it Appearing.
        /// </summary>
        public Task AddAsync(PopupPage page)
        {
            var activity = MainActivity.Instance;
            var decorView = (ViewGroup)activity.Window.DecorView;
            page.Parent = Application.Current.MainPage;
            var renderer = FormsPlatform.CreateRendererWithContext(page, activity);
            FormsPlatform.SetRenderer(page, renderer);
            decorView.AddView(renderer.View, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            page.Layout(new Rectangle(0, 0, activity.FromPixels(decorView.Width), activity.FromPixels(decorView.Height)));
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the popup page's view off the window, disposes its renderer and sends the page Disappearing.
        /// </summary>
        public Task RemoveAsync(PopupPage page)
        {
            var renderer = FormsPlatform.GetRenderer(page);
            if (renderer != null)
            {
                (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View);
                renderer.Dispose();
                FormsPlatform.SetRenderer(page, null);
            }
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}

using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Droid.Services;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform.Android;

namespace LandeRel.Droid
{
    /// <summary>
    /// The Forms host activity, started by SplashActivity (the launcher). It initialises Essentials and Forms, registers the
    /// Android services in the App callback and loads the App. Portrait unless a video page frees the orientation.
    /// </summary>
    [Activity(Theme = "@style/LandeRel", ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode
                               | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        #region Properties

        /// <summary>
        /// The running activity. Set before the App loads, because renderers and services read it while the first page renders.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        /// <summary>
        /// Receives the activity results of this activity (request code, result, data); ImageGalleryService sets it before it
        /// starts the picker.
        /// </summary>
        public Action<int, Result, Intent> OnActivityResultAction { get; set; }

        #endregion

        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Instance = this;
            // The toolbar of every NavigationPage; BaseContentPageRenderer finds it by its id app_bar.
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            LoadApplication(new App(app =>
            {
                app.Services.ConfigureService<IImageGalleryService>(new ImageGalleryService());
                app.Services.ConfigureService<ILiveChatService>(new LiveChatService());
                app.Services.ConfigureService<INetworkInfoService>(new NetworkInfoService(ApplicationContext));
                app.Services.ConfigureService<IDeviceOrientationService>(new DeviceOrientationService());
                app.Services.ConfigureService<INavigationPageService>(new NavigationPageService());
                app.Services.ConfigureService<IScreenService>(new ScreenService(this));
                app.Services.ConfigureService<IShareService>(new ShareService());
            }));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            OnActivityResultAction?.Invoke(requestCode, resultCode, data);
        }

        /// <summary>
        /// Back closes the top popup (quick tour, tutorial tips, loading popups) first; with none open, the default.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials completes its pending permission requests (camera) from here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Lets the keyboard resize the window, so a web page can scroll its focused field into view (calculators).
        /// </summary>
        public void EnableKeyboardAdjustment()
        {
            SetWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// Restores the Forms default: the keyboard pans the window; pages such as search move their own controls.
        /// </summary>
        public void DisableKeyboardAdjustment()
        {
            SetWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        }

        private static void SetWindowSoftInputModeAdjust(WindowSoftInputModeAdjust adjust)
        {
            // FormsAppCompatActivity applies the application's platform setting to the window whenever it changes.
            global::Xamarin.Forms.Application.Current?.On<global::Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(adjust);
        }

        #endregion
    }
}

// Stand-in for the phone's launch of the app (MainActivity.OnCreate on Android): Forms, the API stand-in, the App, the screen.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiServer;
using LandeRel.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace LandeRel.Host
{
    /// <summary>
    /// One run of the app on this machine: Forms initialised on the calling thread, app data in a data folder, the API
    /// stand-in on 127.0.0.1, the real App created with this machine's device services, start and appearing sent.
    /// Sessions run one at a time (Forms state is process-global); a new session replaces the previous one.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        readonly bool mOwnsApi;

        HostSession(ApiStandIn api, bool ownsApi) { Api = api; mOwnsApi = ownsApi; }

        /// <summary>The API stand-in the app talks to.</summary>
        public ApiStandIn Api { get; }

        /// <summary>The running app.</summary>
        public App App { get; private set; }

        /// <summary>The screen: text, taps, typing, Back, dialogs.</summary>
        public Screen Screen { get; private set; }

        /// <summary>The device services registered in the app (share, gallery, ...).</summary>
        public DeviceServices Devices { get; } = new DeviceServices();

        /// <summary>The renderer stand-ins (camera, web views).</summary>
        public Renderers Renderers { get; } = new Renderers();

        /// <summary>The folder of the app's data (preferences, files).</summary>
        public string DataDirectory => DesktopPlatform.DataDirectory;

        /// <summary>
        /// Starts the app with its data in dataDirectory (null: LANDEREL_DATA, else ./landerel-data; a new folder is a new
        /// user). Uses the given API stand-in (start it where no UI thread is current, e.g. before the first session), or
        /// starts one that the session stops on dispose.
        /// </summary>
        public static HostSession Start(string dataDirectory = null, ApiStandIn api = null)
        {
            var ui = FormsPlatform.Init();
            foreach (var popup in PopupNavigation.Instance.PopupStack.ToList()) PopupNavigation.Instance.RemovePageAsync(popup, false);   // a new process has none
            ui.Pump();
            DesktopPlatform.MainThreadInvoker = action => ui.Post(_ => action(), null);   // Essentials' main thread is the UI thread
            if (dataDirectory != null) DesktopPlatform.DataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(DesktopPlatform.DataDirectory);
            // off the UI thread: its awaits must not wait for a UI thread that the app may block (.Result on a request)
            var session = new HostSession(api ?? Task.Run(() => ApiStandIn.Start()).Result, api == null);
            AppSettings.MobileAppsApiBaseUrl = session.Api.MobileAppsApiBaseUrl;
            Internet.Start();   // outside addresses answer while online
            session.App = new App(app => session.Devices.Register(app));
            MarketManager.InitPreferences();   // its preferences belong to this App's container
            session.Screen = new Screen(session.App, ui, session.Renderers);
            session.Screen.Start();
            return session;
        }

        /// <summary>Stops the API stand-in if this session started it.</summary>
        public void Dispose()
        {
            if (mOwnsApi) Api.Dispose();
        }
    }
}

// Stand-in for the phone's launch of the app (MainActivity.OnCreate on Android): Forms, the API stand-in, the App, the screen.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ApiServer;
using LandeRel.Resources;
using Xamarin.Essentials;

namespace LandeRel.Host
{
    /// <summary>
    /// One run of the app on this machine: Forms initialised on a UI thread of its own, app data in a data folder, the API
    /// stand-in on 127.0.0.1, the real App created with this machine's device services, start and appearing sent.
    /// Sessions run one at a time (Forms state is process-global); a new session ends the previous one.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        static HostSession sCurrent;
        readonly bool mOwnsApi;
        UiThread mUi;
        SynchronizationContext mDriverContext;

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

        /// <summary>The session's UI thread.</summary>
        public UiThread UiThread => mUi;

        /// <summary>
        /// Starts the app with its data in dataDirectory (null: LANDEREL_DATA, else ./landerel-data; a new folder is a new
        /// user) on a new UI thread, as a new process on the phone. Uses the given API stand-in, or starts one that the
        /// session stops on dispose. The calling thread (the driver) keeps going: its own calls into the app continue on
        /// the UI thread after their first await, and what it posts to the main thread through Essentials runs there at once.
        /// </summary>
        public static HostSession Start(string dataDirectory = null, ApiStandIn api = null)
        {
            sCurrent?.Dispose();
            if (dataDirectory != null) DesktopPlatform.DataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(DesktopPlatform.DataDirectory);
            lock (DesktopPlatform.Opened) DesktopPlatform.Opened.Clear();
            lock (Internet.Requested) Internet.Requested.Clear();
            // on a pool thread: the stand-in's awaits must not wait for a UI thread
            var session = sCurrent = new HostSession(api ?? Task.Run(StartApi).Result, api == null);
            try
            {
                var ui = session.mUi = FormsPlatform.Init();
                AppSettings.MobileAppsApiBaseUrl = session.Api.MobileAppsApiBaseUrl;
                Internet.Start();   // outside addresses answer while online
                int driver = Environment.CurrentManagedThreadId;
                session.mDriverContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(ui);
                int timeout = ui.TimeoutMs;
                ui.TimeoutMs = 60000;   // the first App of a process loads for a while
                session.App = ui.Invoke(() =>
                {
                    // Essentials' main thread is the UI thread; the driver's posts run there before it goes on
                    DesktopPlatform.MainThreadInvoker = action => { if (Environment.CurrentManagedThreadId == driver) ui.Invoke(action); else ui.Post(_ => action(), null); };
                    var app = new App(a => session.Devices.Register(a));
                    MarketManager.InitPreferences();   // its preferences belong to this App's container
                    return app;
                });
                session.Screen = new Screen(session.App, ui, session.Renderers);
                session.Screen.Start();
                ui.TimeoutMs = timeout;
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Starts the API stand-in on the port kept in the data folder, as a phone's API address stays between starts;
        /// a new folder (or a port taken meanwhile) gets a free port, which is kept for the next start.
        /// </summary>
        static ApiStandIn StartApi()
        {
            var file = Path.Combine(DesktopPlatform.DataDirectory, "api-port");
            ApiStandIn api = null;
            if (File.Exists(file) && int.TryParse(File.ReadAllText(file), out int port))
                try { api = ApiStandIn.Start(port); } catch (HttpListenerException) { }
            api ??= ApiStandIn.Start();
            File.WriteAllText(file, new Uri(api.BaseUrl).Port.ToString());
            return api;
        }

        /// <summary>
        /// Ends the session: its UI thread stops (one the app has blocked is left behind), subscriptions and popups are
        /// dropped; stops the API stand-in if this session started it.
        /// </summary>
        public void Dispose()
        {
            if (sCurrent != this) return;
            sCurrent = null;
            if (mUi != null && SynchronizationContext.Current == mUi) SynchronizationContext.SetSynchronizationContext(mDriverContext);
            DesktopPlatform.MainThreadInvoker = null;
            mUi?.Dispose();
            FormsPlatform.Reset();
            if (mOwnsApi) Api.Dispose();
        }
    }
}

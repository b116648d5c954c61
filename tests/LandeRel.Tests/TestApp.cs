// Starts the real App on the host's stand-ins (the phone) for one test, as a new user in a new data folder,
// with one API stand-in on 127.0.0.1 shared by all tests.
using System;
using System.IO;
using System.Linq;
using ApiServer;
using LandeRel.Host;
using LandeRel.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandeRel.Tests
{
    static class TestApp
    {
        static readonly Lazy<ApiStandIn> sApi = new Lazy<ApiStandIn>(() => ApiStandIn.Start());

        /// <summary>The API stand-in all sessions talk to.</summary>
        public static ApiStandIn Api => sApi.Value;

        /// <summary>A new, empty data folder: a new user.</summary>
        public static string NewDataDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), "landerel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Starts the app online with its data in dataDirectory (default: a new user), on the shared API stand-in or, with
        /// ownApi, on one that the session starts as the host does.
        /// </summary>
        public static HostSession Start(string dataDirectory = null, bool ownApi = false)
        {
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            return HostSession.Start(dataDirectory ?? NewDataDirectory(), ownApi ? null : Api);
        }

        /// <summary>
        /// Starts as a new user, picks the country (and language) on the market selection page, taps Done, passes the
        /// onboarding and closes the tutorial popups: the tab bar is then shown. Not online: the network is off from the market choice on.
        /// </summary>
        public static HostSession StartAtHome(string country = "United Kingdom", string language = null, string dataDirectory = null,
            bool ownApi = false, bool online = true)
        {
            var session = Start(dataDirectory, ownApi);
            if (!online) DesktopPlatform.SetNetworkAccess(NetworkAccess.None);
            var screen = session.Screen;
            screen.Tap(country);
            if (language != null) screen.Tap(language);
            screen.Tap("Done");
            if (screen.Render().Contains("OnboardingWelcomePage")) screen.Tap(Strings.GetString("LetsGo"));
            CloseTutorial(session);
            return session;
        }

        /// <summary>Closes the tutorial popups (Back on each) until none is open.</summary>
        public static void CloseTutorial(HostSession session)
        {
            for (int i = 0; i < 30 && session.Screen.WaitUntil(() => PopupNavigation.Instance.PopupStack.Any(), 300); i++)
                session.Screen.Back();
        }
    }
}

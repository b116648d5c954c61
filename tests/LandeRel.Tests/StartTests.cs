// Start jobs: market selection on a first start, onboarding, the tab bar, a second start, the tutorial.
using System.IO;
using System.Linq;
using LandeRel.Common.Extensions;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Resources;
using Xunit;

namespace LandeRel.Tests
{
    /// <summary>
    /// Each test gets its own session from TestApp, which turns network access on and, unless a
    /// data folder is passed, uses a new one, so the app starts on market selection.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartListsTheCountriesAndDoneSavesTheChosenMarket()
        {
            using var session = TestApp.Start();
            var screen = session.Screen.Render();
            Assert.Contains("MarketSelectionPage", screen);
            foreach (var country in new[] { "Deutschland", "France", "Österreich", "Schweiz / Suisse", "United Kingdom" })
                Assert.Contains(country, screen);

            // Choosing Switzerland brings up a language choice, and the chosen language decides
            // the saved market code.
            session.Screen.Tap("Schweiz / Suisse");
            Assert.Contains("Français", session.Screen.Render());
            session.Screen.Tap("Français");
            session.Screen.Tap("Done");

            // The code is checked both in memory and in the preferences file on disk, so the
            // choice is persisted, not just held by the running app.
            Assert.Equal("fr-CH", MarketManager.CurrentMarketCode);
            Assert.Contains("fr-CH", File.ReadAllText(Path.Combine(session.DataDirectory, "preferences.json")));
            // A stack holding only the tab bar shows that this market goes straight to the tabs,
            // while the United Kingdom gets onboarding.
            Assert.IsType<BottomNavigationPage>(Assert.Single(session.App.MainPage.Navigation.NavigationStack));   // no onboarding there
        }

        [Fact]
        public void OnboardingIgnoresBackAndLetsGoStoresItsVersionAndShowsTheTabBar()
        {
            using var session = TestApp.Start();
            session.Screen.Tap("United Kingdom");
            session.Screen.Tap("Done");
            // Back reports that it was handled, yet the onboarding page is still shown, so Back is
            // swallowed there.
            Assert.True(session.Screen.Back());
            Assert.Contains("OnboardingWelcomePage", session.Screen.Render());

            session.Screen.Tap("Let's go");
            var preferences = App.Current.Services.GetService<IPreferencesProvider>();
            // The stored version must reach the current page version, or onboarding would be shown
            // again.
            Assert.True(preferences.GetVersion(PreferenceKeys.OnboardingVersion) >= AppSettings.OnboardingPageVersion);
            Assert.IsType<BottomNavigationPage>(Assert.Single(session.App.MainPage.Navigation.NavigationStack));
        }

        [Fact]
        public void SecondStartShowsTheTabBarInTheSavedMarketsLanguage()
        {
            var data = TestApp.NewDataDirectory();
            // The first session is disposed before the second starts on the same folder, so the
            // second reads what the first saved.
            using (var first = TestApp.Start(data))
            {
                first.Screen.Tap("Deutschland");
                first.Screen.Tap("Done");
                // The button reads in German because the chosen market is Deutschland.
                first.Screen.Tap("Los geht's");
            }
            using var session = TestApp.Start(data);
            TestApp.CloseTutorial(session);
            var screen = session.Screen.Render();
            Assert.Contains("(NavigationContentPage/HomeTab)", screen);
            Assert.Contains("Produkte nach Kategorie finden", screen);
        }

        [Fact]
        public void TutorialShowsTheIntroThenItsStepsOnceAndNotAgainWhenCompleted()
        {
            var data = TestApp.NewDataDirectory();
            // This static switch is shared by the whole app, so the finally block resets it even
            // when an assertion fails.
            AppSettings.CanBackNavigateTutorial = true;   // the app's switch for "previous"
            try
            {
                using var session = TestApp.Start(data);
                var screen = session.Screen;
                screen.Tap("United Kingdom");
                screen.Tap("Done");
                screen.Tap("Let's go");
                Assert.Contains("Quick tour", screen.Render());
                screen.Tap("Start");
                Assert.Contains("SEARCH | ", screen.Render());
                screen.Tap("swipe-left");
                Assert.Contains("BARCODE SCANNER | ", screen.Render());
                screen.Tap("swipe-right");
                Assert.Contains("SEARCH | ", screen.Render());
                // The cap of 20 swipes keeps a tutorial that never ends from hanging the test; the
                // check after the loop then fails instead.
                for (int i = 0; i < 20 && screen.Popups.Any(); i++)   // home steps, then the tab bar's steps, without a second intro
                {
                    Assert.DoesNotContain("(InfoPage)", screen.Render());
                    screen.Tap("swipe-left");
                }
                Assert.Empty(screen.Popups);
            }
            finally { AppSettings.CanBackNavigateTutorial = false; }
            using var again = TestApp.Start(data);
            // WaitUntil returns false when no popup appears within 1000 ms, which means a
            // completed tutorial stays closed on the next start.
            Assert.False(again.Screen.WaitUntil(() => again.Screen.Popups.Any(), 1000));
        }
    }
}

// Start jobs: market selection on a first start, onboarding, the tab bar, a second start, the tutorial.
using System.IO;
using LandeRel.Resources;
using Xunit;

namespace LandeRel.Tests
{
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

            session.Screen.Tap("Schweiz / Suisse");
            Assert.Contains("Français", session.Screen.Render());
            session.Screen.Tap("Français");
            session.Screen.Tap("Done");

            Assert.Equal("fr-CH", MarketManager.CurrentMarketCode);
            Assert.Contains("fr-CH", File.ReadAllText(Path.Combine(session.DataDirectory, "preferences.json")));
        }
    }
}

// Shell jobs: the tab bar (Home, My stuff, Search, Tools, More) shows the tapped tab and hides the others.
using System.Linq;
using LandeRel.Common.Views;
using Xamarin.Essentials;
using Xunit;

namespace LandeRel.Tests
{
    public class ShellTests
    {
        [Fact]
        public void TabBarShowsTheTappedTabOnlyAndToolsIsDisabledWithoutTools()
        {
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            var bar = (BottomNavigationPage)session.App.MainPage.Navigation.NavigationStack[0];
            foreach (var (icon, tab) in new[] { ("icon_profile", "MyStuffTab"), ("icon_search", "SearchTab"), ("icon_tools", "CalculatorsTab"), ("icon_menu_burger", "MoreTab"), ("icon_home", "HomeTab") })
            {
                screen.Tap(icon);
                TestApp.CloseTutorial(session);
                var text = screen.Render();
                Assert.Contains($"/{tab})", text);
                Assert.Contains($"<{icon}_active>", text);
                Assert.Same(bar.CurrentPage, Assert.Single(bar.Children, page => page.IsVisible));
            }

            DesktopPlatform.SetNetworkAccess(NetworkAccess.None);   // no tool settings to be had: the market has no tools
            TestApp.CloseTutorial(session);
            Assert.Contains("Button <icon_tools_inactive> (disabled)", screen.Render());
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(session);
            Assert.True(screen.WaitUntil(() => screen.Render().Contains("Button <icon_tools>")));

            // a first start offline: no tools from the start, the tab is disabled until they load online
            using var offline = TestApp.StartAtHome(online: false);
            Assert.Contains("Button <icon_tools_inactive> (disabled)", offline.Screen.Render());
            DesktopPlatform.SetNetworkAccess(NetworkAccess.Internet);
            TestApp.CloseTutorial(offline);
            Assert.True(offline.Screen.WaitUntil(() => offline.Screen.Render().Contains("Button <icon_tools>")));
        }
    }
}

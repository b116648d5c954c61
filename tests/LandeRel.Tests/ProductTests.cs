// scratch (jobs7)
using System;
using System.IO;
using LandeRel.Host;
using Xunit;

namespace LandeRel.Tests
{
    public class ProductTests
    {
        static void Log(HostSession s, string what) => File.AppendAllText("/tmp/j7/out.txt", "### " + what + "\n" + s.Screen.Render());
        static void Try(HostSession s, string what, Action a) { try { a(); } catch (Exception e) { File.AppendAllText("/tmp/j7/out.txt", "!!! " + what + ": " + e + "\n"); } Log(s, what); }

        [Fact]
        public void Explore()
        {
            File.WriteAllText("/tmp/j7/out.txt", "");
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.TypeInto("search Search", "Arco");
            screen.WaitUntil(() => screen.Render().Contains("PRODUCT"));
            screen.Tap("row (p-arco.png) | Flush plate Arco | 2 articles");
            screen.Wait(1000);
            TestApp.CloseTutorial(session);
            Try(session, "show more", () => screen.Tap("SHOW MORE"));
            Try(session, "show less", () => screen.Tap("SHOW LESS"));
            Try(session, "intended use", () => screen.Tap("Flush plates overview"));
            File.AppendAllText("/tmp/j7/out.txt", "opened: " + string.Join(",", Xamarin.Essentials.DesktopPlatform.Opened) + "\n");
            Try(session, "spare parts tab", () => { screen.Tap("Spare parts"); screen.Wait(1500); });
            Try(session, "know-how tab", () => { screen.Tap("Know-how"); screen.Wait(500); TestApp.CloseTutorial(session); });
            Try(session, "text size", () => screen.Tap("toolbar <icon_textsize>"));
            Try(session, "fullscreen", () => { screen.Tap("Product"); screen.Tap("icon_fullscreen"); });
            Try(session, "back", () => screen.Back());
            Try(session, "bookmark", () => screen.Tap("toolbar Bookmark"));
            Try(session, "share", () => screen.Tap("toolbar Share"));
            File.AppendAllText("/tmp/j7/out.txt", "shared: " + string.Join(",", session.Devices.Share.SharedLinks) + "\n");
            Try(session, "datasheet", () => { screen.Tap("toolbar View data sheet"); screen.Wait(1500); });
            Try(session, "back", () => screen.Back());
            Try(session, "accessory", () => { screen.Tap("Installation frame WC 112 cm"); screen.Wait(1500); TestApp.CloseTutorial(session); });
        }
    }
}

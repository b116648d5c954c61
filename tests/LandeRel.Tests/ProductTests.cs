// scratch (jobs7)
using System;
using System.IO;
using LandeRel.Host;
using Xunit;

namespace LandeRel.Tests
{
    public class ProductTests
    {
        static readonly string sOut = "/tmp/j7/out-" + Environment.ProcessId + ".txt";
        static void Log(HostSession s, string what) => File.AppendAllText(sOut, "### " + what + "\n" + s.Screen.Render());
        static void Note(string t) => File.AppendAllText(sOut, t + "\n");
        static void Try(HostSession s, string what, Action a) { try { a(); } catch (Exception e) { Note("!!! " + what + ": " + e); } Log(s, what); }

        [Fact]
        public void Explore()
        {
            if (Environment.GetEnvironmentVariable("J7") == null) return;
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.TypeInto("search Search", "Arco");
            screen.WaitUntil(() => screen.Render().Contains("PRODUCT"));
            Log(session, "home"); screen.Tap("Flush plate Arco | 2 articles");
            screen.Wait(1000);
            TestApp.CloseTutorial(session);
            Try(session, "fullscreen", () => { screen.Tap("tap Image <p-arco-2.png>"); });
            Try(session, "close", () => { screen.Tap("button CloseButton"); TestApp.CloseTutorial(session); });
            Try(session, "text size", () => screen.Tap("toolbar <icon_textsize>"));
            Note("size " + LandeRel.Common.Infrastructure.FontSizeProvider.Instance.SectionContentSize);
            Try(session, "bigger", () => screen.Tap(screen.Find("tap BoxView") + 1));
            Note("size " + LandeRel.Common.Infrastructure.FontSizeProvider.Instance.SectionContentSize);
            Try(session, "outside", () => screen.Tap("tap: StackLayout"));
            Try(session, "bookmark", () => screen.Tap("toolbar Bookmark"));
            Try(session, "share", () => screen.Tap("toolbar Share"));
            Note("shared: " + string.Join(",", session.Devices.Share.SharedLinks));
            Try(session, "datasheet", () => { screen.Tap("toolbar View data sheet"); screen.Wait(1500); });
            Try(session, "back", () => { screen.Back(); TestApp.CloseTutorial(session); });
            Try(session, "know-how tab", () => { screen.Tap("Know-how"); screen.Wait(500); TestApp.CloseTutorial(session); });
            Try(session, "doc", () => { screen.Tap("tap: KnowHowItemView"); screen.Wait(1500); });
            Try(session, "back", () => { screen.Back(); TestApp.CloseTutorial(session); });
            Try(session, "video", () => { screen.Tap(screen.Find("tap: KnowHowItemView") + 2); screen.Wait(1500); });
            Note("internet: " + string.Join(",", Internet.Requested));
            Try(session, "back", () => { screen.Back(); TestApp.CloseTutorial(session); });
            Try(session, "ellipsis", () => { screen.Tap("tap: (icon_ellipsis)"); });
            Try(session, "spare parts tab", () => { screen.Tap("Spare parts"); screen.Wait(1500); });
            Try(session, "open details", () => { screen.Tap("icon_arrow_right"); screen.Wait(1500); TestApp.CloseTutorial(session); });
        }
    }
}

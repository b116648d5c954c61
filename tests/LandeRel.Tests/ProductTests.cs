// scratch (jobs7)
using System;
using System.IO;
using System.Linq;
using LandeRel.Host;
using LandeRel.Search.Product;
using Xunit;

namespace LandeRel.Tests
{
    public class ProductTests
    {
        static readonly string sOut = "/tmp/j7/out-" + Environment.ProcessId + ".txt";
        static void Log(HostSession s, string what) => File.AppendAllText(sOut, "### " + what + "\n" + s.Screen.Render());
        static void Note(string t) => File.AppendAllText(sOut, t + "\n");
        static void Try(HostSession s, string what, Action a) { try { a(); } catch (Exception e) { Note("!!! " + what + ": " + e); } Log(s, what); }
        static void TapT(Screen screen, string start, int nth = 0)
        {
            screen.Render();
            var t = screen.Targets.Select((d, i) => (d, i)).Where(x => x.d.StartsWith(start)).ElementAt(nth);
            screen.Tap(t.i + 1);
        }
        static void Ready(HostSession s) { s.Screen.WaitUntil(() => s.Screen.CurrentPage is ProductPage || s.Screen.CurrentPage is LandeRel.SpareParts.SparePartsPage); s.Screen.Wait(300); TestApp.CloseTutorial(s); }

        [Fact]
        public void Explore2()
        {
            if (Environment.GetEnvironmentVariable("J7") == null) return;
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.TypeInto("search Search", "Fill valve");
            screen.WaitUntil(() => screen.Render().Contains("SPARE"));
            Log(session, "home");
            screen.Tap("Fill valve type 380");
            Ready(session);
            Log(session, "page");
            Try(session, "information", () => screen.Tap("Information"));
            Note(string.Join("\n", screen.Targets));
            Try(session, "expand", () => TapT(screen, "tap SHOW MORE"));
            Try(session, "related", () => { TapT(screen, "tap (sp-212"); Ready(session); });
            Try(session, "back", () => { screen.Back(); Ready(session); });
            Try(session, "articles", () => screen.Tap("Article list"));
            Try(session, "art row", () => screen.Tap("Float"));
            Try(session, "spt row", () => { screen.Tap("Flush valve type 212"); Ready(session); });
            Try(session, "back", () => { screen.Back(); Ready(session); });
            Try(session, "image", () => { TapT(screen, "tap (sp-380"); });
            Try(session, "close", () => { TapT(screen, "button icon_close_dark"); Ready(session); });
            Try(session, "share", () => { screen.Tap("toolbar Share"); Note("shared: " + string.Join(",", session.Devices.Share.SharedLinks)); });
            Try(session, "bookmark", () => { screen.Tap("toolbar Bookmark"); });
            Try(session, "datasheet", () => { screen.Tap("toolbar View data sheet"); screen.Wait(1000); });
        }

        [Fact]
        public void Explore()
        {
            if (Environment.GetEnvironmentVariable("J7") == null) return;
            using var session = TestApp.StartAtHome();
            var screen = session.Screen;
            screen.TypeInto("search Search", "Arco");
            screen.WaitUntil(() => screen.Render().Contains("PRODUCT"));
            screen.Tap("Flush plate Arco | 2 articles");
            Ready(session);
            Try(session, "fullscreen", () => TapT(screen, "tap (p-arco-2.png)"));
            Try(session, "close", () => { TapT(screen, "button icon_close_dark", 1); Ready(session); });
            Try(session, "text size", () => screen.Tap("toolbar <icon_textsize>"));
            Try(session, "bigger", () => TapT(screen, "tap (icon_smallertext", 2));
            Note("size " + LandeRel.Common.Infrastructure.FontSizeProvider.Instance.SectionContentSize);
            Try(session, "smaller", () => TapT(screen, "tap (icon_smallertext", 1));
            Note("size " + LandeRel.Common.Infrastructure.FontSizeProvider.Instance.SectionContentSize);
            Try(session, "outside", () => TapT(screen, "tap (icon_smallertext", 0));
            Try(session, "know-how tab", () => { screen.Tap("Know-how"); screen.Wait(500); TestApp.CloseTutorial(session); });
            Note(string.Join("\n", screen.Targets));
            Try(session, "doc", () => { TapT(screen, "tap (icon_pdf) | Flush plate Arco"); screen.Wait(1500); });
            Try(session, "back", () => { screen.Back(); Ready(session); });
            Try(session, "video", () => { TapT(screen, "tap (icon_video)"); screen.Wait(1500); });
            Note("internet: " + string.Join(",", Internet.Requested));
            Try(session, "back", () => { screen.Back(); Ready(session); });
            Try(session, "ellipsis", () => { TapT(screen, "tap (icon_ellipsis)"); });
            Try(session, "save", () => { screen.Answer("BOOKMARK"); });
            Try(session, "ellipsis video", () => { TapT(screen, "tap (icon_ellipsis)", 1); });
            Try(session, "share video", () => { screen.Answer("SHARE"); Note("shared: " + string.Join(",", session.Devices.Share.SharedLinks)); });
            Try(session, "ellipsis doc again", () => { TapT(screen, "tap (icon_ellipsis)", 0); });
            Try(session, "cancel", () => { screen.Answer("Cancel"); });
            Try(session, "spare parts tab", () => { screen.Tap("Spare parts"); screen.Wait(1500); });
            Try(session, "open details", () => { screen.Tap("icon_arrow_right"); Ready(session); });
            Try(session, "spt link", () => { screen.Tap("Flush valve type 212"); Ready(session); });
        }
    }
}

using System;
using System.Linq;
using LandeRel.Search;
using Xunit;
using Xunit.Abstractions;

namespace LandeRel.Tests
{
    public class HomeSearchTests
    {
        readonly ITestOutputHelper mOut;
        public HomeSearchTests(ITestOutputHelper output) { mOut = output; }

        [Fact]
        public void Explore()
        {
            using var session = TestApp.StartAtHome();
            var s = session.Screen;
            s.Tap("icon_search");
            TestApp.CloseTutorial(session);
            s.TypeInto("search Search products", "flush plate");
            s.Tap("search Search products");
            s.WaitUntil(() => s.Render().Contains("5 Results"), 5000);
            s.Tap("Know-how");
            var vm = (SearchTabViewModel)((Xamarin.Forms.View)null ?? null)?.BindingContext;
            var items = session.App.MainPage.ToString();
            var tab = FindVm(session);
            var item = tab.CurrentSearchResults.OfType<KnowHowSearchItemViewModel>().First();
            try { item.NavigateToItemPageAsync().Wait(5000); } catch (Exception e) { mOut.WriteLine(e.ToString()); }
            s.Wait(500);
            mOut.WriteLine(s.Render());
        }

        static SearchTabViewModel FindVm(Host.HostSession session)
        {
            foreach (var e in Descendants(session.App.MainPage)) if (e.BindingContext is SearchTabViewModel v) return v;
            return null;
        }

        static System.Collections.Generic.IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element e)
        {
            yield return e;
            foreach (var c in ((Xamarin.Forms.IElementController)e).LogicalChildren)
                foreach (var d in Descendants(c)) yield return d;
        }
    }
}

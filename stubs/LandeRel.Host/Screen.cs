// Stand-in for the phone's screen and Forms' Android renderers: page lifecycle, dialogs, the current screen as text,
// and touch/keyboard/back-key input by target number.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using LandeRel.Common.Views;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeRel.Host
{
    /// <summary>
    /// Shows what the phone shows (the top popup, else the top modal page, else the current page of the current tab) as
    /// text with numbered targets, and taps, types and presses Back as a user would. Keeps page lifecycle in step.
    /// </summary>
    public sealed class Screen
    {
        #region Fields

        readonly Application mApp;
        readonly UiThread mUi;
        readonly Renderers mRenderers;
        readonly List<(string what, Action tap, Action<string> type)> mTargets = new List<(string, Action, Action<string>)>();
        readonly ConditionalWeakTable<object, View> mRealised = new ConditionalWeakTable<object, View>();   // CollectionView item -> view
        readonly List<Dialog> mDialogs = new List<Dialog>();
        List<Page> mShown = new List<Page>();

        sealed class Dialog { public string Text; public string[] Buttons; public Action<int, string> Answer; public bool Prompt; public Action Cancel; }

        #endregion

        /// <summary>Creates the screen of the given application; call <see cref="Start"/> to send start and appearing.</summary>
        public Screen(Application app, UiThread ui, Renderers renderers)
        {
            mApp = app; mUi = ui; mRenderers = renderers;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => mDialogs.Add(new Dialog
            {
                Text = $"ALERT {a.Title}: {a.Message}", Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                Answer = (i, _) => a.SetResult(a.Accept != null && i == 0), Cancel = () => a.SetResult(false)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
            {
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray();
                mDialogs.Add(new Dialog { Text = "ACTION SHEET " + a.Title, Buttons = buttons, Answer = (i, _) => a.SetResult(buttons[i]), Cancel = () => a.SetResult(null) });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => mDialogs.Add(new Dialog
            {
                Text = $"PROMPT {a.Title}: {a.Message}", Buttons = new[] { a.Accept, a.Cancel }, Prompt = true,
                Answer = (i, text) => a.SetResult(i == 0 ? text ?? a.InitialValue : null), Cancel = () => a.SetResult(null)
            }));
        }

        #region Lifecycle

        /// <summary>Sends start to the application, then shows its first page (appearing), as the phone does at launch.</summary>
        public void Start()
        {
            mUi.Invoke(mApp.SendStart);
            Settle();
        }

        /// <summary>
        /// Waits (at most maxMs) until the main thread is idle, then does what the platform does: appearing/disappearing of
        /// the pages that came and went, and renderers for the views that came.
        /// </summary>
        public void Settle(int idleMs = 30, int maxMs = 10000)
        {
            var deadline = Environment.TickCount64 + maxMs;
            for (int round = 0; round < 10; round++)
            {
                mUi.Pump(idleMs, (int)Math.Max(0, deadline - Environment.TickCount64), () => mDialogs.Count > 0 || PopupNavigation.Instance.PopupStack.Count > 0);
                if (!mUi.Invoke(() =>
                {
                    var now = ShownPages();
                    foreach (var page in now) mRenderers.AttachAll(page);
                    if (now.SequenceEqual(mShown)) return false;
                    foreach (var page in Enumerable.Reverse(mShown).Except(now)) page.SendDisappearing();
                    foreach (var page in now.Except(mShown)) { page.IsPlatformEnabled = true; page.SendAppearing(); }   // enabled: queued alerts go out
                    mShown = now;
                    return true;
                })) break;
            }
        }

        /// <summary>Lets the main thread run until the condition holds (true) or the time is up (false).</summary>
        public bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                Settle(maxMs: (int)Math.Max(100, deadline - Environment.TickCount64));
                if (condition()) return true;
                if (Environment.TickCount64 > deadline) return false;
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Runs the main thread for the given time (async work that runs off the main thread can finish).</summary>
        public void Wait(int ms) => WaitUntil(() => false, ms);

        /// <summary>Popups on screen, bottom first.</summary>
        public IReadOnlyList<PopupPage> Popups => mUi.Invoke(() => PopupNavigation.Instance.PopupStack.ToList());

        /// <summary>The page under the popups: the top modal page (a popup shown as modal does not count) or the main page.</summary>
        Page RootPage => mApp.MainPage?.Navigation.ModalStack.LastOrDefault(p => !(p is PopupPage)) ?? mApp.MainPage;

        /// <summary>Root to leaf: the root page, then the current page of each container (navigation page, tab bar, flyout).</summary>
        List<Page> PageChain()
        {
            var chain = new List<Page>();
            var page = RootPage;
            while (page != null)
            {
                chain.Add(page);
                page = page switch
                {
                    BaseBottomNavigationPage bottom => bottom.CurrentPage,
                    FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
                    IPageContainer<Page> container => container.CurrentPage,
                    _ => null
                };
            }
            return chain;
        }

        /// <summary>Every page the platform shows: the page chain, and the popups over it (which do not hide it).</summary>
        List<Page> ShownPages() => PageChain().Concat(Popups).ToList();

        /// <summary>The page the user looks at: the top popup, else the current page of the page chain.</summary>
        public Page CurrentPage => mUi.Invoke(() => (Page)Popups.LastOrDefault() ?? PageChain().LastOrDefault());

        #endregion

        #region Rendering

        /// <summary>The text of the last <see cref="Render"/>.</summary>
        public string Text { get; private set; } = "";

        /// <summary>Settles, then prints the current screen with numbered targets (the numbers change with every render).</summary>
        public string Render()
        {
            Settle();
            return mUi.Invoke(Draw);
        }

        string Draw()
        {
            mTargets.Clear();
            var sb = new StringBuilder();
            var popup = Popups.LastOrDefault();
            var chain = PageChain();
            var page = CurrentPage;
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            string content = (page as ContentPage)?.Content is View v && !(v is Layout<View> || v is ScrollView) ? "/" + v.GetType().Name : "";
            sb.AppendLine($"=== {(string.IsNullOrEmpty(page?.Title) ? "" : page.Title + " ")}({page?.GetType().Name}{content}){(popup != null ? "  popup" : "")}" +
                          $"{(popup == null && nav != null && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(page) ? "  [back]" : "")}" +
                          $"{(page?.IsBusy == true ? "  (busy)" : "")} ===");
            if (popup == null)
            {
                foreach (var fp in chain.OfType<FlyoutPage>())
                    sb.AppendLine($"  {Add("flyout", () => fp.IsPresented = !fp.IsPresented)} {(fp.IsPresented ? "close" : "open")} menu");
                foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                    sb.AppendLine($"  toolbar {Add("toolbar " + ItemText(item), () => ((IMenuItemController)item).Activate())} {ItemText(item)}{(item.IsEnabled ? "" : " (disabled)")}");
            }
            if (page is ContentPage cp) Walk(cp.Content, sb, 1);
            var bottom = popup == null ? chain.OfType<BaseBottomNavigationPage>().LastOrDefault() : null;
            if (bottom != null)
            {
                sb.AppendLine("  --- tab bar ---");
                foreach (var bar in ((IElementController)bottom).LogicalChildren.Where(c => !(c is Page))) Walk(bar, sb, 1);
            }
            if (mDialogs.Count > 0)
            {
                var d = mDialogs.Last();
                sb.AppendLine("  +-- " + d.Text);
                for (int i = 0; i < d.Buttons.Length; i++)
                {
                    int k = i;
                    sb.AppendLine($"  |   {Add("dialog " + d.Buttons[i], () => Close(d, k, null), d.Prompt && k == 0 ? s => mUi.Input(() => Close(d, k, s)) : null)} {d.Buttons[i]}");
                }
            }
            Text = sb.ToString();
            return Text;
        }

        void Close(Dialog d, int i, string text) { mDialogs.Remove(d); d.Answer(i, text); }

        string Add(string what, Action tap, Action<string> type = null)
        {
            mTargets.Add((what, tap, type));
            return $"[{mTargets.Count}]";
        }

        static string ItemText(MenuItem item) => !string.IsNullOrEmpty(item.Text) ? item.Text : "<" + ImageName(item.IconImageSource) + ">";

        static string ImageName(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri == null ? null : System.IO.Path.GetFileName(u.Uri.AbsolutePath),
            null => null,
            _ => source.GetType().Name
        };

        void Walk(Element e, StringBuilder sb, int depth)
        {
            if (e == null || e is VisualElement { IsVisible: false }) return;
            string pad = new string(' ', depth * 2);
            string gestures = Gestures(e);
            string off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            switch (e)
            {
                case Label l:
                    var text = (l.FormattedText?.ToString() ?? l.Text)?.Replace("\n", "\n" + pad + "       ");
                    if (!string.IsNullOrEmpty(text) || gestures != "") sb.AppendLine($"{pad}{gestures}Label \"{text}\"");
                    return;
                case Button b:
                    var title = !string.IsNullOrEmpty(b.Text) ? $"\"{b.Text}\"" : "<" + ImageName(b.ImageSource) + ">";
                    sb.AppendLine($"{pad}{Add("button " + (string.IsNullOrEmpty(b.Text) ? ImageName(b.ImageSource) : b.Text), () => { if (b.IsEnabled) ((IButtonController)b).SendClicked(); })} Button {title}{off}");
                    return;
                case ImageButton ib:
                    sb.AppendLine($"{pad}{Add("imagebutton " + ImageName(ib.Source), () => { if (ib.IsEnabled) ((IButtonController)ib).SendClicked(); })} ImageButton <{ImageName(ib.Source)}>{off}");
                    return;
                case SearchBar s:
                    sb.AppendLine($"{pad}{Add("search " + s.Placeholder, () => ((ISearchBarController)s).OnSearchButtonPressed(), t => Type(s, SearchBar.TextProperty, t))} SearchBar \"{s.Text}\" ({s.Placeholder}) - type, or tap to search{off}");
                    return;
                case Entry en:
                    sb.AppendLine($"{pad}{Add("entry " + en.Placeholder, () => ((IEntryController)en).SendCompleted(), t => Type(en, Entry.TextProperty, t))} Entry \"{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}\" ({en.Placeholder}){off}");
                    return;
                case Editor ed:
                    sb.AppendLine($"{pad}{Add("editor " + ed.Placeholder, () => { }, t => Type(ed, Editor.TextProperty, t))} Editor \"{ed.Text}\"{off}");
                    return;
                case Switch sw:
                    sb.AppendLine($"{pad}{Add("switch", () => { if (sw.IsEnabled) sw.IsToggled = !sw.IsToggled; })} Switch {(sw.IsToggled ? "on" : "off")}{off}");
                    return;
                case CheckBox cb:
                    sb.AppendLine($"{pad}{Add("checkbox", () => { if (cb.IsEnabled) cb.IsChecked = !cb.IsChecked; })} CheckBox {(cb.IsChecked ? "[x]" : "[ ]")}{off}");
                    return;
                case Picker pk:
                    sb.AppendLine($"{pad}{Add("picker " + pk.Title, () => { }, t => mUi.Input(() => pk.SelectedIndex = int.Parse(t)))} Picker \"{pk.SelectedItem}\" of [{string.Join(", ", pk.Items)}] - type an index{off}");
                    return;
                case Image im:
                    if (im.Source != null || gestures != "") sb.AppendLine($"{pad}{gestures}Image <{ImageName(im.Source)}>");
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) sb.AppendLine($"{pad}(spinner)");
                    return;
                case WebView wv:
                    sb.AppendLine($"{pad}{gestures}{wv.GetType().Name} {mRenderers.Describe(wv)}");
                    return;
                case ListView lv:
                    RenderListView(lv, sb, pad);
                    return;
                case ItemsView iv:
                    RenderItemsView(iv, sb, pad);
                    return;
                case BoxView _:
                    if (gestures != "") sb.AppendLine($"{pad}{gestures}BoxView (tap area over: {Flat(e.Parent)})");
                    return;
            }
            if (e is CameraView) sb.AppendLine($"{pad}{gestures}CameraView (camera preview)");
            var children = new StringBuilder();
            int before = mTargets.Count;
            foreach (var child in ((IElementController)e).LogicalChildren) Walk(child, children, depth + (gestures != "" ? 1 : 0));
            if (gestures == "") sb.Append(children);
            else if (mTargets.Count == before) sb.AppendLine($"{pad}{gestures.TrimEnd()}: {(Flat(e) is var flat && flat != "" ? flat : e.GetType().Name)}");   // nothing to touch inside: one line
            else sb.AppendLine($"{pad}{gestures.TrimEnd()}: {e.GetType().Name}").Append(children);
        }

        /// <summary>Numbered targets for the tap and swipe gestures of a view ("" when it has none).</summary>
        string Gestures(Element e)
        {
            if (!(e is View v) || v.GestureRecognizers.Count == 0) return "";
            var sb = new StringBuilder();
            var text = Flat(v) is var own && own != "" ? own : Flat(v.Parent);   // a tap area over other views: named by them
            foreach (var g in v.GestureRecognizers)
            {
                if (g is TapGestureRecognizer tap) sb.Append(Add("tap " + text, () => tap.SendTapped(v))).Append(" tap ");
                else if (g is SwipeGestureRecognizer swipe) sb.Append(Add($"swipe-{swipe.Direction.ToString().ToLowerInvariant()} {text}", () => swipe.SendSwiped(v, swipe.Direction))).Append($" swipe {swipe.Direction.ToString().ToLowerInvariant()} ");
            }
            return sb.ToString();
        }

        void RenderListView(ListView lv, StringBuilder sb, string pad)
        {
            sb.AppendLine($"{pad}ListView{(lv.IsRefreshing ? " (refreshing)" : "")}" +
                          (lv.IsPullToRefreshEnabled && lv.IsEnabled ? " " + Add("pull to-refresh", () => ((IListViewController)lv).SendRefreshing()) + " pull to refresh" : ""));
            if (lv.HeaderElement is View header) Walk(header, sb, pad.Length / 2 + 1);
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;   // Forms' own realised cells, as the renderer uses them
            if (lv.IsGroupingEnabled)
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    sb.AppendLine($"{pad}  group: {CellText(group.HeaderContent)}");
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        RenderCell(lv, cell, () => lv.NotifyRowTapped(gi, ii, cell), sb, pad + "  ");
                    }
                }
            else
                for (int i = 0; i < items.Count; i++)
                {
                    int ii = i;
                    var cell = items[i];
                    RenderCell(lv, cell, () => lv.NotifyRowTapped(ii, cell), sb, pad);
                }
            if (!lv.IsGroupingEnabled && items.Count > 0)   // scrolling to the end: the last row appears (ItemAppearing)
                sb.AppendLine($"{pad}  {Add("scroll to-end", () => lv.SendCellAppearing(items[items.Count - 1]))} scroll to the end");
            if (lv.FooterElement is View footer) Walk(footer, sb, pad.Length / 2 + 1);
        }

        void RenderCell(ListView lv, Cell cell, Action tap, StringBuilder sb, string pad)
        {
            if (cell is ViewCell { View: { IsVisible: false } }) return;
            sb.AppendLine($"{pad}  {Add("row " + CellText(cell), tap)} row{(Equals(lv.SelectedItem, cell.BindingContext) ? "*" : "")}: {CellText(cell)}");
            if (cell is ViewCell vc) NestedTargets(vc.View, sb, pad.Length / 2 + 3);
            foreach (var mi in cell.ContextActions)
                sb.AppendLine($"{pad}      {Add("menu " + mi.Text, () => ((IMenuItemController)mi).Activate())} menu {mi.Text}");
        }

        static string CellText(Cell c) => c switch
        {
            null => "",
            TextCell t => $"{t.Text} | {t.Detail}",
            SwitchCell s => $"{s.Text} {(s.On ? "on" : "off")}",
            EntryCell e => $"{e.Label}: {e.Text}",
            ViewCell v => Flat(v.View),
            _ => c.ToString()
        };

        /// <summary>All texts of a view and its children, on one line.</summary>
        static string Flat(Element e) => e switch
        {
            null => "",
            VisualElement { IsVisible: false } => "",
            Label l => l.FormattedText?.ToString() ?? l.Text,
            Button b => "<" + (string.IsNullOrEmpty(b.Text) ? ImageName(b.ImageSource) : b.Text) + ">",
            Entry en => "[" + en.Text + "]",
            Image im => im.Source == null ? "" : "(" + ImageName(im.Source) + ")",
            _ => string.Join(" | ", ((IElementController)e).LogicalChildren.Select(Flat).Where(s => !string.IsNullOrEmpty(s)))
        };

        /// <summary>Numbers the targets inside a list item (buttons, gestures) and prints only their lines.</summary>
        void NestedTargets(View view, StringBuilder sb, int depth)
        {
            var inner = new StringBuilder();
            int before = mTargets.Count;
            Walk(view, inner, depth);
            if (mTargets.Count == before) return;
            foreach (var line in inner.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.TrimStart().StartsWith("[")))
                sb.AppendLine(line);
        }

        void RenderItemsView(ItemsView iv, StringBuilder sb, string pad)
        {
            sb.AppendLine($"{pad}{iv.GetType().Name}");
            var selectable = iv as SelectableItemsView;
            foreach (var item in (iv.ItemsSource ?? Array.Empty<object>()).Cast<object>())
            {
                if (!mRealised.TryGetValue(item, out var view) || view.Parent != iv)   // the same item may be shown by another items view
                {
                    var template = iv.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, iv) : iv.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    iv.AddLogicalChild(view);   // parented as the renderer does (resources, RelativeSource bindings)
                    mRealised.AddOrUpdate(item, view);
                }
                bool selected = selectable != null && (Equals(selectable.SelectedItem, item) || (selectable.SelectedItems?.Contains(item) ?? false))
                                || iv is CarouselView { CurrentItem: var current } && Equals(current, item);
                string no = selectable != null && selectable.SelectionMode != SelectionMode.None
                    ? Add("item " + Flat(view), () => { if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = item; else selectable.SelectedItems.Add(item); }) + " "
                    : iv is CarouselView cv ? Add("item " + Flat(view), () => Swipe(cv, item)) + " " : "";
                sb.AppendLine($"{pad}  {no}item{(selected ? "*" : "")}: {Flat(view)}");
                NestedTargets(view, sb, pad.Length / 2 + 3);
            }
        }

        static void Swipe(CarouselView cv, object item)   // what the renderer reports after a swipe
        {
            ((IElementController)cv).SetValueFromRenderer(CarouselView.PositionProperty, cv.ItemsSource.Cast<object>().ToList().IndexOf(item));
            ((IElementController)cv).SetValueFromRenderer(CarouselView.CurrentItemProperty, item);
        }

        /// <summary>As a user: taps the field (what focusing does settles), types the text (as the native control's
        /// TextChanged), and leaves it.</summary>
        void Type(VisualElement v, BindableProperty property, string text)
        {
            mUi.Input(() => ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true));
            Settle();
            mUi.Input(() => ((IElementController)v).SetValueFromRenderer(property, text));
            Settle();
            mUi.Input(() => ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false));
        }

        #endregion

        #region Input

        /// <summary>Descriptions of the numbered targets of the last render ("button Done", "row ...", "tap ...").</summary>
        public IReadOnlyList<string> Targets => mTargets.Select(t => t.what).ToList();

        /// <summary>
        /// The number of the target of the last render that the text names (0 = none): the first whose label (its
        /// description after the kind) is the text, else the first whose description contains it.
        /// </summary>
        public int Find(string text)
        {
            bool Open((string what, Action, Action<string>) t) => mDialogs.Count == 0 || t.what.StartsWith("dialog ");   // a dialog is modal
            int n = mTargets.FindIndex(t => Open(t) && string.Equals(t.what.Substring(t.what.IndexOf(' ') + 1).Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
            return (n >= 0 ? n : mTargets.FindIndex(t => Open(t) && t.what.Contains(text, StringComparison.OrdinalIgnoreCase))) + 1;
        }

        /// <summary>Taps target n of the last render, then settles.</summary>
        public void Tap(int n) { mUi.Input(() => Target(n).tap()); Settle(); }

        /// <summary>Renders, then taps the first target whose description contains the text.</summary>
        public void Tap(string text) => Tap(FindOrThrow(text));

        /// <summary>Types text into target n of the last render (entry, search bar, editor, prompt; a picker takes an index).</summary>
        public void TypeInto(int n, string text)
        {
            var target = mUi.Invoke(() => Target(n));
            (target.type ?? throw new InvalidOperationException(target.what + " takes no text"))(text);
            Settle();
        }

        /// <summary>Renders, then types into the first target whose description contains what.</summary>
        public void TypeInto(string what, string text) => TypeInto(FindOrThrow(what), text);

        /// <summary>Whether a dialog (alert, action sheet, prompt) is open.</summary>
        public bool HasDialog => mUi.Invoke(() => mDialogs.Count > 0);

        /// <summary>Answers the open dialog with the button of that text.</summary>
        public void Answer(string button)
        {
            mUi.Input(() =>
            {
                var d = mDialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
                int i = Array.FindIndex(d.Buttons, b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw new InvalidOperationException($"the dialog has no button \"{button}\": {string.Join(", ", d.Buttons)}");
                Close(d, i, null);
            });
            Settle();
        }

        /// <summary>
        /// The hardware Back key, as the phone handles it: an open dialog is cancelled; else the top popup gets it (and is
        /// closed unless it handles it); else the top page (modal or main) gets it. False when nothing handled it (the
        /// phone would then leave the app).
        /// </summary>
        public bool Back()
        {
            bool handled = true;
            mUi.Input(() =>
            {
                if (mDialogs.Count > 0)
                {
                    var d = mDialogs.Last();
                    mDialogs.Remove(d);
                    d.Cancel();
                }
                else Popup.SendBackPressed(() => handled = RootPage?.SendBackButtonPressed() ?? false);   // as MainActivity.OnBackPressed
            });
            Settle();
            return handled;
        }

        (string what, Action tap, Action<string> type) Target(int n)
        {
            if (n < 1 || n > mTargets.Count) throw new ArgumentOutOfRangeException(nameof(n), $"no target {n} (1..{mTargets.Count})");
            if (mDialogs.Count > 0 && !mTargets[n - 1].what.StartsWith("dialog "))
                throw new InvalidOperationException("a dialog is open: answer it, or press Back");
            return mTargets[n - 1];
        }

        int FindOrThrow(string text)
        {
            Render();
            int n = Find(text);
            return n > 0 ? n : throw new InvalidOperationException($"no target \"{text}\" on the screen");
        }

        #endregion
    }
}

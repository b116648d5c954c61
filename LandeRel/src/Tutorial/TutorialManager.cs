/*
 * Decides when to show tooltip tutorials over the current page and records which tooltip ids were
 * shown for each tutorial type, stored as JSON in preferences. ShowTutorial resolves the visible
 * content page, descending into the selected tab of a BottomNavigationPage, and checks that its
 * view model declares the requested tutorial type. It then collects visible elements that carry
 * the tutorial overlay effect and are not yet recorded, and pushes a TutorialPage popup, preceded
 * once by an InfoPage. When a page tutorial completes, a navigation bar tutorial for enabled tab
 * bar items follows. Navigation events defer requests made during a pending pop, and a lock
 * coordinates cancellation with popup pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Tutorial.Effects;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LandeRel.Tutorial
{
    public class TutorialManager : ITutorialManager
    {
        private readonly NavigationPage mMainNavigationPage;
        private readonly IPreferencesProvider mPreferencesProvider;
        /// <summary>
        /// Deferred show request stored while a pop is pending; the next Popped event runs it and
        /// clears it.
        /// </summary>
        private Action mShowTutorialAction;
        /// <summary>
        /// Set by PopRequested and reset by Popped; only while it is set does a mismatched request
        /// get deferred instead of dropped.
        /// </summary>
        private bool mPopRequested;
        /// <summary>
        /// Set when CancelTutorial finds no popup yet, so the continuation of an in-flight push
        /// removes the page it just pushed.
        /// </summary>
        private bool mCancelTutorial;
        /// <summary>
        /// Guards mCancelTutorial with the popup stack check, so a cancel from another thread either
        /// finds the pushed popup or is seen by the push's continuation.
        /// </summary>
        private readonly object mCancelLocker = new object();

        internal TutorialManager(IPreferencesProvider preferencesProvider, NavigationPage mainNavigationPage)
        {
            mPreferencesProvider = preferencesProvider;
            mMainNavigationPage = mainNavigationPage;
            mMainNavigationPage.Popped += NavigationOnPopped;
            mMainNavigationPage.PopRequested += NavigationOnPopRequested;
        }

        private void NavigationOnPopRequested(object sender, Xamarin.Forms.Internals.NavigationRequestedEventArgs e)
        {
            mPopRequested = true;
        }

        /// <summary>
        /// The deferred action calls ShowTutorial with wait false, which never assigns
        /// mShowTutorialAction, so clearing the field after invoking it discards nothing new.
        /// </summary>
        private void NavigationOnPopped(object sender, NavigationEventArgs e)
        {
            mShowTutorialAction?.Invoke();
            mShowTutorialAction = null;
            mPopRequested = false;
        }

        /// <summary>
        /// Passes wait true so that one mismatched request can be retried after the pending pop
        /// completes.
        /// </summary>
        public void ShowTutorial(TutorialType tutorialType, Action beforeShowAction)
        {
            if (App.BuildConfig == BuildConfig.UiTest)
            {
                return;
            }

            ShowTutorial(tutorialType, beforeShowAction, true);
        }

        private void ShowTutorial(TutorialType tutorialType, Action beforeShowAction, bool wait)
        {
            if (tutorialType == TutorialType.No)
            {
                return;
            }

            // Get the last page added to the navigation stack, which also may be embedded in a 
            // NavigationPage in a TabbedPage.
            var lastPage = mMainNavigationPage?.Navigation.NavigationStack.LastOrDefault();
            BaseContentPage currentPage;
            BaseViewModel currentViewModel;
            if (lastPage is BottomNavigationPage tabbedPage)
            {
                // The selected page in the tabbed page has the last navigation stack.
                currentPage = tabbedPage.CurrentPage.Navigation.NavigationStack.LastOrDefault() as BaseContentPage;
                currentViewModel = currentPage?.Content.BindingContext as BaseViewModel;
            }
            else
            {
                currentPage = lastPage as BaseContentPage;
                currentViewModel = currentPage?.BindingContext as BaseViewModel;
            }

            // No BaseContentPage on top (empty stack or another page type) means there is nothing
            // to annotate.
            if (currentPage == null)
            {
                return;
            }

            // A null view model also counts as a mismatch. For example, if the request arrives
            // while a tab's sub-page is being popped, it is retried once on Popped against the
            // page underneath.
            if (currentViewModel?.TutorialType != tutorialType)
            {
                if (wait && mPopRequested)
                {
                    // Wait till the current page is closed (tabbed page item).
                    mShowTutorialAction = () => ShowTutorial(tutorialType, beforeShowAction, false);
                }

                return;
            }

            ShowTutorial(currentPage, tutorialType, beforeShowAction);
        }

        /// <summary>
        /// If a popup is already on the stack, the top popup is removed on the main thread;
        /// otherwise the flag is set under the lock, so a push still in progress removes itself
        /// when it completes.
        /// </summary>
        public void CancelTutorial()
        {
            PopupPage tutorialPage;
            lock (mCancelLocker)
            {
                tutorialPage = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (tutorialPage == null)
                {
                    mCancelTutorial = true;
                    return;
                }
            }

            // Runs on another thread. UI elements must therefore run on the main thread.
            Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(tutorialPage, false));
        }

        /// <summary>
        /// Excludes tab bar items here, because those are covered by the separate navigation bar
        /// tutorial.
        /// </summary>
        private void ShowTutorial(BaseContentPage currentPage, TutorialType tutorialType, Action beforeShowAction)
        {
            ShowTutorial(currentPage, tutorialType, beforeShowAction, 
                (element => !(element is NavigationTabBarItem)));
        }

        private void ShowTutorial(Page currentPage, TutorialType tutorialType, Action beforeShowAction, Func<Element, bool> filterElement)
        {
            // Clears any earlier cancellation before this attempt; while any popup is showing,
            // nothing new is pushed.
            mCancelTutorial = false;
            if (PopupNavigation.Instance.PopupStack.LastOrDefault() != null)
            {
                return;
            }

            var tutorialPreferenceKey = tutorialType.GetTutorialPreferenceKey();
            var tutorialJson = GetTutorialJson(tutorialPreferenceKey);
            // GetTooltipItems adds the new ids to tutorialJson, but the JSON is only saved in the
            // completion callback below, so a tutorial that is not finished shows again next time.
            var newTooltipItems = GetTooltipItems(currentPage, tutorialJson, tutorialType.GetAppTutorialVersion(), filterElement);
            if (!newTooltipItems.Any())
            {
                // With nothing new on the page, the flow moves straight on to the navigation bar
                // tutorial.
                ShowNavigationBarTutorial(currentPage, tutorialType, beforeShowAction);
                return;
            }

            var infoPageTutorialVersionString = mPreferencesProvider.Get(TutorialType.InfoPage.GetTutorialPreferenceKey(), default(string));
            // No stored version means the info page has never been shown, so the first tutorial of
            // any type is preceded by the InfoPage, whose close callback stores the version.
            var infoPageTutorialVersion = !string.IsNullOrEmpty(infoPageTutorialVersionString) ? new Version(infoPageTutorialVersionString) : null;
            var appInfoPageTutorialVersion = TutorialType.InfoPage.GetAppTutorialVersion();

            void ShowTutorialAction()
            {
                PushAsync(new TutorialPage(newTooltipItems, currentPage, AppSettings.IsTutorialInfinite,
                    AppSettings.CanBackNavigateTutorial, () =>
                    {
                        mPreferencesProvider.Set(tutorialPreferenceKey, JsonConvert.SerializeObject(tutorialJson));
                        ShowNavigationBarTutorial(currentPage, tutorialType, beforeShowAction);
                    }, beforeShowAction));
            }

            if (infoPageTutorialVersion != null)
            {
                // When the info page was already seen, beforeShowAction runs here before the push;
                // otherwise it is handed to InfoPage.
                beforeShowAction?.Invoke();

                ShowTutorialAction();
            }
            else
            {
                PushAsync(new InfoPage(beforeShowAction)
                {
                    BindingContext = new InfoPageViewModel(tutorialType, () =>
                    {
                        mPreferencesProvider.Set(TutorialType.InfoPage.GetTutorialPreferenceKey(), appInfoPageTutorialVersion.ToString());

                        ShowTutorialAction();
                    })
                });
            }
        }

        private void ShowNavigationBarTutorial(Page currentPage, TutorialType tutorialType, Action beforeShowAction)
        {
            // Ends the chain: the navigation bar tutorial's completion calls back in with
            // NavigationBar, which returns, so the order is page tutorial, then navigation bar
            // tutorial, then stop.
            if (tutorialType == TutorialType.NavigationBar)
            {
                return;
            }

            ShowNavigationBarTutorial(GetBottomNavigationPage(currentPage), beforeShowAction);
        }

        private void ShowNavigationBarTutorial(BottomNavigationPage currentPage, Action beforeShowAction)
        {
            // Only enabled NavigationTabBarItem elements qualify. If no BottomNavigationPage was
            // found, the null page yields no controls and the NavigationBar type then returns at
            // once.
            ShowTutorial(currentPage, TutorialType.NavigationBar, beforeShowAction, element => (element as NavigationTabBarItem)?.IsEnabled ?? false);
        }

        /// <summary>
        /// Walks up the parents until a BottomNavigationPage is found. It stops with null when the
        /// chain ends, or when an element satisfying IsParentApp is reached, because the final
        /// as-cast then yields null.
        /// </summary>
        private static BottomNavigationPage GetBottomNavigationPage(Page currentPage)
        {
            var element = currentPage?.Parent;
            while (!(element is BottomNavigationPage))
            {
                if (element == null)
                {
                    return null;
                }

                if (element.IsParentApp())
                {
                    // Outer page reached.
                    break;
                }

                element = element.Parent;
            }

            return element as BottomNavigationPage;
        }

        /// <summary>
        /// The continuation runs after the push completes. Under the lock, a cancellation that
        /// arrived while the stack was empty is consumed and this page is removed; the lock means
        /// CancelTutorial either sees the pushed popup or sets the flag before this check.
        /// </summary>
        private void PushAsync(PopupPage tutorialPage)
        {
            // Runs on another thread (MainThread method call).
            PopupNavigation.Instance.PushAsync(tutorialPage).ContinueWith(_ =>
            {
                lock (mCancelLocker)
                {
                    if (!mCancelTutorial)
                    {
                        return;
                    }

                    mCancelTutorial = false;
                }

                // UI stuff should be run in the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                    await PopupNavigation.Instance.RemovePageAsync(tutorialPage, false));
            });
        }

        private TutorialJson GetTutorialJson(string tutorialPreferenceKey)
        {
            var tutorialPreferenceJsonString = mPreferencesProvider.Get(tutorialPreferenceKey, default(string));
            // A missing or empty preference yields a TutorialJson with null fields, which
            // GetTooltipItems treats as never shown.
            return !string.IsNullOrEmpty(tutorialPreferenceJsonString) ? JsonConvert.DeserializeObject<TutorialJson>(tutorialPreferenceJsonString) : new TutorialJson();
        }

        private static List<Element> GetTooltipItems(Page currentPage, TutorialJson tutorialJson, Version currentTutorialVersion, Func<Element, bool> filterElement)
        {
            Version tutorialVersion = null;
            var tooltipItems = tutorialJson.TooltipItems ?? new List<TooltipItemJson>();

            var tutorialVersionString = tutorialJson.TutorialVersionValue;
            if (!string.IsNullOrEmpty(tutorialVersionString))
            {
                tutorialVersion = new Version(tutorialVersionString);
            }

            // Add tutorial types which had no tutorial before.
            if (tutorialVersion == null || currentTutorialVersion > tutorialVersion)
            {
                tooltipItems = new List<TooltipItemJson>();
                tutorialJson.TutorialVersionValue = currentTutorialVersion.ToString();
            }

            tutorialJson.TooltipItems = tooltipItems;

            var elementsWithTooltip = GetToolTipControls(currentPage);
            var newTooltipItems = new List<Element>();
            foreach (var element in elementsWithTooltip)
            {
                if (!filterElement(element))
                {
                    continue;
                }
                
                var tooltipItemId = GetTooltipItemId(element);
                var existingTooltipItem =
                    tooltipItems.Where(tooltipItem => tooltipItem.TooltipItemId == tooltipItemId).FirstOrDefault();
                if (existingTooltipItem != null)
                {
                    continue;
                }

                var newTooltipItem = new TooltipItemJson
                {
                    TooltipItemId = tooltipItemId,
                };

                tooltipItems.Add(newTooltipItem);
                newTooltipItems.Add(element);
            }

            return newTooltipItems;
        }

        private static List<Element> GetToolTipControls(Page currentPage)
        {
            var result = new List<Element>();
            // Only a visible page is scanned; a null page also returns the empty list.
            if (currentPage?.IsVisible != true)
            {
                return result;
            }

            foreach (var descendant in VisibleDescendants(currentPage))
            {
                // Keeps each element only once in the result.
                if (result.Contains(descendant))
                {
                    continue;
                }

                var effect = GetEffect(descendant);
                if (effect == null)
                {
                    continue;
                }

                result.Add(descendant);
            }

            // OrderBy is stable, so elements with equal order ids keep their breadth-first
            // traversal order.
            result = result.Select(element => new {element, orderId = TutorialOverlayEffect.GetToolTipOrderId(element)})
                .OrderBy(item => item.orderId)
                .Select(item => item.element)
                .ToList();

            return result;
        }

        /// <summary>
        /// Breadth-first, lazily yielded traversal. List views contribute all their templated cells
        /// without a visibility check and their own logical children are skipped. Content pages
        /// contribute enabled toolbar items, and other children are yielded and descended into only
        /// when visible, so hidden subtrees are never entered.
        /// </summary>
        private static IEnumerable<Element> VisibleDescendants(VisualElement parentElement)
        {
            var queue = new Queue<Element>(16);
            queue.Enqueue(parentElement);
            while (queue.Count > 0)
            {
                var currentElement = queue.Dequeue();
                if (currentElement is ItemsView<Cell> itemsView)
                {
                    foreach (var cell in itemsView.TemplatedItems)
                    {
                        yield return cell;
                        queue.Enqueue(cell);
                    }

                    continue;
                }

                if (currentElement is ContentPage contentPage)
                {
                    foreach (var toolbarItem in contentPage.ToolbarItems.Where(toolbarItem => toolbarItem.IsEnabled))
                    {
                        yield return toolbarItem;
                        queue.Enqueue(toolbarItem);
                    }
                }

                foreach (var child in currentElement.LogicalChildren.OfType<VisualElement>())
                {
                    if (!child.IsVisible)
                    {
                        continue;
                    }

                    yield return child;
                    queue.Enqueue(child);
                }
            }
        }

        private static Effect GetEffect(Element element)
        {
            // Returns null when the element carries no tutorial overlay routing effect, meaning it
            // has no tooltip.
            return element.Effects.FirstOrDefault(e => e is TutorialOverlayEffect.TutorialOverlayRoutingEffect);
        }

        private static string GetTooltipItemId(Element element)
        {
            return TutorialOverlayEffect.GetToolTipId(element);
        }
    }

    /// <summary>
    /// Stored as JSON under each tutorial type's preference key; holds the tutorial version and the
    /// tooltip ids already shown.
    /// </summary>
    public class TutorialJson
    {
        public string TutorialVersionValue { get; set; }

        public List<TooltipItemJson> TooltipItems { get; set; }
    }

    public class TooltipItemJson
    {
        public string TooltipItemId { get; set; }
    }
}

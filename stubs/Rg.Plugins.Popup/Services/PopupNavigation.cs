// Stand-in for Rg.Plugins.Popup.Services.PopupNavigation and Rg.Plugins.Popup.Contracts.IPopupNavigation (Rg.Plugins.Popup).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Exceptions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// The popup stack: popups lie over the app's current page in push order.
    /// </summary>
    public interface IPopupNavigation
    {
        /// <summary>The popups shown, bottom first.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>Shows the popup on top; throws if it is shown already.</summary>
        Task PushAsync(PopupPage page, bool animate = true);

        /// <summary>Removes the top popup; throws if there is none.</summary>
        Task PopAsync(bool animate = true);

        /// <summary>Removes the given popup; throws if it is not shown.</summary>
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    /// <summary>
    /// Puts popups on the screen; a platform registers its own with DependencyService (the Android head: a renderer over
    /// the window), else the popup only hangs under the main page for a host that shows PopupStack itself.
    /// </summary>
    public interface IPopupPlatform
    {
        /// <summary>Shows the popup over everything and sends it Appearing.</summary>
        Task AddAsync(PopupPage page);

        /// <summary>Takes the popup off the screen and sends it Disappearing.</summary>
        Task RemoveAsync(PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Access to the app's popup stack.
    /// </summary>
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> sInstance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        /// <summary>The popup stack of the app.</summary>
        public static IPopupNavigation Instance => sInstance.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object mLocker = new object();
        private readonly List<PopupPage> mPopupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => mPopupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (mLocker)
            {
                if (mPopupStack.Contains(page))
                    throw new RGPageInvalidException("The page has been pushed already. Pop or remove the page before to push it again");
                mPopupStack.Add(page);
                var task = InvokeThreadSafe(async () =>
                {
                    if (animate)
                        page.PreparingAnimation();
                    await Platform.AddAsync(page);
                    if (animate)
                        await page.AppearingAnimation();
                    page.AppearingTransactionTask = null;
                });
                page.AppearingTransactionTask = task;
                return task;
            }
        }

        public Task PopAsync(bool animate = true)
        {
            lock (mLocker)
            {
                if (mPopupStack.Count == 0)
                    throw new RGPopupStackInvalidException("No Page in PopupStack");
                return RemovePageAsync(mPopupStack.Last(), animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (mLocker)
            {
                if (page == null)
                    throw new RGPageInvalidException("Page cannot be null");
                if (!mPopupStack.Contains(page))
                    throw new RGPopupStackInvalidException("The page has not been pushed yet or has been removed already");
                if (page.DisappearingTransactionTask != null)
                    return page.DisappearingTransactionTask;
                var task = InvokeThreadSafe(async () =>
                {
                    if (page.AppearingTransactionTask != null)
                        await page.AppearingTransactionTask;
                    if (animate)
                        await page.DisappearingAnimation();
                    await Platform.RemoveAsync(page);
                    if (animate)
                        page.DisposingAnimation();
                    lock (mLocker)
                    {
                        mPopupStack.Remove(page);
                        page.DisappearingTransactionTask = null;
                    }
                });
                page.DisappearingTransactionTask = task;
                return task;
            }
        }

        // The page beneath a popup stays appeared (no modal push, which would send it Disappearing).
        private static IPopupPlatform Platform => DependencyService.Get<IPopupPlatform>() ?? OverlayPlatform.Instance;

        private sealed class OverlayPlatform : IPopupPlatform
        {
            public static readonly OverlayPlatform Instance = new OverlayPlatform();

            public Task AddAsync(PopupPage page)
            {
                var mainPage = Application.Current?.MainPage;
                page.Parent = mainPage;
                if (mainPage != null && mainPage.Width > 0 && mainPage.Height > 0)
                    page.Layout(new Rectangle(0, 0, mainPage.Width, mainPage.Height));
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task RemoveAsync(PopupPage page)
            {
                page.SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }

        private static Task InvokeThreadSafe(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }
    }
}

namespace Rg.Plugins.Popup.Exceptions
{
    /// <summary>Thrown for a popup that is null or pushed twice.</summary>
    public class RGPageInvalidException : Exception
    {
        /// <summary>Creates the exception with its message.</summary>
        public RGPageInvalidException(string message) : base(message) { }
    }

    /// <summary>Thrown when the popup stack lacks the page asked for.</summary>
    public class RGPopupStackInvalidException : Exception
    {
        /// <summary>Creates the exception with its message.</summary>
        public RGPopupStackInvalidException(string message) : base(message) { }
    }
}

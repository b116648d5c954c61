/*
 * Wraps a task in a command that shows the loading popup while the task runs, then runs an
 * optional follow-up once the popup is gone.
 */
using System;
using System.Threading.Tasks;
using LandeRel.Common.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Runs a task under the loading popup, then the optional follow-up task.
    /// </summary>
    public class AsyncLoadingCommand : Command
    {
        public AsyncLoadingCommand(Func<Task> execute, Func<Task> afterExecute = null)
            : base(async () =>
            {
                var loadingPopupPage = new LoadingPopupPage();
                await PopupNavigation.Instance.PushAsync(loadingPopupPage);
                try
                {
                    await execute();
                }
                finally
                {
                    // Removes this very page instead of popping the top one, so a popup pushed
                    // meanwhile stays open.
                    await PopupNavigation.Instance.RemovePageAsync(loadingPopupPage);
                }

                // Not reached when the task throws.
                if (afterExecute != null)
                {
                    await afterExecute();
                }
            })
        {
        }
    }
}

/*
 * View model for the tutorial info popup, exposing localized texts and a close command. The
 * command acts at most once per instance: on the main thread it pops the top popup and then
 * invokes the supplied close callback.
 */
using System;
using System.Windows.Input;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LandeRel.Tutorial
{
    public class InfoPageViewModel : BaseNotificationObject
    {
        public InfoPageViewModel(TutorialType tutorialType, Action closeAction)
        {
            TutorialType = tutorialType;

            // Captured by the command lambda, so repeated executions of CloseCommand on the same
            // instance return early and the popup pop and closeAction run only once.
            var isClosed = false;
            CloseCommand = new Command(() =>
            {
                if (isClosed)
                {
                    return;
                }

                isClosed = true;

                // Runs on another thread. UI elements must therefore run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.TryPopAsync();
                    closeAction?.Invoke();
                });
            });
        }

        public TutorialType TutorialType { get; }

        public string InfoPageTitle => Strings.TutorialInfoPageTitle.ReplaceLineBreaks();

        public string InfoText => Strings.TutorialInfoPageSubTitle;

        public string SwipeText => Strings.TutorialInfoPageDesc;

        public string StartText => Strings.TutorialInfoPageStartText + " >";

        public ICommand CloseCommand { get; }
    }
}

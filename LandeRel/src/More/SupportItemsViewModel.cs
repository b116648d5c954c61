/*
 * Builds the support contact rows from ISupportService, sorted by OrderId. Each row's tap command
 * dials, mails, opens a link or navigates to live chat, depending on the item's Type. The list is
 * built once in the constructor, and HasEntries tells the More tab whether to show its support row
 * at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Services;
using LandeRel.InAppChat;
using LandeRel.Resources;
using Xamarin.Essentials;

namespace LandeRel.More
{
    public class SupportItemsViewModel : BaseMoreViewModel
    {
        private List<MoreItemViewModel> mSupportViewModels;

        public SupportItemsViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            // Seeds an empty list so that the error path in GetMoreItemViewModels and the
            // HasEntries check never see null.
            mSupportViewModels = new List<MoreItemViewModel>();
            SupportViewModels = GetMoreItemViewModels();

            RaisePropertyChanged(nameof(HasEntries));
        }

        public override string Title => Strings.MoreSupportTitle;
        public bool HasEntries => SupportViewModels.Any();

        public List<MoreItemViewModel> SupportViewModels
        {
            get => mSupportViewModels;
            set
            {
                SetValue(ref mSupportViewModels, value);
                RaisePropertyChanged(nameof(HasEntries));
            }
        }

        private List<MoreItemViewModel> GetMoreItemViewModels()
        {
            // On error the service is not called and the current list is kept, which is empty
            // during construction.
            if (HasError)
                return SupportViewModels;

            var supportService = App.Services.GetService<ISupportService>();
            var viewModels = new List<MoreItemViewModel>();

            // OrderBy sorts ascending and is stable, so items with equal OrderId keep the
            // service's order.
            foreach (var supportItem in supportService.GetSupportItems().OrderBy(item => item.OrderId))
            {
                viewModels.Add(new MoreItemViewModel(App, Context)
                {
                    FirstText = supportItem.Title,
                    SecondText = supportItem.Message,
                    ImageSource = supportItem.Icon,
                    TapGestureCommand = new CanNavigateAsyncCommand(this, () =>
                    {
                        // Only LiveChat returns its navigation task. The other types start their
                        // action and return a completed task, and an unrecognized Type does
                        // nothing.
                        switch (supportItem.Type)
                        {
                            case "Phone":
                                PhoneDialer.Open(supportItem.Data);
                                break;
                            case "EMail":
                                Launcher.TryOpenAsync($"mailto:{supportItem.Data}");
                                break;
                            case "LiveChat":
                                return NavigateToPageAsync(new LiveChatPage(), true);
                            case "Link":
                                // Link uses Browser.OpenAsync with its default launch mode, while
                                // ExternalLink goes through BrowserEx.OpenExternalAsync.
                                Browser.OpenAsync(supportItem.Data);
                                break;
                            case "ExternalLink":
                                BrowserEx.OpenExternalAsync(supportItem.Data);
                                break;
                        }
                        return Task.CompletedTask;
                    })
                });
            }
            
            return viewModels;
        }
    }
}

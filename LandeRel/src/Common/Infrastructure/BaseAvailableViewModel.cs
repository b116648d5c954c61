using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LandeRel.MyStuff;
using LandeRel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Base of the view models whose content needs the network; IsAvailable follows the internet
    /// access, and the menu button offers the entries of GetMenuItems.
    /// </summary>
    public abstract class BaseAvailableViewModel : BaseViewModel
    {
        private bool mIsAvailable;

        protected BaseAvailableViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
            mIsAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            MenuButtonCommand = new Command(ShowMenu);
        }

        /// <summary>
        /// Whether the content can be shown; a change calls <see cref="OnAvailabilityChanged"/>.
        /// </summary>
        public virtual bool IsAvailable
        {
            get => mIsAvailable;
            set => SetValue(ref mIsAvailable, value, nameof(IsAvailable), () => OnAvailabilityChanged(value));
        }

        public virtual string TutorialKnowHowItemTitle => string.Empty;

        public virtual string TutorialKnowHowItemText => string.Empty;

        /// <summary>
        /// Shows the menu entries as an action sheet, a destructive entry as its destruction
        /// button, and runs the one chosen.
        /// </summary>
        public ICommand MenuButtonCommand { get; }

        /// <summary>
        /// Called when the content cannot be loaded, with the function that tries again.
        /// </summary>
        public Action<Func<Task<bool>>> OnApiUnreachableAction { get; set; }

        protected virtual void OnAvailabilityChanged(bool isAvailable)
        {
        }

        protected override void OnConnectivityChanged(ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            base.OnConnectivityChanged(connectivityChangedEventArgs);
            IsAvailable = connectivityChangedEventArgs.NetworkAccess == NetworkAccess.Internet;
        }

        private async void ShowMenu()
        {
            var menuItems = GetMenuItems().OrderBy(menuItem => menuItem.Priority).ToList();
            var destructionItem = menuItems.OfType<DestructionSheetMenuItem>().FirstOrDefault();
            var buttons = menuItems.Where(menuItem => menuItem != destructionItem).Select(menuItem => menuItem.Text).ToArray();

            var chosen = await Context.DisplayActionSheet(null, Strings.Cancel, destructionItem?.Text, buttons);
            menuItems.FirstOrDefault(menuItem => menuItem.Text == chosen)?.Execute();
        }
    }
}

/*
 * Wraps a named intended-use link for display, and tapping it hands the URL to the platform
 * launcher.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using Xamarin.Essentials;

namespace LandeRel.Search.Product
{
    public sealed class IntendedUseOverviewViewModel : BaseViewModel
    {
        public IntendedUseOverviewViewModel(IApp app, IPageInteractionContext context, IntendedUseOverview intendedUseOverview) : base(app, context)
        {
            Name = intendedUseOverview.Name;
            Link = intendedUseOverview.Url;
        }

        public string Link { get; }

        public string Name { get; }

        /// <summary>
        /// Each read builds a new command, and TryOpenAsync asks the platform to open Link and
        /// reports whether it could.
        /// </summary>
        public ICommand TapGestureCommand => new CanNavigateAsyncCommand(this, () => Launcher.TryOpenAsync(Link));
    }
}

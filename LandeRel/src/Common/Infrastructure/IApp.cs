using System.Collections.Generic;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// App-wide access to services, pages, navigation and event tracking.
    /// </summary>
    public interface IApp
    {
        /// <summary>
        /// Container that shared services are resolved from.
        /// </summary>
        IContainer Services { get; }

        System.Version Version { get; }

        // The resources, used by LandeRel infrastructure. Use these instead of Application.Current.Resources
        ResourceDictionary Resources { get; }

        /// <summary>
        /// The currently rendered MainPage
        /// </summary>
        Page MainPage { get; }

        INavigation MainNavigation { get; }
        bool AppCenterEnabled { get; }
        bool IsTestMode { get; }

        Page CreateRootPage();

        Page CreateFirstPage();

        void PopToRootAndPush(Page page);

        /// <summary>
        /// Tracks time-consuming events, e.g. how long it takes to find all results
        /// </summary>
        /// <param name="name">The name of an event to start tracking</param>
        void TrackMarketEventAsync(string name, params string[] marketEventNames);

        void TrackEventAsync(string eventName, Dictionary<string, string> eventProperties, bool addMarketEvent);
    }
}

using System;

namespace LandeRel
{
    /// <summary>
    /// Settings built into the app; the settable ones are changed at run time (hidden More-tab
    /// switches, host and tests).
    /// </summary>
    public static class AppSettings
    {
        #region Versions

        /// <summary>
        /// Onboarding shows again while this is higher than the app version stored when it was last
        /// closed.
        /// </summary>
        public static Version OnboardingPageVersion { get; } = new Version(1, 0);

        /// <summary>
        /// A stored "en-NT" market counts as unselected while it was saved by an app older than this.
        /// </summary>
        public static Version GisaMarketConvertVersion { get; } = new Version(1, 0);

        /// <summary>
        /// Bookmarks converted by an app older than this are moved to their hash-based ids once.
        /// </summary>
        public static Version BookmarkSaveItemIdConvertVersion { get; } = new Version(1, 0);

        #endregion

        #region Mobile apps API

        /// <summary>
        /// Base URL of the mobile-apps (settings) API; every other API address comes from its settings.
        /// </summary>
        public static string MobileAppsApiBaseUrl { get; set; } = "https://mobileappsv1.services.example/api";

        public static string MobileAppsUserName { get; set; } = "<mobileapps-user-name>";

        public static string MobileAppsPassword { get; set; } = "<mobileapps-password>";

        #endregion

        #region Switches

        /// <summary>
        /// Whether the text search starts fuzzy; a non-fuzzy search that finds nothing is retried fuzzy.
        /// </summary>
        public static bool FuzzySearch { get; set; }

        public static bool IsTutorialInfinite { get; set; }

        public static bool CanBackNavigateTutorial { get; set; }

        /// <summary>
        /// The API client proxies throw while their switch is set, to try the error handling.
        /// </summary>
        public static bool IsMobileAppsApiBroken { get; set; }

        public static bool IsCatalogApiBroken { get; set; }

        public static bool IsSparePartsApiBroken { get; set; }

        public static bool IsImageRecognitionApiBroken { get; set; }

        #endregion

        #region Old bookmark files

        /// <summary>
        /// Bookmark lists of the former single-file format, converted and removed on start.
        /// </summary>
        public const string OldMyStuffProductsStorageFileName = "mystuff_products.json";

        public const string OldMyStuffSparePartsStorageFileName = "mystuff_spareparts.json";

        public const string OldMyStuffDocumentsStorageFileName = "mystuff_documents.json";

        public const string OldMyStuffVideosStorageFileName = "mystuff_videos.json";

        #endregion
    }
}

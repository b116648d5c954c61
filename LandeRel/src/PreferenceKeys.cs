/*
 * Each key is its own member name taken through nameof, so renaming a constant changes the stored
 * key, and values saved under the old name are no longer found.
 */
namespace LandeRel
{
    /// <summary>
    /// Keys of the values kept in the preferences.
    /// </summary>
    public static class PreferenceKeys
    {
        /// <summary>
        /// Each value equals its name; for example, OnboardingVersion is stored under the key
        /// "OnboardingVersion".
        /// </summary>
        public const string OnboardingVersion = nameof(OnboardingVersion);
        public const string AnalyticsEnabled = nameof(AnalyticsEnabled);
        public const string MarketCode = nameof(MarketCode);
        public const string ShowMarketCode = nameof(ShowMarketCode);
        public const string MarketCodeVersion = nameof(MarketCodeVersion);
        public const string OpenCisternImageRecognition = nameof(OpenCisternImageRecognition);
        /// <summary>
        /// Product, spare part, document and video bookmarks each have a download key here and a
        /// convert-version key below.
        /// </summary>
        public const string BookmarkProductDownloadKey = nameof(BookmarkProductDownloadKey);
        public const string BookmarkSparePartDownloadKey = nameof(BookmarkSparePartDownloadKey);
        public const string BookmarkDocumentDownloadKey = nameof(BookmarkDocumentDownloadKey);
        public const string BookmarkVideoDownloadKey = nameof(BookmarkVideoDownloadKey);
        public const string BookmarkProductConvertVersionKey = nameof(BookmarkProductConvertVersionKey);
        public const string BookmarkSparePartConvertVersionKey = nameof(BookmarkSparePartConvertVersionKey);
        public const string BookmarkDocumentConvertVersionKey = nameof(BookmarkDocumentConvertVersionKey);
        public const string BookmarkVideoConvertVersionKey = nameof(BookmarkVideoConvertVersionKey);
    }
}


/*
 * Turns fixed resource keys into localized UI texts, one static property per text, all looked up
 * through one shared JSON resource manager. Every property read calls GetString, which takes its
 * lookup code from MarketManager: the saved market code when it is set and matches a market in
 * markets.json, otherwise the en-GB backup. Nothing is cached. After MarketManager.SaveMarket
 * stores a new code, later reads come back in the new market's language, and its MarketChanged
 * message is the cue for screens to read them again. When the ShowMarketCode preference is on,
 * each text also carries the lookup code as a suffix.
 */
namespace LandeRel.Resources
{
    public static class Strings
    {
        /// <summary>
        /// Lookup code used when no market is saved, when the saved code matches no market in
        /// markets.json, or when CurrentMarketCode blanks an en-NT code because the stored market
        /// code version is older than AppSettings.GisaMarketConvertVersion. The resource manager
        /// gets it in place of a market code.
        /// </summary>
        private const string BackupLanguage = "en-GB";

        /// <summary>
        /// Created once with the class and shared by every property through GetString.
        /// </summary>
        private static readonly JsonResourceManager sResourceManager = new JsonResourceManager();

        /// <summary>
        /// Each property is expression-bodied, so its text is looked up again on every read rather
        /// than stored. A value read before a market switch keeps the old language until it is read
        /// again.
        /// </summary>
        public static string OK => GetString("OK");
        public static string Back => GetString("Back");
        public static string Cancel => GetString("Cancel");

        public static string Done => GetString("Done");

        /// <summary>
        /// Property names and keys don't always match, as here, so trace a text to its JSON entry
        /// by the key string, not by the property name.
        /// </summary>
        public static string ConnectionError => GetString("Connection_Error_Text");

        public static string GenericErrorText => GetString("Generic_Error_Text");
        public static string Retry => GetString("Retry");

        public static string MediaTypPdf => GetString("MediaTyp_PDF");

        //Barcode
        public static string BarcodeSearchScanningStatusInfo => GetString("BarcodeSearch_ScanningStatus_Info");

        public static string BarcodeSearchScanningStatusInfoDescription => GetString("BarcodeSearch_ScanningStatus_Info_Description");

        public static string BarcodeSearchScanningStatusSearching => GetString("BarcodeSearch_ScanningStatus_Searching");
        public static string BarcodeSearchNoInternetConnection => GetString("BarcodeSearch_No_Internet_Connection");

        public static string ImageChooserTitle => GetString("ImageChooser_Title");

        //ImageRecognition
        public static string ImageRecognitionStatusReady => GetString("ImageRecognition_Staus_Ready");
        public static string ImageRecognitionStatusReadySubText => GetString("ImageRecognition_Staus_Ready_Subtext");

        public static string ImageRecognitionStatusProcessing => GetString("ImageRecognition_Staus_Processing");
        public static string ImageRecognitionFailedTitle => GetString("ImageRecognition_FailedTitle");
        public static string ImageRecognitionFailed => GetString("ImageRecognition_Failed");
        public static string ImageRecognitionIdentifyManually => GetString("ImageRecognition_Identify_Manually");
        public static string ImageRecognitionTryAgain => GetString("ImageRecognition_TryAgain");
        public static string ImageRecognitionServiceUnavailableText => GetString("ImageRecognition_Service_Unavailable_Text");

        //ProductFinder
        public static string ProductFinderUnhappyPathText => GetString("ProductFinder_UnhappyPath_Text");

        //Serach tab
        public static string SearchTabResultText => GetString("SearchTab_Result_Text");
        public static string SearchTabMoreText => GetString("SearchTab_More_Text");

        public static string SearchTabProductIdentifier => GetString("SearchTab_Product_Identifier");
        public static string SearchTabBarcodeScanner => GetString("SearchTab_Barcode_Scanner");

        public static string SearchTabPermissionRequest => GetString("SearchTab_Permission_Request");
        /// <summary>
        /// The key drops the "We" and reads CouldNot_Found, so a search for the property name in
        /// the JSON will not find this entry.
        /// </summary>
        public static string SearchTabWeCouldNotFoundAnything => GetString("SearchTab_CouldNot_Found_Anything");
        public static string SearchTabBarcodeNotFound => GetString("SearchTab_Barcode_Not_Found");
        public static string SearchTabUseADifferentQuery => GetString("SearchTab_Use_A_Different_Query");
        public static string SearchTabTryOptions => GetString("SearchTab_Try_Options");

        public static string SearchTabAllTitle => GetString("SearchTab_All_Title");
        public static string SearchTabProductsTitle => GetString("SearchTab_Products_Title");
        public static string SearchTabSparePartsTitle => GetString("SearchTab_SpareParts_Title");
        public static string SearchTabKnowHowTitle => GetString("SearchTab_KnowHow_Title");
        public static string SearchTabPlaceholderText => GetString("SearchTab_Placeholder_Text");
        public static string SearchTabNoSearchResultText => GetString("SearchTab_NoSearchResult_Text");

        public static string SearchItemProductsTitle => GetString("SearchItem_Products_Title");
        public static string SearchItemSparePartsTitle => GetString("SearchItem_SpareParts_Title");
        public static string SearchItemKnowHowTitle => GetString("SearchItem_KnowHow_Title");

        //Terms
        public static string TermProductArticle => GetString("Term_Product_Article");
        public static string TermProductArticles => GetString("Term_Product_Articles");
        public static string TermSparePartArticle => GetString("Term_SparePart_Article");
        public static string TermSparePartArticles => GetString("Term_SparePart_Articles");
        public static string TermKnowHowDocument => GetString("Term_KnowHow_Document");
        public static string TermKnowHowVideo => GetString("Term_KnowHow_Video");

        public static string ShareMenuItem => GetString("Share_MenuItem");
        public static string ViewDataSheetPdfMenuItem => GetString("ViewDataSheetPdf_MenuItem");

        //Product
        public static string ProductTabArticleNumberTitle => GetString("ProductTab_ArticleNumber_Title");
        public static string ProductTabButtonExpand => GetString("ProductTab_Button_Expand");
        public static string ProductTabButtonCollapse => GetString("ProductTab_Button_Collapse");

        //Bookmark
        public static string BookmarkMenuItem => GetString("Bookmark_MenuItem");
        public static string RemoveBookmarkMenuItem => GetString("RemoveBookmark_MenuItem");
        /// <summary>
        /// The key puts Download after Bookmark, the reverse of the property name; the other
        /// bookmark menu keys below also differ in order from their properties.
        /// </summary>
        public static string DownloadBookmarkMenuItem => GetString("Bookmark_Download_MenuItem");
        public static string ClearBookmarkCacheMenuItem => GetString("Bookmark_ClearCache_MenuItem");


        //Category page
        public static string CategoriesPageCategory => GetString("CategoriesPage_Category");
        public static string CategoriesPageCategories => GetString("CategoriesPage_Categories");

        //HOME PAGE
        public static string CategoriesBrowseCatalog => GetString("CategoriesPage_BrowseCatalog");

        public static string CategoriesSpareParts => GetString("CategoriesPage_SpareParts");

        public static string CategoriesDocuments => GetString("CategoriesPage_Documents");

        public static string CategoriesNoContent => GetString("CategoriesPage_NoContent");

        public static string HomeBrowseHint => GetString("Home_Browse_Hint");

        //HomeBrowseComponent
        public static string HomeBrowseTitle => GetString("Home_Browse_Title");
        public static string HomeBrowseSeeAllLink => GetString("Home_Browse_SeeAll_Link");

        //HomeRecentItemsComponent
        public static string HomeRecentItemsTitle => GetString("Home_RecentItems_Title");

        //Spareparts Tab
        public static string SparePartsArticlesArticle => GetString("SpareParts_Articles_Article");

        public static string SparePartsArticleListTabTitle => GetString("SpareParts_ArticleList_TabTitle");

        public static string SparePartsInformationTabTitle => GetString("SpareParts_Information_TabTitle");

        // MORE
        public static string MoreCountryTitle => GetString("More_Country_Title");
        public static string MoreLanguageTitle => GetString("More_Language_Title");
        public static string MoreSupportTitle => GetString("More_Support_Title");
        public static string MoreSupportDescription => GetString("More_Support_Description");
        public static string MoreFeedbackTitle => GetString("More_Feedback_Title");
        public static string MoreWeltaviaAppsTitle => GetString("More_WeltaviaApps_Title");
        public static string MoreImpressumTitle => GetString("More_Impressum_Title");
        public static string MoreLegalInformationTitle => GetString("More_LegalInformation_Title");
        public static string MorePrivacyPolicyTitle => GetString("More_PrivacyPolicy_Title");
        public static string MorePrivacyPolicySwitchText => GetString("More_PrivacyPolicy_SwitchButton_Text");
        public static string MoreVersionTitle => GetString("More_Version_Title");

        //Tools
        public static string CalculatorsTitle => GetString("Calculators_Title");

        //Market
        public static string MarketSelectionCountryTitle => GetString("MarketSelection_Country_Title");
        public static string MarketSelectionLanguageTitle => GetString("MarketSelection_Language_Title");

        public static string HomeTitle => GetString("Home_Title");

        //Support Description
        public static string SupportEMailMessage => GetString("Support_EMail_Message");
        public static string SupportLiveChatMessage => GetString("Support_LiveChat_Message");
        public static string SupportLiveChatTitle => GetString("Support_LiveChat_Title");

        public static string RemovedBookmarksAlert => GetString("Removed_Bookmarks_Alert");

        public static string MyStuffTitle => GetString("MyStuff_Title");

        //Onboarding
        public static string OnboardingWelcomeTitle => GetString("Onboarding_Welcome_Title");
        public static string OnboardingFeatureOneTitle => GetString("Onboarding_FeatureOne_Title");
        public static string OnboardingFeatureOneDescription => GetString("Onboarding_FeatureOne_Description");

        #region Tutorial

        /// <summary>
        /// Texts in this region come in Title and Desc pairs whose keys share the same screen and
        /// element segments.
        /// </summary>
        public static string TutorialInfoPageTitle => GetString("Tutorial_InfoPage_Title");

        public static string TutorialInfoPageSubTitle => GetString("Tutorial_InfoPage_SubTitle");

        public static string TutorialInfoPageDesc => GetString("Tutorial_InfoPage_Desc");

        public static string TutorialInfoPageStartText => GetString("Tutorial_InfoPage_Start");

        /// <summary>
        /// Reads the same Tutorial_HomePage_Search_Title key as TutorialHomePageSearchTitle, so
        /// both show identical text and editing that one JSON entry changes both.
        /// </summary>
        public static string TutorialSearchPageSearchTitle => GetString("Tutorial_HomePage_Search_Title");

        /// <summary>
        /// Shares the Tutorial_HomePage_Search_Desc key with TutorialHomePageSearchDesc, so the two
        /// descriptions cannot differ.
        /// </summary>
        public static string TutorialSearchPageSearchDesc => GetString("Tutorial_HomePage_Search_Desc");

        public static string TutorialHomePageSearchTitle => GetString("Tutorial_HomePage_Search_Title");

        public static string TutorialHomePageSearchDesc => GetString("Tutorial_HomePage_Search_Desc");

        public static string TutorialHomePageQrTitle => GetString("Tutorial_HomePage_QR_Title");

        public static string TutorialHomePageQrDesc => GetString("Tutorial_HomePage_QR_Desc");

        public static string TutorialHomePageProductFinderTitle => GetString("Tutorial_HomePage_ProductFinder_Title");

        public static string TutorialHomePageProductFinderDesc => GetString("Tutorial_HomePage_ProductFinder_Desc");

        public static string TutorialHomePageCatalogTitle => GetString("Tutorial_HomePage_Catalog_Title");

        public static string TutorialHomePageCatalogDesc => GetString("Tutorial_HomePage_Catalog_Desc");

        public static string TutorialHomePageRecentItemsTitle => GetString("Tutorial_HomePage_RecentItems_Title");

        public static string TutorialHomePageRecentItemsDesc => GetString("Tutorial_HomePage_RecentItems_Desc");

        public static string TutorialNavigationHomeTitle => GetString("Tutorial_Navigation_Home_Title");

        public static string TutorialNavigationHomeDesc => GetString("Tutorial_Navigation_Home_Desc");

        public static string TutorialNavigationMyWeltaviaTitle => GetString("Tutorial_Navigation_MyWeltavia_Title");

        public static string TutorialNavigationMyWeltaviaDesc => GetString("Tutorial_Navigation_MyWeltavia_Desc");

        public static string TutorialNavigationToolsTitle => GetString("Tutorial_Navigation_Tools_Title");

        public static string TutorialNavigationToolsDesc => GetString("Tutorial_Navigation_Tools_Desc");

        public static string TutorialNavigationMoreTitle => GetString("Tutorial_Navigation_More_Title");

        public static string TutorialNavigationMoreDesc => GetString("Tutorial_Navigation_More_Desc");

        public static string TutorialNavigationSearchTitle => GetString("Tutorial_Navigation_Search_Title");

        public static string TutorialNavigationSearchDesc => GetString("Tutorial_Navigation_Search_Desc");

        public static string TutorialTabTitle => GetString("Tutorial_Tab_Title");

        public static string TutorialTabDesc => GetString("Tutorial_Tab_Desc");

        public static string TutorialProductPageFontSizeTitle => GetString("Tutorial_ProductPage_Fontsize_Title");

        public static string TutorialProductPageFontSizeDesc => GetString("Tutorial_ProductPage_Fontsize_Desc");

        public static string TutorialProductPageOtherMenuTitle => GetString("Tutorial_ProductPage_OtherMenu_Title");

        public static string TutorialProductPageOtherMenuDesc => GetString("Tutorial_ProductPage_OtherMenu_Desc");

        public static string TutorialProductPageKnowHowItemOtherMenuTitle => GetString("Tutorial_ProductPage_KnowHowItem_OtherMenu_Title");

        public static string TutorialProductPageKnowHowItemOtherMenuDesc => GetString("Tutorial_ProductPage_KnowHowItem_OtherMenu_Desc");

        public static string TutorialMyWeltaviaDownloadTitle => GetString("Tutorial_MyWeltavia_Download_Title");

        public static string TutorialMyWeltaviaDownloadDesc => GetString("Tutorial_MyWeltavia_Download_Desc");

        public static string TutorialMyWeltaviaOtherMenuTitle => GetString("Tutorial_MyWeltavia_OtherMenu_Title");

        public static string TutorialMyWeltaviaOtherMenuDesc => GetString("Tutorial_MyWeltavia_OtherMenu_Desc");

        /// <summary>
        /// The key says Activate where the property says Toggle; only the key string reaches the
        /// resource lookup.
        /// </summary>
        public static string TutorialImageRecognitionToggleTitle => GetString("Tutorial_ImageRecognition_Activate_Title");

        public static string TutorialImageRecognitionToggleDesc => GetString("Tutorial_ImageRecognition_Activate_Desc");

        #endregion Tutorial

        /// <summary>
        /// Public, so callers can look up a key that has no property. The code is chosen once and
        /// then used for both the lookup and the optional suffix, so the suffix always names the
        /// code that was actually used.
        /// </summary>
        public static string GetString(string key)
        {
            // IsMarketSetAndValid reads CurrentMarketCode and resolves it through GetMarket, which
            // deserializes markets.json. CurrentMarketCode is then read again, so each text lookup
            // reads preferences more than once and parses the markets resource. For example, a
            // saved fr-FR that markets.json lists as a market gives fr-FR. An empty saved code, or
            // one with no matching market, gives en-GB.
            var countryLanguageCode = MarketManager.IsMarketSetAndValid ? MarketManager.CurrentMarketCode : BackupLanguage;
            // The result depends only on the key and the chosen code. The same key looked up under
            // a different market code can return a different string, which is why market changes
            // take effect without touching the properties.
            var value = sResourceManager.GetString(key, countryLanguageCode);

            // Driven by the ShowMarketCode preference, whose setter sends MarketChanged with the
            // old and new code equal so that screens redraw with or without the suffix. For
            // example, Done under de-AT becomes "Done [de-AT]", and with no valid market "Done
            // [en-GB]". A null value still gives " [code]", because C# string concatenation treats
            // null as empty.
            return MarketManager.ShowMarketCode ? value + " [" + countryLanguageCode + "]" : value;
        }
    }
}

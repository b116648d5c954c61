/*
 * Shared base for one row in the search results: it keeps title, result type, image and search
 * text, turns the type into a heading, and turns the title into a FormattedString with each
 * occurrence of the search text highlighted. Setting Title or SearchText also raises a change
 * notice for FormattedTitle, and setting SearchResultType does so for SearchItemTitle, so bound
 * views refresh the derived values. Subclasses set these in their constructors and supply the
 * navigation target, while the shared NavigateToItemPageAsync(Page) overload logs analytics and
 * moves to that page.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;
using LandeRel.SpareParts;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LandeRel.Search
{
    public abstract class SearchItemViewModel : BaseAvailableViewModel
    {
        private string mImagePath;

        private bool mIsTextSizeAdjustable;

        private string mSearchResultType;

        private string mSearchText;

        private string mTitle;

        protected SearchItemViewModel(IApp app, IPageInteractionContext context, ItemTyp itemTyp) : base(app, context)
        {
            ItemTyp = itemTyp;
            IsTextSizeAdjustable = false;
            // The command runs the subclass override of NavigateToItemPageAsync.
            NavigateToItemPageCommand = new CanNavigateAsyncCommand(this, NavigateToItemPageAsync);
        }

        public override string TutorialKnowHowItemTitle => string.Empty;
        public override string TutorialKnowHowItemText => string.Empty;

        public ICommand NavigateToItemPageCommand { get; }

        public ItemTyp ItemTyp { get; }

        public string Title
        {
            get => mTitle;
            set
            {
                this.SetValue(ref mTitle, value);
                RaisePropertyChanged(nameof(FormattedTitle));
            }
        }

        public string SearchResultType
        {
            get => mSearchResultType;
            set
            {
                this.SetValue(ref mSearchResultType, value);
                RaisePropertyChanged(nameof(SearchItemTitle));
            }
        }

        public string SearchItemTitle
        {
            get
            {

                // SearchResultType must be set before this is read, since Equals is called on it;
                // any value other than the four known types throws.
                if (SearchResultType.Equals(SearchResultTypes.Product))
                {
                    return Strings.SearchItemProductsTitle;
                }
                if (SearchResultType.Equals(SearchResultTypes.SpareParts))
                {
                    return Strings.SearchItemSparePartsTitle;
                }
                if (SearchResultType.Equals(SearchResultTypes.KnowHow))
                {
                    return Strings.SearchItemKnowHowTitle;
                }
                if (SearchResultType.Equals(SearchResultTypes.None))
                {
                    return string.Empty;
                }

                throw new ArgumentOutOfRangeException(nameof(SearchResultType), SearchResultType, null);
            }
        }

        public bool IsTextSizeAdjustable
        {
            get => mIsTextSizeAdjustable;
            set => this.SetValue(ref mIsTextSizeAdjustable, value);
        }

        public string ImagePath
        {
            get => mImagePath;
            set => this.SetValue(ref mImagePath, value);
        }

        public FormattedString FormattedTitle
        {
            get
            {
                // No search text means nothing to highlight, so the plain title converts to a
                // FormattedString.
                if (string.IsNullOrEmpty(SearchText))
                {
                    return Title;
                }
                if (string.IsNullOrEmpty(Title))
                {
                    return string.Empty;
                }

                // The search text is escaped so that it matches literally, ignoring case.
                var regex = new Regex(Regex.Escape(SearchText), RegexOptions.Compiled | RegexOptions.IgnoreCase);
                var matches = regex.Matches(Title);

                if (matches.Count == 0)
                {
                    return Title;
                }

                var nextIndex = 0;
                var result = new FormattedString();

                // Appends the plain part of the title from nextIndex up to endIndex, and skips it
                // when it is empty, as happens between two adjacent matches.
                void AddTextToFormattedString(int endIndex)
                {
                    var length = endIndex - nextIndex;
                    if (length <= 0)
                    {
                        return;
                    }

                    result.Spans.Add(new Span { Text = mTitle.Substring(nextIndex, length) });
                }

                // Example: title Drill bit drill and search text drill match at 0 and 10, giving a
                // highlighted Drill, a plain " bit " and a highlighted drill; the final call then
                // has length 0 and adds nothing.
                foreach (Match match in matches)
                {
                    AddTextToFormattedString(match.Index);

                    var highlightedText = mTitle.Substring(match.Index, match.Length);
                    result.Spans.Add(new Span {Text = highlightedText, TextColor = HighlightColor});

                    nextIndex = match.Index + match.Length;
                }

                AddTextToFormattedString(mTitle.Length);

                return result;
            }
        }

        public virtual string BeforeInfo => null;

        public string SearchText
        {
            get => mSearchText;
            set
            {
                this.SetValue(ref mSearchText, value);
                RaisePropertyChanged(nameof(FormattedTitle));
            }
        }

        public virtual Color HighlightColor => Colors.WeltaviaBlue;

        public abstract bool IsMultilineInfo { get; }

        public abstract Task NavigateToItemPageAsync();

        protected async Task NavigateToItemPageAsync(Page page)
        {
            // Only rows from the search list log the result type with the title, and the search
            // text, before they navigate; other item types pass their event name to the navigation
            // call instead.
            if (ItemTyp == ItemTyp.SearchItem)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    {  SearchResultType, Title  },
                    {  AnalyticsKeys.SearchStringEventName + " " + SearchResultType, SearchText }
                };

                App.TrackEventAsync(AnalyticsKeys.ToEventName(ItemTyp), properties, addMarketEvent: true);

                await NavigateToPageAsync(page, true);
                return;
            }

            await NavigateToPageAsync(page, AnalyticsKeys.ToEventName(ItemTyp));
        }
    }
}

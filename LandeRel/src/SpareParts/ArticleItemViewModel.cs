/*
 * Holds one row of a spare-part article list for binding, with each text property set through
 * SetValue so bindings see changes. Only a row whose item type is SparePart is a link. For such a
 * row the key is kept out of the Key property and captured by OpenLinkCommand, which passes it to
 * AsyncOpenSpareParts. The first constructor only maps a SparePartArticlesList onto the second, so
 * both build rows the same way.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;

namespace LandeRel.SpareParts
{
    public class ArticleItemViewModel : BaseViewModel
    {
        private bool mIsLink;
        private string mKey;
        private string mName;
        private string mPosition;
        private string mRemarks;

        /// <summary>
        /// The article must be non-null, since its fields are read before the other constructor
        /// runs.
        /// </summary>
        public ArticleItemViewModel(IApp app, IPageInteractionContext context, SparePartArticlesList article)
            : this(app, context, article.Position, article.Key, article.Name, article.ArticleItemType, article.Remarks)
        {
        }

        public ArticleItemViewModel(IApp app,
            IPageInteractionContext context,
            string position,
            string key,
            string name,
            ArticleItemType articleItemType = ArticleItemType.Unknown,
            string remarks = null)
            : base(app, context)
        {
            // IsLink is set first because the Key and command assignments below depend on it. Only
            // SparePart items become links; the Unknown default (the table header) does not.
            IsLink = articleItemType == ArticleItemType.SparePart;
            Position = position;
            // For a link row Key stays null and the key lives only in the command's closure, so
            // assigning Key later never changes where the link opens.
            Key = IsLink ? null : key;
            Name = name;
            Remarks = remarks;

            // Non-link rows get a null command, so a control bound to it has nothing to execute.
            OpenLinkCommand = IsLink ? new CanNavigateAsyncCommand(this, () => AsyncOpenSpareParts(key)) : null;
        }

        public string Position
        {
            get { return mPosition; }
            set { this.SetValue(ref mPosition, value); }
        }

        public string Key
        {
            get { return mKey; }
            set { this.SetValue(ref mKey, value); }
        }

        public bool IsLink
        {
            get { return mIsLink; }
            set
            {
                this.SetValue(ref mIsLink, value);
            }
        }

        public string Name
        {
            get { return mName; }
            set { this.SetValue(ref mName, value); }
        }

        public string Remarks
        {
            get { return mRemarks; }
            set { this.SetValue(ref mRemarks, value); }
        }

        public ICommand OpenLinkCommand { get; }
    }
}

/*
 * Two share menu entries: one shares a link fixed at construction, the other first resolves a
 * catalog URL for a product number through OnlineSettingsManager and then shares that.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Resources;
using System;

namespace LandeRel.MyStuff
{
    public sealed class ProductNumberShareMenuItem : BaseSheetMenuItem
    {
        private readonly IShareService mShareService;
        private readonly string mProductNumber;

        public ProductNumberShareMenuItem(IShareService shareService,
            string productNumber)
        {
            mShareService = shareService;
            mProductNumber = productNumber;
        }

        protected override string GetText()
        {
            return Strings.ShareMenuItem;
        }

        /// <summary>
        /// async void: Execute returns at the first await and the share happens once the URL lookup
        /// finishes; an exception from the lookup is not passed back to the caller.
        /// </summary>
        public override async void Execute()
        {
            string link = await OnlineSettingsManager.GetCatalogUrlAsync(mProductNumber);
            mShareService.ShareLink(link);
        }
    }

    public sealed class ShareMenuItem : BaseSheetMenuItem
    {
        private readonly string mLink;
        private readonly IShareService mShareService;

        public ShareMenuItem(IShareService shareService, string link)
        {
            mLink = link;
            mShareService = shareService;
        }

        protected override string GetText()
        {
            return Strings.ShareMenuItem;
        }

        /// <summary>
        /// Shares the link fixed at construction, with no lookup.
        /// </summary>
        public override void Execute()
        {
            mShareService.ShareLink(mLink);
        }
    }
}

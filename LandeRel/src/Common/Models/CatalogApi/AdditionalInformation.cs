/*
 * Catalog API shape: a list of additional-information entries, each holding a list of text items.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class AdditionalInformation
    {
        public IList<AdditionalInformationItem> List { get; set; }
    }

    public class AdditionalInformationItem
    {
        public IList<string> Items { get; set; }
    }
}

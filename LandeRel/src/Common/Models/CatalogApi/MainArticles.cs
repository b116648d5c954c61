/*
 * Catalog API list of main article keys for a spare part.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class MainArticles
    {
        public IList<ArticleKey> List { get; set; }
    }
}

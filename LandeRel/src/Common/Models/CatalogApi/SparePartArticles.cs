/*
 * Catalog API list of the articles inside a spare part overview, each with key, position, name,
 * remarks and an item type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using LandeRel.Common.Infrastructure;
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class SparePartArticles
    {
        public IList<SparePartArticlesList> SparePartArticlesList { get; set; }
    }

    public class SparePartArticlesList
    {
        public string Key { get; set; }

        public string Position { get; set; }

        public string Name { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Read from the JSON property "type" and parsed from its enum name by StringEnumConverter.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public ArticleItemType ArticleItemType { get; set; }
    }
}

/*
 * Catalog API shapes for a product's articles: Articles holds an optional list size, attribute
 * definitions with key and name, and the articles themselves, each with a key, a Gallery and
 * key/value attribute entries.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class Article
    {
        public string Key { get; set; }

        public Gallery Gallery { get; set; }

        public IList<ArticleAttributeValue> AttributeValues { get; set; }
    }

    public class ArticleAttribute
    {
        public string Key { get; set; }

        public string Name { get; set; }
    }

    public class ArticleAttributeValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class ArticleKey
    {
        public string Key { get; set; }
    }

    public class Articles
    {
        public int? ArticlesListSize { get; set; }

        public IList<ArticleAttribute> AttributesList { get; set; }

        public IList<Article> ArticlesList { get; set; }
    }
}

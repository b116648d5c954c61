/*
 * Catalog API list of documents, each with a description, content type, URL and a list of
 * languages.
 */
using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    public class Document
    {
        public string Description { get; set; }

        public string ContentType { get; set; }

        public string Url { get; set; }

        public IList<string> Languages { get; set; }
    }

    public class Documents
    {
        public IList<Document> List { get; set; }
    }
}

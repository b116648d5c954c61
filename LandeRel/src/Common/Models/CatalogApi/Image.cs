/*
 * Catalog image record holding type, key, orientation and one path per rendition, from small
 * thumbnail up to original and EPS; Gallery reads Orientation, Small and Large.
 */
namespace LandeRel.Common.Models.CatalogApi
{
    public class Image
    {
        public string Type { get; set; }

        public string Key { get; set; }

        public string Orientation { get; set; }

        public string ThumbnailSmall { get; set; }

        public string Thumbnail { get; set; }

        public string Small { get; set; }

        public string Medium { get; set; }

        public string Large { get; set; }

        public string Original { get; set; }

        public string Eps { get; set; }
    }
}

using System.Collections.Generic;

namespace LandeRel.Common.Models.CatalogApi
{
    /// <summary>
    /// A product video on YouTube.
    /// </summary>
    public class Video
    {
        public string YoutubeId { get; set; }
    }

    public class Videos
    {
        public IList<Video> List { get; set; }
    }
}

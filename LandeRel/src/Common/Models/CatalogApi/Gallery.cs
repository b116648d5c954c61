/*
 * Wraps catalog Images and derives image paths from them; each internal method passes List to a
 * static helper that tolerates a null list.
 */
using System.Collections.Generic;
using System.Linq;

namespace LandeRel.Common.Models.CatalogApi
{
    public class Gallery
    {
        public IList<Image> List { get; set; }

        internal IEnumerable<string> GetLargeImagePaths()
        {
            return GetLargeImagePaths(List);
        }

        /// <summary>
        /// Yields the non-null Large paths in list order; returns null rather than an empty
        /// sequence when List is null.
        /// </summary>
        private static IEnumerable<string> GetLargeImagePaths(IList<Image> catalogApiImages)
        {
            return catalogApiImages
                ?.Where(i => i.Large != null)
                .Select(i => i.Large);
        }

        internal string GetSmallPrimaryImagePath()
        {
            return GetSmallPrimaryImagePath(List);
        }

        /// <summary>
        /// Uses the Small path of the first "PrimaryImageJPG" image; if none exists or its Small is
        /// empty, falls back to the first image's Small, which may itself be null.
        /// </summary>
        private static string GetSmallPrimaryImagePath(IList<Image> catalogApiImages)
        {
            string smallPrimaryImagePath = catalogApiImages
                ?.FirstOrDefault(img =>
                    img.Orientation == "PrimaryImageJPG")?.Small;

            if (!string.IsNullOrEmpty(smallPrimaryImagePath))
            {
                return smallPrimaryImagePath;
            }

            return catalogApiImages?.FirstOrDefault()?.Small;
        }
    }
}

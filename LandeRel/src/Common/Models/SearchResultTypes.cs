/*
 * Fixed labels for the kinds of search results, held as static readonly strings.
 */
namespace LandeRel.Common.Models
{
    public static class SearchResultTypes
    {
        public static readonly string Product = "Product";
        public static readonly string SpareParts = "Spare Parts";
        public static readonly string KnowHow = "Know How";
        public static readonly string None = "";
    }
}

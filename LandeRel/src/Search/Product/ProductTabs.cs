namespace LandeRel.Search.Product
{
    /// <summary>
    /// Tab indexes of the product page.
    /// </summary>
    public static class ProductTabs
    {
        /// <summary>
        /// The third tab (documents and videos).
        /// </summary>
        public const int KnowHow = 2;
    }
}

namespace LandeRel.Search
{
    /// <summary>
    /// Controls when the search view model produces results.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// The search view model only returns results after the Execute() method has been called.
        /// </summary>
        None,

        /// <summary>
        /// The search view model returns instant results when the user types a search keyword.
        /// </summary>
        Instant,

        /// <summary>
        /// The search view model only returns results after the user has typed a search keyword followed by the enter key.
        /// </summary>
        Full
    }
}

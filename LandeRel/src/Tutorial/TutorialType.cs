namespace LandeRel.Tutorial
{
    /// <summary>
    /// The type of the tutorial.
    /// </summary>
    /// <remarks>
    /// Be sure to add new tutorial types to the Tutorial constructor
    /// because otherwise they do not show up.
    /// </remarks>
    public enum TutorialType
    {
        /// <summary>
        /// No is the first member, so it is the default value of a TutorialType.
        /// </summary>
        No,
        InfoPage,
        HomePage,
        MyStuffPage,
        SearchPage,
        ProductPage,
        NavigationBar,
        ProductFindersPage
    }
}

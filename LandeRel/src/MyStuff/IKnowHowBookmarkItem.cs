namespace LandeRel.MyStuff
{
    /// <summary>
    /// A bookmarked know-how item (document or video), listed together in My stuff.
    /// </summary>
    public interface IKnowHowBookmarkItem : IBookmarkItem
    {
    }
}

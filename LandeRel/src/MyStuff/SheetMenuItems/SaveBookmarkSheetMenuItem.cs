/*
 * Menu entry that saves a bookmark and then starts the given download action.
 */
using LandeRel.Common.Services;
using LandeRel.Resources;
using System;

namespace LandeRel.MyStuff
{
    public sealed class
        SaveBookmarkSheetMenuItem<T, TBookmarkedItem> : BaseSheetMenuItem
    {
        private readonly Action mAction;

        public SaveBookmarkSheetMenuItem(
            IBookmarkItemService<T, TBookmarkedItem> bookmarkService,
            IBookmarkItem bookmarkItem, Action downloadAction)
        {
            // Save runs before downloadAction; downloadAction has no null check, so a null one
            // throws after the save has already happened.
            mAction = () =>
            {
                bookmarkService.Save(bookmarkItem);
                downloadAction();
            };
        }

        protected override string GetText()
        {
            return Strings.BookmarkMenuItem;
        }

        public override void Execute()
        {
            mAction();
        }
    }
}

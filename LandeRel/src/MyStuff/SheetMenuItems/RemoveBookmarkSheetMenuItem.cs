/*
 * Destructive menu entry that removes a bookmark through the bookmark service; the generic
 * arguments only select the service type.
 */
using LandeRel.Common.Services;
using LandeRel.Resources;
using System;

namespace LandeRel.MyStuff
{
    public sealed class
        RemoveBookmarkSheetMenuItem<T, TBookmarkedItem> : DestructionSheetMenuItem
    {
        private readonly Action mAction;

        public RemoveBookmarkSheetMenuItem(
            IBookmarkItemService<T, TBookmarkedItem> bookmarkService,
            IBookmarkItem bookmarkItem)
        {
            mAction = () => { bookmarkService.Remove(bookmarkItem); };
        }

        public RemoveBookmarkSheetMenuItem(
            IBookmarkItemService<T, TBookmarkedItem> bookmarkService,
            IBookmarkItem bookmarkItem,
            Action deleteAction)
        {
            // The optional deleteAction runs first and Remove follows; a null deleteAction is
            // skipped, and if deleteAction throws, Remove is not reached.
            mAction = () =>
            {
                deleteAction?.Invoke();
                bookmarkService.Remove(bookmarkItem);
            };
        }

        protected override string GetText()
        {
            return Strings.RemoveBookmarkMenuItem;
        }

        public override void Execute()
        {
            mAction();
        }
    }
}

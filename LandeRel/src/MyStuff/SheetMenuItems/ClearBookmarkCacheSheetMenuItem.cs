/*
 * Menu entry labelled with the clear-bookmark-cache text that only invokes the action passed in;
 * it does no work of its own, and a null action throws when executed.
 */
using LandeRel.Resources;
using System;

namespace LandeRel.MyStuff
{
    public sealed class ClearBookmarkCacheSheetMenuItem : BaseSheetMenuItem
    {
        private readonly Action mAction;

        public ClearBookmarkCacheSheetMenuItem(Action clearBookmarkCacheAction)
        {
            mAction = clearBookmarkCacheAction;
        }

        protected override string GetText()
        {
            return Strings.ClearBookmarkCacheMenuItem;
        }

        public override void Execute()
        {
            mAction();
        }
    }
}

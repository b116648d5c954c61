/*
 * Menu entry showing the download-bookmark text that only invokes the action it was given; a null
 * action throws on Execute.
 */
using LandeRel.Resources;
using System;

namespace LandeRel.MyStuff
{
    public sealed class DownloadBookmarkSheetMenuItem : BaseSheetMenuItem
    {
        private readonly Action mAction;

        public DownloadBookmarkSheetMenuItem(Action downloadAction)
        {
            mAction = downloadAction;
        }

        protected override string GetText()
        {
            return Strings.DownloadBookmarkMenuItem;
        }

        public override void Execute()
        {
            mAction();
        }
    }
}

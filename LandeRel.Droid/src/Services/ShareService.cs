/*
 * Offers a link to other apps through the system share chooser, sent as plain text in a send
 * intent under a localized chooser title.
 */
using Android.Content;
using LandeRel.Common.Services;

namespace LandeRel.Droid.Services
{
    using Resources;

    public class ShareService : IShareService
    {
        public void ShareLink(string link)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraText, link);
            intent.SetType("text/plain");
            MainActivity.Instance.StartActivity(Intent.CreateChooser(intent, Strings.ShareMenuItem));
        }
    }
}

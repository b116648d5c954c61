/*
 * Opens the in-app chat screen by launching LiveChatActivity, passing the license, group and
 * visitor details from the configuration as intent extras.
 */
using LandeRel.Common.Infrastructure;
using LandeRel.InAppChat;

namespace LandeRel.Droid.Services
{
    public class LiveChatService : ILiveChatService
    {
        public void StartChat(LiveChatConfiguration liveChatConfiguration)
        {
            var launchChatActivity = new Android.Content.Intent(MainActivity.Instance.ApplicationContext, typeof(LiveChatActivity));

            // Values travel under these fixed extra names, so the side reading them has to use
            // exactly the same strings.
            launchChatActivity.PutExtra("KEY_LICENCE_NUMBER_FRAGMENT", liveChatConfiguration.LicenseId);
            launchChatActivity.PutExtra("KEY_GROUP_ID_FRAGMENT", liveChatConfiguration.GroupId);
            launchChatActivity.PutExtra("KEY_VISITOR_NAME_FRAGMENT", liveChatConfiguration.VisitorName);
            launchChatActivity.PutExtra("KEY_VISITOR_EMAIL_FRAGMENT", liveChatConfiguration.VisitorEmail);

            MainActivity.Instance.StartActivity(launchChatActivity);
        }
    }
}

/*
 * Hosts a chat window inside an activity and forwards the window's events and file-picker results
 * between Android and the chat view. The chat view is configured from intent extras on first
 * creation and shown on every OnCreate. SplashActivity is the launcher entry that immediately
 * opens MainActivity.
 */
using Android.App;
using Android.Net;
using Android.OS;
using Android.Content;
using System.Collections.Generic;
using LiveChatBindingAndroid;
using LiveChatBindingAndroid.Models;

namespace LandeRel.Droid
{
    /// <summary>
    /// Handling orientation and screen size changes in the activity keeps it and its chat view
    /// alive on rotation instead of recreating them.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
        Theme = "@style/LandeRel")]
    public class LiveChatActivity : Android.App.Activity, ChatWindowView.IChatWindowEventsListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Setup runs only while no chat view exists; it reads the licence, group and visitor
            // details from the intent and passes an empty custom-field map.
            if (mChatWindowView == null)
            {
                string licenceNumber = Intent.Extras.GetString("KEY_LICENCE_NUMBER_FRAGMENT");
                string groupId = Intent.Extras.GetString("KEY_GROUP_ID_FRAGMENT");
                string visitorName = Intent.Extras.GetString("KEY_VISITOR_NAME_FRAGMENT");
                string visitorEmail = Intent.Extras.GetString("KEY_VISITOR_EMAIL_FRAGMENT");
                Dictionary<string, string> visitorsCustomFields = new Dictionary<string, string>();

                ChatWindowConfiguration chatWindowConfiguration = new ChatWindowConfiguration(licenceNumber, groupId, visitorName, visitorEmail, visitorsCustomFields);
                mChatWindowView = ChatWindowView.CreateAndAttachChatWindowInstance(this);
                mChatWindowView.SetUpWindow(chatWindowConfiguration);
                mChatWindowView.SetUpListener(this);
                mChatWindowView.Initialize();
            }
            mChatWindowView.ShowChatWindow();
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // Forwarding results lets the chat view receive files chosen through the picker
            // started in OnStartFilePickerActivity.
            mChatWindowView?.OnActivityResult(requestCode, (int)resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public bool HandleUri(Uri uri)
        {
            // Every URI is reported as handled without acting on it.
            return true;
        }

        public void OnChatWindowVisibilityChanged(bool windowVisibility)
        {
            // Hiding the chat window triggers the back action, closing this activity.
            if (!windowVisibility)
                OnBackPressed();
        }

        public void OnNewMessage(NewMessageModel newMessageModel, bool p1)
        {
        }

        public void OnStartFilePickerActivity(Intent intent, int requestCode)
        {
            StartActivityForResult(intent, requestCode);
        }

        private ChatWindowView mChatWindowView;
    }

    /// <summary>
    /// NoHistory drops the splash screen from the back stack once MainActivity starts.
    /// </summary>
    [Activity(Theme = "@style/LandeRel.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            StartActivity(typeof(MainActivity));
        }
    }
}

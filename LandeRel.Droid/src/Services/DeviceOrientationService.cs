/*
 * Hides or shows the Android status bar by setting or clearing the fullscreen flag on the main
 * activity's window.
 */
using Android.OS;
using Android.Views;
using LandeRel.Common.Services;

namespace LandeRel.Droid.Services
{
    public class DeviceOrientationService : IDeviceOrientationService
    {
        public void HideStatusBar()
        {
            var mainActivity = MainActivity.Instance;
            var attrs = mainActivity.Window.Attributes;
            attrs.Flags |= WindowManagerFlags.Fullscreen;
            // Writing the changed attributes back is what makes the window apply the new flag.
            mainActivity.Window.Attributes = attrs;
        }

        public void ShowStatusBar()
        {
            var mainActivity = MainActivity.Instance;
            mainActivity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }
    }
}

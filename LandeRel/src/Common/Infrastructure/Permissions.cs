using System.Threading.Tasks;
using LandeRel.Resources;
using Xamarin.Essentials;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Runtime permissions the app asks for.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Asks for the camera unless already granted; when it is refused, tells the user why it is
        /// needed. True when granted.
        /// </summary>
        public static async Task<bool> RequestCameraPermission(IPageInteractionContext context)
        {
            if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>() == PermissionStatus.Granted ||
                await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>() == PermissionStatus.Granted)
            {
                return true;
            }

            await context.DisplayAlert(string.Empty, Strings.SearchTabPermissionRequest, Strings.OK);
            return false;
        }
    }
}

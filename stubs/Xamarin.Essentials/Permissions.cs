// Stand-in for Xamarin.Essentials.Permissions (platform half) and PermissionStatus: the phone grants what the app asks for.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Checks and requests runtime permissions.
    /// </summary>
    public static class Permissions
    {
        /// <summary>The current status of the permission.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        /// <summary>Asks the user for the permission; returns the answer.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        /// <summary>A runtime permission.</summary>
        public abstract class BasePermission
        {
            /// <summary>The current status.</summary>
            public abstract Task<PermissionStatus> CheckStatusAsync();

            /// <summary>Asks the user.</summary>
            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>A permission the platform grants: granted here.</summary>
        public class BasePlatformPermission : BasePermission
        {
            /// <inheritdoc />
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            /// <inheritdoc />
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>The camera.</summary>
        public class Camera : BasePlatformPermission
        {
        }
    }

    /// <summary>The state of a permission.</summary>
    public enum PermissionStatus
    {
        /// <summary>Granted.</summary>
        Granted = 3
    }
}

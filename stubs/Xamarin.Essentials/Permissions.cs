// Stand-in for Xamarin.Essentials.Permissions (platform half) and PermissionStatus: answered by DesktopPlatform.PermissionAnswer.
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

            /// <summary>Throws if the app does not declare the permission.</summary>
            public abstract void EnsureDeclared();

            /// <summary>Whether to explain the permission before asking.</summary>
            public abstract bool ShouldShowRationale();
        }

        /// <summary>A permission the platform grants: here as DesktopPlatform.PermissionAnswer says.</summary>
        public class BasePlatformPermission : BasePermission
        {
            /// <inheritdoc />
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(DesktopPlatform.PermissionAnswer);

            /// <inheritdoc />
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(DesktopPlatform.PermissionAnswer);

            /// <inheritdoc />
            public override void EnsureDeclared()
            {
            }

            /// <inheritdoc />
            public override bool ShouldShowRationale() => false;
        }

        /// <summary>The camera.</summary>
        public class Camera : BasePlatformPermission
        {
        }
    }

    /// <summary>The state of a permission.</summary>
    public enum PermissionStatus
    {
        /// <summary>Not known.</summary>
        Unknown = 0,
        /// <summary>Refused.</summary>
        Denied = 1,
        /// <summary>Switched off.</summary>
        Disabled = 2,
        /// <summary>Granted.</summary>
        Granted = 3,
        /// <summary>Restricted (e.g. parental controls).</summary>
        Restricted = 4
    }
}

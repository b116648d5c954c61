/*
 * Hides or shows the device status bar on request.
 */
namespace LandeRel.Common.Services
{
    public interface IDeviceOrientationService
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}

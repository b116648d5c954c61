/*
 * Selects which camera to use: Rear or Front.
 */
namespace LandeRel.Common.Infrastructure
{
    public enum CameraOptions
    {
        Rear,
        Front
    }
}

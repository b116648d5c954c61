/*
 * Enumerates camera flash settings: Off, On, Auto and Torch.
 */
namespace LandeRel.Common.Infrastructure
{
    public enum CameraFlashMode
    {
        Off,
        On,
        Auto,
        Torch
    }
}

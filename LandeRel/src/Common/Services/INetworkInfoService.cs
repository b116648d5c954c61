/*
 * Reports whether the current network connection counts as fast.
 */
namespace LandeRel.Common.Services
{
    public interface INetworkInfoService
    {
        bool IsConnectedFast();
    }
}

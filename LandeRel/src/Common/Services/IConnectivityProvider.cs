/*
 * Exposes the current network access and raises an event whenever connectivity changes.
 */
using System;
using Xamarin.Essentials;

namespace LandeRel.Common.Services
{
    public interface IConnectivityProvider
    {
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        NetworkAccess NetworkAccess { get; }
    }
}

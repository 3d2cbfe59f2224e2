/*
 * Static wrapper over NetworkChange and NetworkInterface that reports network availability and
 * re-raises availability changes with its own event arguments.
 */
using System;
using System.Net.NetworkInformation;

namespace Ralbevel.InternetUtils
{
    /// <summary>Network availability of the machine, after System.Net.NetworkInformation.</summary>
    public static class NetworkStatus
    {
        static NetworkStatus()
        {
            // Subscribed once, when the type is first used. Handlers get a null sender and run on
            // NetworkChange's thread.
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => AvailabilityChanged?.Invoke(null, new NetworkStatusChangedArgs(e.IsAvailable));
        }

        public static bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();

        public static event EventHandler<NetworkStatusChangedArgs> AvailabilityChanged;
    }

    public class NetworkStatusChangedArgs : EventArgs
    {
        public NetworkStatusChangedArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; }
    }
}

/*
 * Event data carrying a single connected flag, fixed at construction.
 */
using System;

namespace Ralbevel.InternetUtils
{
    public class InternetStatusChangedArgs : EventArgs
    {
        public InternetStatusChangedArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}

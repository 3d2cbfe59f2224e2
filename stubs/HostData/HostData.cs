// Stand-in support: the folder from which the host stand-ins (licence system with its device scan and
// vendor servers, Windows driver store) read and write their data. Not part of the product.
using System;
using System.IO;

namespace Stubs
{
    internal static class HostData
    {
        /// <summary>DRIVERUPDATER_HOST_DATA when set, else "host-data" beside the running program.</summary>
        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DRIVERUPDATER_HOST_DATA");
                return string.IsNullOrWhiteSpace(folder)
                    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host-data")
                    : folder;
            }
        }

        public static string PathOf(string fileName) => Path.Combine(Folder, fileName);
    }
}

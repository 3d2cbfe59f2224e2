using DriverUpdateHelper.Host;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DriverUpdateHelper
{
    /// <summary>Installs (update, restore) and exports (backup) device driver packages through the driver store.</summary>
    public static class DriverInstaller
    {
        /// <summary>Name of the entry of a backup that holds the serialized Driver.</summary>
        public static string GetDriverInfoFilename() => "DriverInfo.xml";

        /// <summary>Installs the package (a folder or a .zip) for the device; returns whether a reboot is required.</summary>
        public static bool InstallPackage(string devInst, string packagePath)
        {
            var folder = packagePath;
            if (File.Exists(packagePath))
            {
                folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                ZipFile.ExtractToDirectory(packagePath, folder);
            }
            try
            {
                var inf = Directory.GetFiles(folder, "*.inf", SearchOption.AllDirectories).FirstOrDefault()
                    ?? throw new FileNotFoundException("No .inf in " + packagePath);
                return DriverStore.InstallPackage(devInst, inf);
            }
            finally
            {
                if (folder != packagePath)
                    Directory.Delete(folder, true);
            }
        }

        public static void ExportPackage(string devInst, string targetFolder) => DriverStore.ExportPackage(devInst, targetFolder);
    }
}

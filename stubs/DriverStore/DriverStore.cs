// Stand-in for the Windows driver store (installing a device's driver package, exporting its installed package):
// packages are kept under driverstore/<device key>/ of the host-data folder, and installing records the package's
// driver date and version for its device in devices.xml, so that the next device scan shows it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Stubs;

namespace DriverUpdateHelper.Host
{
    public static class DriverStore
    {
        /// <summary>Installs the package of the inf for the device; returns whether a reboot is required.</summary>
        public static bool InstallPackage(string devInst, string infPath)
        {
            var driverVer = Regex.Match(File.ReadAllText(infPath), @"^\s*DriverVer\s*=\s*([^,\r\n]+),([^\r\n;]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (!driverVer.Success)
                throw new InvalidDataException("No DriverVer in " + infPath);
            var date = DateTime.ParseExact(driverVer.Groups[1].Value.Trim(), "M/d/yyyy", CultureInfo.InvariantCulture);

            var devices = XDocument.Load(HostData.PathOf("devices.xml"));
            var device = Device(devices, devInst);
            var store = StoreFolder(devInst);
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            CopyFolder(Path.GetDirectoryName(Path.GetFullPath(infPath)), store);

            device.SetElementValue("DriverDate", date);
            device.SetElementValue("Version", driverVer.Groups[2].Value.Trim());
            device.SetElementValue("DriverInfFilename", Path.GetFileName(infPath));
            devices.Save(HostData.PathOf("devices.xml"));
            return false;
        }

        /// <summary>Copies the device's installed package to targetFolder.</summary>
        public static void ExportPackage(string devInst, string targetFolder)
        {
            var device = Device(XDocument.Load(HostData.PathOf("devices.xml")), devInst);
            var store = StoreFolder(devInst);
            if (Directory.Exists(store))
            {
                CopyFolder(store, targetFolder);
                return;
            }
            Directory.CreateDirectory(targetFolder);
            File.WriteAllText(Path.Combine(targetFolder, (string)device.Element("DriverInfFilename")),
                "[Version]\r\nDriverVer=" + ((DateTime)device.Element("DriverDate")).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)
                + "," + (string)device.Element("Version") + "\r\n");
        }

        private static XElement Device(XDocument devices, string devInst) =>
            devices.Root.Elements().FirstOrDefault(e => (string)e.Element("DevInst") == devInst)
            ?? throw new ArgumentException("Unknown device " + devInst);

        private static string StoreFolder(string devInst) =>
            Path.Combine(HostData.Folder, "driverstore", string.Join("_", devInst.Split(Path.GetInvalidFileNameChars())));

        private static void CopyFolder(string source, string target)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
        }
    }
}

/*
 * Checks that a driver package installed for a device can be exported again with the same content.
 * The constructor zips a package holding an INF and a SYS file and writes a devices.xml that lists
 * that device. It then points DRIVERUPDATER_HOST_DATA at the temporary folder, so host data is
 * read and written there. Dispose undoes both.
 */
using DriverUpdateHelper;
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using Xunit;

namespace DriverUpdater.Tests
{
    [Collection("HostData")]
    public class DriverInstallerTests : IDisposable
    {
        private const string DevInst = @"PCI\VEN_8086&DEV_1234\3&11583659&0&10";
        /// <summary>
        /// ExportPackage must give back exactly this text, so the exported INF is compared against
        /// it as a whole.
        /// </summary>
        private const string Inf = "[Version]\r\nDriverVer=06/21/2024,10.1.2.3\r\n";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DriverInstallerTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "pkg"));
            File.WriteAllText(Path.Combine(folder, "pkg", "netdrv.inf"), Inf);
            File.WriteAllText(Path.Combine(folder, "pkg", "netdrv.sys"), "driver");
            ZipFile.CreateFromDirectory(Path.Combine(folder, "pkg"), Path.Combine(folder, "pkg.zip"));
            new XElement("Devices", new XElement("Driver",
                new XElement("DevInst", DevInst), new XElement("DriverDate", "2019-01-01T00:00:00"),
                new XElement("Version", "1.0.0.0"), new XElement("DriverInfFilename", "oem12.inf")))
                .Save(Path.Combine(folder, "devices.xml"));
            Environment.SetEnvironmentVariable("DRIVERUPDATER_HOST_DATA", folder);
        }

        public void Dispose()
        {
            // Clearing the variable sends later tests back to the default host-data folder beside
            // the program.
            Environment.SetEnvironmentVariable("DRIVERUPDATER_HOST_DATA", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportPackageWritesInstalledPackage()
        {
            // The package is installed from the zip, while the export is written as loose files
            // into a folder.
            DriverInstaller.InstallPackage(DevInst, Path.Combine(folder, "pkg.zip"));
            DriverInstaller.ExportPackage(DevInst, Path.Combine(folder, "backup"));

            Assert.Equal(Inf, File.ReadAllText(Path.Combine(folder, "backup", "netdrv.inf")));
            Assert.True(File.Exists(Path.Combine(folder, "backup", "netdrv.sys")));
        }
    }
}

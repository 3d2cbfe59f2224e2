/*
 * Tests the Driver model and the schedule settings. DriverXmlTests reads one device record as both
 * Device and Driver. It checks what a serialisation round trip keeps and how Driver equality and
 * its two comparers treat the copy. DriverHostDataTests points DRIVERUPDATER_HOST_DATA at a
 * temporary folder holding a devices.xml with that record. It then runs backup, update and restore
 * and reads devices.xml back to see each change. NextScheduledScanTests sets the shared
 * Settings.Default to each scheduler type and checks the next scan time computed from a fixed
 * moment.
 */
using DriverUpdateHelper;
using DriverUpdater.Models;
using DriverUpdater.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Xunit;

namespace DriverUpdater.Tests
{
    public class DriverXmlTests
    {
        /// <summary>
        /// The &amp;amp; escapes read back as plain &amp; in DevInst. The part before the last
        /// backslash is the hardware ID that driver lookups match on.
        /// </summary>
        internal const string DeviceXml =
            "<Driver><DevInst>PCI\\VEN_8086&amp;DEV_1234\\3&amp;11583659&amp;0&amp;10</DevInst><DriverDate>2019-01-01T00:00:00</DriverDate>" +
            "<Version>1.0.0.0</Version><DriverInfFilename>oem12.inf</DriverInfFilename><DriverSectionName>Install.NT</DriverSectionName>" +
            "<Name>Test Adapter</Name><Manufacturer>Intel</Manufacturer><ClassName>Net</ClassName>" +
            "<ClassGuid>{4d36e972-e325-11ce-bfc1-08002be10318}</ClassGuid></Driver>";

        /// <summary>
        /// Each call returns a fresh instance, so comparisons against it test value equality, not
        /// identity.
        /// </summary>
        internal static Driver Scanned() => (Driver)new XmlSerializer(typeof(Driver)).Deserialize(new StringReader(DeviceXml));

        [Fact]
        public void ScanDeviceXmlReadsAsDeviceAndDriver()
        {
            var device = (Device)new XmlSerializer(typeof(Device)).Deserialize(new StringReader(DeviceXml));
            var driver = Scanned();
            Assert.Equal("oem12.inf", device.DriverInfFileName);
            Assert.Equal("PCI\\VEN_8086&DEV_1234\\3&11583659&0&10", driver.DevInst);
            Assert.Equal(new DateTime(2019, 1, 1), driver.DriverDate);
            Assert.Equal("1.0.0.0", driver.Version);
            Assert.Equal("Install.NT", driver.DriverSectionName);
            // The record carries no state, and the driver read from it is UpdatedDriver.
            Assert.Equal(Driver.evDriverState.UpdatedDriver, driver.DriverState);
        }

        [Fact]
        public void DriversXmlRoundTripKeepsValuesAndEquality()
        {
            var driver = Scanned();
            driver.DriverState = Driver.evDriverState.CriticalOutdatedDriver;
            driver.ServerDriverDate = new DateTime(2024, 6, 21);
            driver.ServerDriverManufacturerDownloadURL = "file:///tmp/pkg.zip";
            driver.SelectedForBackup = true;
            // Image does not survive serialisation: it reads back as null.
            driver.Image = new object();
            var serializer = new XmlSerializer(typeof(ObservableCollection<Driver>));
            var text = new StringWriter();
            serializer.Serialize(text, new ObservableCollection<Driver> { driver });

            var read = ((ObservableCollection<Driver>)serializer.Deserialize(new StringReader(text.ToString()))).Single();
            Assert.Equal(Driver.evDriverState.CriticalOutdatedDriver, read.DriverState);
            Assert.Equal(new DateTime(2024, 6, 21), read.ServerDriverDate);
            Assert.Equal("file:///tmp/pkg.zip", read.ServerDriverManufacturerDownloadURL);
            Assert.True(read.SelectedForBackup);
            Assert.Null(read.Image);
            // Equality ignores state, the server fields, backup selection and Image. The copy
            // equals a freshly scanned driver that has none of them set, and both have the same
            // hash code.
            Assert.Equal(driver, read);
            Assert.Equal(Scanned(), read);
            Assert.Equal(Scanned().GetHashCode(), read.GetHashCode());
            Assert.True(DriverEqualityComparer.Instance.Equals(Scanned(), read));
            Assert.Single(new[] { Scanned(), read }.Distinct(DriverEqualityComparer.Instance));

            var collection = new ObservableCollection<Driver> { Scanned() };
            // ObservableCollection.Remove finds items by Equals, so a different instance with the
            // same values is removed.
            Assert.True(collection.Remove(read));

            var other = Scanned();
            other.Version = "2.0.0.0";
            Assert.NotEqual(Scanned(), other);
            Assert.False(DriverEqualityComparer.Instance.Equals(Scanned(), other));
            // A different Version breaks both Equals and DriverEqualityComparer.
            // DriverDevInstEqualityComparer still treats the two drivers as equal.
            Assert.True(DriverDevInstEqualityComparer.Instance.Equals(Scanned(), other));
        }
    }

    [Collection("HostData")]
    public class DriverHostDataTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "du-model-" + Guid.NewGuid().ToString("N"));

        public DriverHostDataTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "devices.xml"), "<Devices>" + DriverXmlTests.DeviceXml + "</Devices>");
            // From here on, devices.xml is read from and written to this folder.
            Environment.SetEnvironmentVariable("DRIVERUPDATER_HOST_DATA", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DRIVERUPDATER_HOST_DATA", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task BackupDriverWritesZipWithInfoEntryOnce()
        {
            var backups = Directory.CreateDirectory(Path.Combine(folder, "backups")).FullName;
            var driver = DriverXmlTests.Scanned();

            Assert.Equal(0, await driver.BackupDriver(backups, false));
            var zipPath = Path.Combine(backups, "Intel_Test Adapter_1.0.0.0.zip");
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                Assert.Contains(zip.Entries, e => e.Name == "oem12.inf");
                // Single also proves the driver info entry is written only once. It sits beside
                // the INF named by DriverInfFilename.
                var info = zip.Entries.Single(e => e.Name == DriverInstaller.GetDriverInfoFilename());
                using (var stream = info.Open())
                    Assert.Equal(driver, new XmlSerializer(typeof(Driver)).Deserialize(stream));
            }
            // Backing up the same driver again into the same folder returns -1.
            Assert.Equal(-1, await driver.BackupDriver(backups, false));
        }

        [Fact]
        public async Task UpdateDriverInstallsDownloadedPackage()
        {
            var packageFolder = Directory.CreateDirectory(Path.Combine(folder, "pkg")).FullName;
            File.WriteAllText(Path.Combine(packageFolder, "net.inf"), "[Version]\r\nSignature=\"$WINDOWS NT$\"\r\nDriverVer=06/21/2024,2.0.0.0\r\n");
            var zipPath = Path.Combine(folder, "pkg.zip");
            ZipFile.CreateFromDirectory(packageFolder, zipPath);
            // Settings.Default is shared, so this download folder stays set for any later test
            // that reads it.
            Settings.Default.DriversDownloadFolder = Directory.CreateDirectory(Path.Combine(folder, "downloads")).FullName;
            var driver = DriverXmlTests.Scanned();
            driver.ServerDriverVersion = "2.0.0.0";
            driver.ServerDriverDate = new DateTime(2024, 6, 21);
            driver.DriverState = Driver.evDriverState.CriticalOutdatedDriver;
            // A file URI lets the download copy the local zip.
            driver.ServerDriverManufacturerDownloadURL = new Uri(zipPath).AbsoluteUri;
            var changed = new List<string>();
            driver.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The update is expected to return false, yet the driver still takes the server date
            // and version.
            Assert.False(await driver.UpdateDriver());
            Assert.Equal(new DateTime(2024, 6, 21), driver.DriverDate);
            Assert.Equal("2.0.0.0", driver.Version);
            Assert.Equal(Driver.evDriverState.UpdatedDriver, driver.DriverState);
            // Exactly three notifications are raised, in this order: date, version, then state.
            Assert.Equal(new[] { "DriverDate", "Version", "DriverState" }, changed);

            var device = XDocument.Load(Path.Combine(folder, "devices.xml")).Root.Element("Driver");
            Assert.Equal("2.0.0.0", device.Element("Version").Value);
            Assert.Equal(new DateTime(2024, 6, 21), DateTime.Parse(device.Element("DriverDate").Value));
            // devices.xml now names the INF of the installed package instead of oem12.inf.
            Assert.Equal("net.inf", device.Element("DriverInfFilename").Value);
        }

        [Fact]
        public async Task BackupAtStoredPathRestoresOldDriver()
        {
            var backups = Directory.CreateDirectory(Path.Combine(folder, "backups")).FullName;
            var driver = DriverXmlTests.Scanned();
            Assert.Equal(0, await driver.BackupDriver(backups, false));
            // The path MainViewModel stores for a new backup, and later deletes and restores from.
            var stored = Path.Combine(backups, Ralbevel.ApplicationUtils.AppHelper.Instance.RemoveInvalidFileNameChars($"{driver.Manufacturer}_{driver.Name}_{driver.Version}.zip"));
            Assert.True(File.Exists(stored));

            var packageFolder = Directory.CreateDirectory(Path.Combine(folder, "pkg")).FullName;
            File.WriteAllText(Path.Combine(packageFolder, "net.inf"), "[Version]\r\nDriverVer=06/21/2024,2.0.0.0\r\n");
            DriverInstaller.InstallPackage(driver.DevInst, packageFolder);

            // Installing from the backup zip puts the old date and version back into devices.xml.
            DriverInstaller.InstallPackage(driver.DevInst, stored);

            var device = XDocument.Load(Path.Combine(folder, "devices.xml")).Root.Element("Driver");
            Assert.Equal("1.0.0.0", device.Element("Version").Value);
            Assert.Equal(new DateTime(2019, 1, 1), DateTime.Parse(device.Element("DriverDate").Value));
            // A device that devices.xml does not list is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => DriverInstaller.InstallPackage("PCI\\UNKNOWN\\0", stored));
        }
    }

    public class NextScheduledScanTests
    {
        // Wednesday, 15 May 2024
        private static readonly DateTime Wednesday10 = new DateTime(2024, 5, 15, 10, 0, 0);

        /// <summary>
        /// Resets each schedule field on the shared Settings.Default: start at 12:00, no weekdays
        /// and month day 1. Each block therefore starts from the same state. The object returned is
        /// that same shared instance.
        /// </summary>
        private static Settings Schedule(int type)
        {
            var s = Settings.Default;
            s.SchedulerType = type;
            s.RunSchedulerStartTime = new TimeSpan(12, 0, 0);
            s.RunSchedulerOnMonday = s.RunSchedulerOnTuesday = s.RunSchedulerOnWednesday = s.RunSchedulerOnThursday =
                s.RunSchedulerOnFriday = s.RunSchedulerOnSaturday = s.RunSchedulerOnSunday = false;
            s.RunSchedulerOnMonthDays = "1";
            return s;
        }

        [Fact]
        public void ScheduleRules()
        {
            Schedule(0);
            // Type 0 has no next scan, so the result is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, Settings.GetNextScheduledScan(Wednesday10));

            Schedule(2);
            // Type 2 runs every day. At 10:00 the next run is 12:00 the same day; at 13:00 it
            // moves to 12:00 on the 16th.
            Assert.Equal(new DateTime(2024, 5, 15, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10));
            Assert.Equal(new DateTime(2024, 5, 16, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10.AddHours(3)));

            var s = Schedule(3);
            // Type 3 with no weekday chosen gives MinValue. With only Monday set, the Wednesday
            // gives the following Monday, the 20th.
            Assert.Equal(DateTime.MinValue, Settings.GetNextScheduledScan(Wednesday10));
            s.RunSchedulerOnMonday = true;
            Assert.Equal(new DateTime(2024, 5, 20, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10));
            s.RunSchedulerOnWednesday = true;
            // With Wednesday also set, 10:00 still catches 12:00 the same day. At 13:00 that time
            // has passed, so the run jumps to Monday, since Thursday to Sunday are off.
            Assert.Equal(new DateTime(2024, 5, 15, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10));
            Assert.Equal(new DateTime(2024, 5, 20, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10.AddHours(3)));

            s = Schedule(4);
            s.RunSchedulerOnMonthDays = "1,15";
            // Type 4 reads a comma list of month days. With "1,15", 10:00 on the 15th gives 12:00
            // that day, while 13:00 gives the 1st of the next month.
            Assert.Equal(new DateTime(2024, 5, 15, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10));
            Assert.Equal(new DateTime(2024, 6, 1, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10.AddHours(3)));
            s.RunSchedulerOnMonthDays = "31";
            Assert.Equal(new DateTime(2024, 5, 31, 12, 0, 0), Settings.GetNextScheduledScan(Wednesday10));
            // Day 31 asked from mid-April skips April, which has 30 days, and lands on the 31st of
            // May.
            Assert.Equal(new DateTime(2024, 5, 31, 12, 0, 0), Settings.GetNextScheduledScan(new DateTime(2024, 4, 15)));
            s.RunSchedulerOnMonthDays = "x";
            // A list that cannot be read as day numbers gives MinValue.
            Assert.Equal(DateTime.MinValue, Settings.GetNextScheduledScan(Wednesday10));

            Schedule(0);
            // NextScheduledScanDateTime also gives MinValue while type 0 is set.
            Assert.Equal(DateTime.MinValue, Settings.NextScheduledScanDateTime);
        }
    }
}

using DriverUpdateHelper;
using DriverUpdater.Properties;
using Ralbevel.ApplicationUtils;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DriverUpdater.Models
{
    /// <summary>
    /// A device's installed driver as the scan reports it, with what the driver server knows about it.
    /// The XML form (XmlSerializer, root "Driver") is used by Drivers.xml, ExcludedDrivers.xml, the scan's
    /// device XML and the info entry of backup zips. Two drivers are equal when their identity fields are.
    /// </summary>
    public class Driver : INotifyPropertyChanged
    {
        public enum evDriverState { UpdatedDriver, SlightlyOutdatedDriver, SignificantlyOutdatedDriver, CriticalOutdatedDriver }
        public enum evDriverAction { Undefined = 0, Update }

        public event PropertyChangedEventHandler PropertyChanged;

        private evDriverState driverState;
        private evDriverAction action;
        private DateTime serverDriverDate;
        private string serverDriverVersion;
        private bool selectedForBackup;
        private bool isUpdating;
        private DateTime driverDate;
        private string version;
        private object image;

        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string ClassName { get; set; }
        public string ClassGuid { get; set; }
        public string DevInst { get; set; }
        public DateTime DriverDate { get => driverDate; set => Set(ref driverDate, value); }
        public string Version { get => version; set => Set(ref version, value); }
        public string DriverInfFilename { get; set; }
        public string DriverSectionName { get; set; }
        public evDriverState DriverState { get => driverState; set => Set(ref driverState, value); }
        public evDriverAction Action { get => action; set => Set(ref action, value); }
        public DateTime ServerDriverDate { get => serverDriverDate; set => Set(ref serverDriverDate, value); }
        public string ServerDriverVersion { get => serverDriverVersion; set => Set(ref serverDriverVersion, value); }
        public string ServerDriverProvider { get; set; }
        public string ServerDriverManufacturerDownloadURL { get; set; }
        public string DriverPackageID { get; set; }
        public string DriverID { get; set; }
        public bool SelectedForBackup { get => selectedForBackup; set => Set(ref selectedForBackup, value); }
        public bool IsUpdating { get => isUpdating; set => Set(ref isUpdating, value); }

        /// <summary>The device class image (an ImageSource in the program).</summary>
        [XmlIgnore]
        public object Image { get => image; set => Set(ref image, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override bool Equals(object obj) =>
            obj is Driver d && DevInst == d.DevInst && Name == d.Name && Manufacturer == d.Manufacturer
            && Version == d.Version && DriverDate == d.DriverDate && DriverInfFilename == d.DriverInfFilename;

        public override int GetHashCode() => (DevInst, Name, Manufacturer, Version, DriverDate, DriverInfFilename).GetHashCode();

        /// <summary>
        /// Writes folder/Manufacturer_Name_Version.zip with the installed package of the device and the
        /// driver's XML in the entry DriverInstaller.GetDriverInfoFilename(). 0 when written, -1 when that
        /// backup exists already and overwrite is false; throws when the package cannot be exported or written.
        /// </summary>
        public Task<int> BackupDriver(string folder, bool overwrite) => Task.Run(() =>
        {
            string zipPath = Path.Combine(folder, AppHelper.Instance.RemoveInvalidFileNameChars($"{Manufacturer}_{Name}_{Version}.zip"));
            if (File.Exists(zipPath) && !overwrite)
                return -1;
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(tempFolder);
                DriverInstaller.ExportPackage(DevInst, tempFolder);
                using (var writer = new StreamWriter(Path.Combine(tempFolder, DriverInstaller.GetDriverInfoFilename())))
                    new XmlSerializer(typeof(Driver)).Serialize(writer, this);
                File.Delete(zipPath);
                ZipFile.CreateFromDirectory(tempFolder, zipPath);
                return 0;
            }
            finally
            {
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
        });

        /// <summary>
        /// Downloads the package the server named (ServerDriverManufacturerDownloadURL) into DriversDownloadFolder
        /// and installs it for the device; the driver then has the server's date and version and is up to date.
        /// Returns whether a reboot is required; throws on failure.
        /// </summary>
        public async Task<bool> UpdateDriver()
        {
            string localPath = Path.Combine(Settings.Default.DriversDownloadFolder,
                AppHelper.Instance.RemoveInvalidFileNameChars($"{Manufacturer}_{Name}_{ServerDriverVersion}.zip"));
            if (!await DriverDownloader.Create(Name, ServerDriverManufacturerDownloadURL, localPath).DownloadAsync())
                throw new IOException($"Download of {ServerDriverManufacturerDownloadURL} failed.");
            bool rebootRequired = await Task.Run(() => DriverInstaller.InstallPackage(DevInst, localPath));
            DriverDate = ServerDriverDate;
            Version = ServerDriverVersion;
            DriverState = evDriverState.UpdatedDriver;
            return rebootRequired;
        }
    }
}

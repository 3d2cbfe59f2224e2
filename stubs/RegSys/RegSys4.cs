// Stand-in for the maker's licence client (RegSys4) and its licence server, which always refuses: no licence,
// feature or subscription, every serial refused. The same client carries the device scan (stand-in for the
// Windows device manager, reading devices.xml) and the vendor's servers (answers from the host-data files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Stubs;

namespace Ralbevel.Registration.RegSys4
{
    public class RegSys4 : IDisposable
    {
        public enum ApplicationState
        {
            UNREGISTERED,
            PREACTIVATED,
            FREE_APP_DEMO,
            FREE_DEMO,
            FREE_DEMO_EXPIRED,
            REGISTERED_DEMO,
            REGISTERED_DEMO_EXPIRED,
            FREE_TRIAL,
            FREE_TRIAL_EXPIRED,
            FULL,
            FULL_EXPIRED,
            SUBSCRIPTION,
            SUBSCRIPTION_EXPIRED,
            PRESS,
            PRESS_EXPIRED,
            PURE_FEATURE
        }

        // The answer of the licence server to any serial it refuses.
        private const string Refused = "E_FAIL";

        public static RegSys4 Instance { get; } = new RegSys4();

        public ApplicationState AppState => GetApplicationState();

        public ApplicationState GetApplicationState() => ApplicationState.UNREGISTERED;

        public int? GetRemainingRuntimeDays() => null;

        public DateTime? GetLicenseEndDate() => null;

        public DateTime? GetSubscriptionEndDate() => null;

        public string RegisterSerial(string serial) => Refused;

        public string PreRegisterSerial(string serial, string email) => Refused;

        /// <summary>Exit code of the licence tool: 1, no licence to remove.</summary>
        public int RemoveLicense() => 1;

        public string GetLicenseInfoXML() => "";

        public bool IsFeatureAvailable(string feature) => false;

        public int GetFeatureInfo(string feature) => 0;

        public bool IsFeatureUIDRegistered(string featureName, string featureUID) => false;

        public bool RegisterFeatureUID(string featureName, string featureUID) => false;

        public bool IsNamedLicenseAvailable(string name) => false;

        public int GetNamedFeaturesAvailable(string featureName) => 0;

        public int GetNamedFeaturesTotal(string featureName) => 0;

        public string GetNamedFeatureValues(string featureName, string tagValue) => "";

        public int GetFeatureCountTotal(string feature) => 0;

        public int GetFeatureCountAvailable(string feature) => 0;

        public int DecrementFeatureCount(string feature, int count) => 0;

        public int GetFeatureRunsTotal(string feature) => 0;

        public int GetFeatureRunsAvailable(string feature) => 0;

        public int DecrementFeatureRuns(string feature, int count) => 0;

        public bool IsSubscriptionActive() => false;

        public int GetSubscriptionQuantityAvailable() => 0;

        public int GetSubscriptionQuantityTotal() => 0;

        public bool RegisterSubscriptionQuantity(string number, string name) => false;

        public bool IsSubscriptionQuantityRemovable(string number) => false;

        public bool IsSubscriptionQuantityExisting(string number) => false;

        public string GetSubscriptionQuantityFeatures() => "";

        public string GetSubscriptionQuantityNumbers() => "";

        /// <summary>Display conditions are about licences held; this client holds none, so none is met.</summary>
        public bool EvaluateCondition(string condition) => false;

        public string GetUpdateInfoXML() => ReadHostText("update.xml");

        public string GetNewsXML() => ReadHostText("news.xml");

        public string GetAvailableLicenseInfoXML() => ReadHostText("licenses.xml");

        /// <summary>
        /// The driver server's answer: one drv per device of devices.xml whose hardware ID (DevInst up to the
        /// last '\') has an entry in the catalogue drivers.xml.
        /// </summary>
        public string DriversUpdateInfoXML
        {
            get
            {
                var catalogue = ReadHostElements("drivers.xml");
                var drivers = new XElement("drivers");
                foreach (var device in ReadHostElements("devices.xml"))
                {
                    var devInst = (string)device.Element("DevInst");
                    var hardwareId = devInst.Substring(0, devInst.LastIndexOf('\\'));
                    var entry = catalogue.FirstOrDefault(d => string.Equals((string)d.Element("HardwareID"), hardwareId, StringComparison.OrdinalIgnoreCase));
                    if (entry != null)
                    {
                        drivers.Add(new XElement("drv", new XElement("DI", devInst),
                            new[] { "DATE", "VERSION", "PROVIDER", "MANUFACTURER_URL", "ID", "DID" }.Select(n => new XElement(n, (string)entry.Element(n)))));
                    }
                }
                return new XElement("DriverUpdater", new XElement("getLatestDriverResult", drivers)).ToString();
            }
        }

        public delegate void DriverSearchStartEventHandler(object sender, DriverSearchStartEventArgs e);
        public delegate void DriverSearchProgressEventHandler(object sender, DriverSearchProgressEventArgs e);
        public delegate void DriverSearchDeviceInfoEventHandler(object sender, DriverSearchDeviceInfoEventArgs e);
        public delegate void DriverSearchErrorEventHandler(object sender, DriverSearchErrorEventArgs e);
        public delegate void DriverSearchStopEventHandler(object sender, DriverSearchStopEventArgs e);

        public event DriverSearchStartEventHandler OnDriverSearchStartEvent;
        public event DriverSearchProgressEventHandler OnDriverSearchProgressEvent;
        public event DriverSearchDeviceInfoEventHandler OnDriverSearchDeviceInfoEvent;
        public event DriverSearchErrorEventHandler OnDriverSearchErrorEvent;
        public event DriverSearchStopEventHandler OnDriverSearchStopEvent;

        public class DriverSearchStartEventArgs : EventArgs
        {
            public DriverSearchStartEventArgs(int deviceCount) { DeviceCount = deviceCount; }
            public int DeviceCount { get; }
        }

        public class DriverSearchProgressEventArgs : EventArgs
        {
            public DriverSearchProgressEventArgs(int currentPosition, int endPosition)
            {
                CurrentPosition = currentPosition;
                EndPosition = endPosition;
            }
            public int CurrentPosition { get; }
            public int EndPosition { get; }
            public bool Cancel { get; set; }
        }

        public class DriverSearchDeviceInfoEventArgs : EventArgs
        {
            public DriverSearchDeviceInfoEventArgs(string deviceInfo, int index, int deviceCount)
            {
                DeviceInfo = deviceInfo;
                Index = index;
                DeviceCount = deviceCount;
            }
            public string DeviceInfo { get; }
            public int Index { get; }
            public int DeviceCount { get; }
        }

        public class DriverSearchErrorEventArgs : EventArgs
        {
            public DriverSearchErrorEventArgs(string message) { Message = message; }
            public string Message { get; }
        }

        public class DriverSearchStopEventArgs : EventArgs
        {
        }

        /// <summary>
        /// Scans the devices of devices.xml on a worker thread: Start, per device Progress and DeviceInfo, a
        /// final Progress at the end position, then Stop. A Progress handler that sets Cancel ends the scan
        /// early. The task's result is false when the scan was cancelled or failed.
        /// </summary>
        public Task<bool> GetLocalDriverInfoAsync() => Task.Run(() =>
        {
            var completed = false;
            try
            {
                var devices = ReadHostElements("devices.xml");
                OnDriverSearchStartEvent?.Invoke(this, new DriverSearchStartEventArgs(devices.Count));
                for (var i = 0; i <= devices.Count; i++)
                {
                    var progress = new DriverSearchProgressEventArgs(i, devices.Count);
                    OnDriverSearchProgressEvent?.Invoke(this, progress);
                    if (progress.Cancel)
                        break;
                    if (i == devices.Count)
                        completed = true;
                    else
                        OnDriverSearchDeviceInfoEvent?.Invoke(this, new DriverSearchDeviceInfoEventArgs(devices[i].ToString(), i + 1, devices.Count));
                }
            }
            catch (Exception ex)
            {
                OnDriverSearchErrorEvent?.Invoke(this, new DriverSearchErrorEventArgs(ex.Message));
            }
            OnDriverSearchStopEvent?.Invoke(this, new DriverSearchStopEventArgs());
            return completed;
        });

        /// <summary>The licence client holds no open licence, scan or connection to release.</summary>
        public void Dispose()
        {
        }

        internal static string ReadHostText(string fileName)
        {
            var path = HostData.PathOf(fileName);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        private static List<XElement> ReadHostElements(string fileName)
        {
            var path = HostData.PathOf(fileName);
            return File.Exists(path) ? XDocument.Load(path).Root.Elements().ToList() : new List<XElement>();
        }
    }
}

/*
 * Keeps the driver list, the excluded list and the backup list behind the main driver-update
 * screen, and runs scan, update, backup and restore from UI commands. At construction it loads the
 * three lists from XML files, rebuilds the backup list from the zip files in the backup folder
 * when the counts differ, and subscribes to the driver-search events of the RegSys4 object. A scan
 * collects each reported device into driversTemp; at the stop event it publishes them as Drivers
 * and fills in server dates and states. Updating, backing up and restoring then walk Drivers or
 * Backups, and Save writes all three lists back to XML. A five-second DispatcherTimer checks the
 * schedule settings and offers a scan at most once per scheduled day.
 */
using Ralbevel;
using Ralbevel.ApplicationAssembly;
using Ralbevel.ApplicationUtils;
using Ralbevel.InternetUtils;
using Ralbevel.Localization;
using Ralbevel.Mvvm;
using Ralbevel.Registration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using DriverUpdateHelper;
using DriverUpdater.Models;
using DriverUpdater.Properties;
using DriverUpdater.UserControls;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using System.IO.Compression;
using Ralbevel.Registration.RegSys4;
using DeviceImages;

namespace DriverUpdater.ViewModels
{
    /// <summary>
    /// The NonSerialized fields below hold runtime-only state such as flags, progress values, the
    /// timer and the RegSys4 handle, and are excluded from formatter serialization. The lists are
    /// persisted separately through XmlSerializer in the Save methods.
    /// </summary>
    [System.Serializable]
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Counts drivers whose server date is later than their installed date. For example, a
        /// driver dated 2019-03-01 with a server date of 2020-01-10 counts, while equal dates do
        /// not. Assignments are ignored, so views refresh it only through OutdatedDriversCount
        /// change notifications.
        /// </summary>
        public int OutdatedDriversCount
        {
            get
            {
                if (Drivers == null)
                    return 0;

                return Drivers.Where(driver => driver.ServerDriverDate > driver.DriverDate).Count();
            }
            set
            {
            }
        }

        /// <summary>
        /// Set while a driver search runs; clearing it through the cancel command is what the
        /// progress handler turns into e.Cancel.
        /// </summary>
        [NonSerialized]
        private bool isScanning = false;
        [NonSerialized]
        private bool isUpdating = false;
        [NonSerialized]
        private double scanProgressValue = 0.0;

        /// <summary>
        /// Always reads 0; assigning any value only raises a RefreshView change so that bindings on
        /// it are evaluated again.
        /// </summary>
        public int RefreshView { get { return 0; } set { OnPropertyChanged("RefreshView"); } }

        /// <summary>
        /// Backed by smallUIVisibility, declared further down; a change is raised only when the
        /// value actually differs.
        /// </summary>
        public Visibility SmallUIVisibility
        {
            get
            {
                return smallUIVisibility;
            }
            set
            {
                if (value != smallUIVisibility)
                {
                    smallUIVisibility = value;
                    OnPropertyChanged("SmallUIVisibility");
                }
            }
        }

        /// <summary>
        /// Has no backing field and reads and writes Settings.Default directly. It also decides
        /// whether backup and update-all runs take every driver or only the ticked ones.
        /// </summary>
        public bool BackupAllDrivers
        {
            get
            {
                return Settings.Default.BackupAllDrivers;
            }
            set
            {
                if (value != Settings.Default.BackupAllDrivers)
                {
                    Settings.Default.BackupAllDrivers = value;
                    OnPropertyChanged("BackupAllDrivers");
                }
            }
        }

        /// <summary>
        /// Current scan result shown in the view and written to Drivers.xml; it is replaced as a
        /// whole at the end of each completed scan.
        /// </summary>
        private ObservableCollection<Driver> drivers = new ObservableCollection<Driver>();
        /// <summary>
        /// Drivers the user excluded; the stop handler removes them from each new scan result
        /// before it is published.
        /// </summary>
        private ObservableCollection<Driver> excluded_drivers = new ObservableCollection<Driver>();
        /// <summary>
        /// One entry per zip backup package in the backup folder, written to Backups.xml.
        /// </summary>
        private ObservableCollection<Backup> backups = new ObservableCollection<Backup>();
        /// <summary>
        /// Buffer filled by the device-info handler during a scan; it is cleared at search start
        /// and copied into Drivers at search stop.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<Driver> driversTemp = new ObservableCollection<Driver>();
        /// <summary>
        /// Obtained once when the instance is created; it is the source of the search events as
        /// well as of the update XML and the feature checks.
        /// </summary>
        [NonSerialized]
        private RegSys4 emRegSys = Ralbevel.ApplicationAssembly.SyreFenAssembly.Instance.GetRegSys4();

        /// <summary>
        /// The tick is wired in the constructor, but it only starts after StartTimer is called.
        /// </summary>
        [NonSerialized]
        private DispatcherTimer timer = new DispatcherTimer();

        [NonSerialized]
        private string scanCurrentClassname = "";
        [NonSerialized]
        private string scanCurrentDrivername = "";
        [NonSerialized]
        private string backupCurrentDrivername = "";

        [NonSerialized]
        private System.Windows.Forms.ImageList deviceImageList = new System.Windows.Forms.ImageList();

        /// <summary>
        /// The event subscriptions are skipped when no RegSys4 object is returned, and each load
        /// step below has its own try block, so one bad file does not stop the others from loading.
        /// </summary>
        public MainViewModel()
        {
            // All five handlers marshal their work to the UI thread with Dispatcher.Invoke,
            // because they change observable collections and bound properties.
            if (emRegSys != null)
            {
                emRegSys.OnDriverSearchStartEvent += new Ralbevel.Registration.RegSys4.RegSys4.DriverSearchStartEventHandler(EmRegSys_OnDriverSearchStartEvent);
                emRegSys.OnDriverSearchProgressEvent += new Ralbevel.Registration.RegSys4.RegSys4.DriverSearchProgressEventHandler(EmRegSys_OnDriverSearchProgressEvent);
                emRegSys.OnDriverSearchDeviceInfoEvent += new Ralbevel.Registration.RegSys4.RegSys4.DriverSearchDeviceInfoEventHandler(EmRegSys_OnDriverSearchDeviceInfoEvent);
                emRegSys.OnDriverSearchErrorEvent += new Ralbevel.Registration.RegSys4.RegSys4.DriverSearchErrorEventHandler(EmRegSys_OnDriverSearchErrorEvent);
                emRegSys.OnDriverSearchStopEvent += new Ralbevel.Registration.RegSys4.RegSys4.DriverSearchStopEventHandler(EmRegSys_OnDriverSearchStopEvent);
            }

            // Drivers and the device class images share one try block. Any exception, such as a
            // ClassGuid that is not a valid Guid, silently skips everything after it in this block.
            try
            {
                // The file is read only if it exists; otherwise Drivers keeps the empty collection
                // from the field initializer.
                string strXMLFileName = Path.Combine(AppHelper.Instance.CommonApplicationDataPath, "Drivers.xml");
                if (File.Exists(strXMLFileName))
                {
                    using (StreamReader GetXml = new StreamReader(Path.Combine(AppHelper.Instance.CommonApplicationDataPath, "Drivers.xml")))
                    {
                        // The result is cast with "as", so any content that does not deserialize
                        // to the collection type leaves Drivers null.
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Driver>));
                        Drivers = serializer.Deserialize(GetXml) as ObservableCollection<Driver>;
                    }
                }

                // update all drive images
                foreach (var driver in Drivers)
                    driver.Image = DeviceImages.DeviceImages.Instance.GetClassImage(new Guid(driver.ClassGuid));
            }
            catch (Exception)
            {
            }

            try
            {
                // initial exclude drivers
                string strXMLFileName = Path.Combine(AppHelper.Instance.CommonApplicationDataPath, "ExcludedDrivers.xml");
                if (File.Exists(strXMLFileName))
                {
                    using (StreamReader strmRdr = new StreamReader(strXMLFileName))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Driver>));
                        // Replaces the initial empty collection through the property setter, which
                        // raises ExcludedDrivers.
                        ExcludedDrivers = serializer.Deserialize(strmRdr) as ObservableCollection<Driver>;
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // initial backups
                string strXMLFileName = Path.Combine(AppHelper.Instance.CommonApplicationDataPath, "Backups.xml");
                if (File.Exists(strXMLFileName))
                {
                    using (StreamReader GetXml = new StreamReader(Path.Combine(AppHelper.Instance.CommonApplicationDataPath, "Backups.xml")))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Backup>));
                        // Backups.xml only seeds the list; the block below checks it against the
                        // zip files actually present.
                        Backups = serializer.Deserialize(GetXml) as ObservableCollection<Backup>;
                    }
                }


                // sync backup files and list
                if (string.IsNullOrWhiteSpace(Settings.Default.DriversBackupFolder))
                {
                    // When no folder is configured yet, a "Backups" folder under the common
                    // program data area is stored in the settings, so the backup and update
                    // commands later find a path.
                    Settings.Default.DriversBackupFolder = AppHelper.Instance.GetCommonProgramDataFolder("Backups", true);
                }

                if (Directory.Exists(Settings.Default.DriversBackupFolder))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(Settings.Default.DriversBackupFolder);
                    FileInfo[] fileInfos = dirInfo.GetFiles("*.zip", SearchOption.TopDirectoryOnly);

                    // Only the count is compared. For example, 4 zip files against 3 list entries
                    // triggers a full rebuild from the zips, while 3 against 3 keeps the XML list
                    // even if the names differ.
                    var dwBackupCount = fileInfos.LongCount();
                    if (Backups.LongCount() != dwBackupCount)
                    {
                        Backups.Clear();

                        // Each package carries its driver description as an XML entry serialized
                        // from Driver, which is read back with this serializer.
                        XmlSerializer serializer = new XmlSerializer(typeof(Driver));

                        DirectoryInfo d = new DirectoryInfo(Settings.Default.DriversBackupFolder);
                        foreach (var file in d.GetFiles("*.zip", SearchOption.TopDirectoryOnly))
                        {
                            try
                            {
                                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(file.FullName))
                                {
                                    // Picks the archive entries whose file name equals
                                    // DriverInstaller.GetDriverInfoFilename(); only the first
                                    // match is read.
                                    var driverList = from e in archive.Entries
                                                     where e.Name == DriverInstaller.GetDriverInfoFilename()
                                                     select e;

                                    // A zip without that entry is skipped and neither listed nor
                                    // deleted.
                                    if (driverList.Any())
                                    {
                                        using (var entryStream = driverList.First().Open())
                                        {
                                            using (StreamReader GetXml = new StreamReader(entryStream))
                                            {
                                                var driver = serializer.Deserialize(GetXml) as Driver;

                                                // add entry because it might be lost
                                                Backups.Add(new Backup()
                                                {
                                                    BackupDateTaken = file.CreationTimeUtc,
                                                    BackupFilename = file.FullName,
                                                    DriverInfFilename = driver.DriverInfFilename,
                                                    DriverInfSection = driver.DriverSectionName,
                                                    Name = driver.Name,
                                                    Date = driver.DriverDate,
                                                    DriverVersion = driver.Version,
                                                    DevInst = driver.DevInst,
                                                    ClassGuid = driver.ClassGuid,
                                                    SelectedForRestore = false,
                                                });

                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception w)
                            {
                                // Any failure to open or read a package, such as a damaged zip, is
                                // logged and the file is deleted before the next file is
                                // processed.
                                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5005, $"Removing invalid Backup {file.FullName}. Error: {w.Message}");
                                File.Delete(file.FullName);
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error here ends the sync, leaving Backups with whatever was added before the
                // failure.
                Trace.TraceError(e.Message);
            }

            // update "OutdatedDriversCount" when list is changing
            Drivers.CollectionChanged += (s, e) =>
            {
                // This handler is attached to the collection held by Drivers at this moment; a
                // collection assigned later relies on the Drivers setter, which raises
                // OutdatedDriversCount itself.
                OnPropertyChanged("OutdatedDriversCount");
            };

            // These tokens must match the strings the senders use exactly, including the spelling
            // "ExludeDriver".
            Messenger.Instance.Register<Driver>(this, "ExludeDriver", p => ExludeDriver(p));
            Messenger.Instance.Register<Driver>(this, "OutdatedDriversCount", p => OnPropertyChanged("OutdatedDriversCount"));
            Messenger.Instance.Register<Backup>(this, "REMOVE_BACKUP", p => DeleteBackupPackage(p));
            // Sent by the update-all command after the user confirms the reboot prompt.
            Messenger.Instance.Register<MainViewModel>(this, "REBOOT", p =>
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 5020, $"Reboot was triggerd after installing drivers");
                System.Diagnostics.ProcessStartInfo Info = new System.Diagnostics.ProcessStartInfo
                {
                    Arguments = "/C ping 127.0.0.1 -n 2 && shutdown.exe -r -t 5",
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe"
                };
                System.Diagnostics.Process.Start(Info);
                // The application shuts down right after launching the command, without waiting
                // for it to finish.
                System.Windows.Application.Current.Shutdown();
            });

            // Lets other views switch the shared busy state, which also drives IsBusy through the
            // IsUpdating setter.
            Messenger.Instance.Register<MainViewModel>(this, "StartUpdating", p => IsUpdating = true);
            Messenger.Instance.Register<MainViewModel>(this, "StopUpdating", p => IsUpdating = false);

            // A tick every 5 seconds; OnTimer decides from the settings whether a scan is due.
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Tick += OnTimer;
        }


        // timer to start scan automatic
        public void StartTimer()
        {
            // Must be called for scheduled scans to happen; the constructor only configures the
            // timer.
            timer.Start();
        }
        /// <summary>
        /// Runs on the UI thread because DispatcherTimer ticks there. It builds today's start time
        /// from RunSchedulerStartTime when the schedule type names today, and prompts once that
        /// time has passed and the last run is older.
        /// </summary>
        private void OnTimer(Object state, EventArgs e)
        {
            if (IsScanning)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, App.GetLine(559), $"Timer doesn't start because scan is in progress already.");
                return;
            }

            // Local time, compared below with the stored LastSchedulerRun.
            DateTime dtNow = DateTime.Now;
            // The default is DateTime.MaxValue, which never passes the "now is past the start" test
            // below, so a day that the schedule doesn't name never prompts.
            DateTime dtStartDate = DateTime.MaxValue;
            // Type 2 is daily, 3 is weekly by weekday flags and 4 is monthly by day numbers; 0
            // returns at once. Any other value keeps MaxValue, so it never prompts.
            switch (Settings.Default.SchedulerType)
            {
                case 2: // start daily
                    // Today at the configured hour, minute and second.
                    dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                    break;

                case 3: // start weekly
                    // Only the flag for the current weekday matters; an unticked day keeps
                    // MaxValue.
                    switch (dtNow.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            if (Settings.Default.RunSchedulerOnSunday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Monday:
                            if (Settings.Default.RunSchedulerOnMonday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Tuesday:
                            if (Settings.Default.RunSchedulerOnTuesday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Wednesday:
                            if (Settings.Default.RunSchedulerOnWednesday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Thursday:
                            if (Settings.Default.RunSchedulerOnThursday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Friday:
                            if (Settings.Default.RunSchedulerOnFriday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                        case DayOfWeek.Saturday:
                            if (Settings.Default.RunSchedulerOnSaturday)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                            break;
                    }
                    break;

                case 4: // start monthly
                    // A value containing a comma is treated as a list of day numbers, and a value
                    // without one as a single day.
                    if (Settings.Default.RunSchedulerOnMonthDays.Any(p => p == ','))
                    {
                        // Each entry goes through int.Parse. For example, "1,15" matches on the
                        // 1st and on the 15th of the month.
                        if (Settings.Default.RunSchedulerOnMonthDays.Split(',').Any(day => int.Parse(day) == dtNow.Day))
                        {
                            dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                        }
                    }
                    else
                    {
                        int nDay = 0;
                        // A single value that fails to parse keeps the default start, so the schedule never triggers.
                        if(int.TryParse(Settings.Default.RunSchedulerOnMonthDays, out nDay))
                        {
                            if (dtNow.Day == nDay)
                            {
                                dtStartDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, Settings.Default.RunSchedulerStartTime.Hours, Settings.Default.RunSchedulerStartTime.Minutes, Settings.Default.RunSchedulerStartTime.Seconds);
                            }
                        }
                    }
                    break;
                // Type 0 leaves the method before the time check, so no prompt and no change to
                // LastSchedulerRun.
                case 0:
                    return;
            }

            // start UpdateCheck only once a day
            if (dtStartDate > Settings.Default.LastSchedulerRun && dtNow >= dtStartDate)
            {
                // Storing the tick time blocks repeats. With a start at 09:00 and a last run
                // yesterday, the tick at 09:00:04 prompts and stores 09:00:04; at the next tick,
                // today 09:00 is not later than 09:00:04, so there is no second prompt until
                // tomorrow.
                Settings.Default.LastSchedulerRun = dtNow;
                // The scan starts only if the user answers Yes; the last run is stored before
                // asking, so a No also counts as today's run.
                UserControls.MessageBox.ShowMessageBoxAndRunAction(TranslationManager.Instance.GetString("IDS_MSG_Q0_START_SCAN"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, () =>
                {
                    ExecuteScanDriversCommand(null);
                });
            }
        }

        /// <summary>
        /// Reached through the "ExludeDriver" message. It moves the driver from the shown list to
        /// the excluded list, and both lists keep their change events.
        /// </summary>
        private void ExludeDriver(Driver p)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, $"Executing ExludeDriver {p.Name}");
            excluded_drivers.Add(p);
            drivers.Remove(p);
            // refresh outdated count
            OnPropertyChanged("OutdatedDriversCount");
        }

        /// <summary>
        /// Reached through the "REMOVE_BACKUP" message. A failed file delete is logged, and the
        /// entry is still removed from the list.
        /// </summary>
        private void DeleteBackupPackage(Backup p)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, $"Executing DeleteBackupPackage {p.Name}");
            try
            {
                File.Delete(p.BackupFilename);
            }
            catch (Exception e)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5002, e.Message);
            }

            // Removal relies on the equality that ObservableCollection.Remove uses for Backup.
            Backups.Remove(p);
        }

        // ScanDrivers
        private ICommand scanDriversCommand;
        /// <summary>
        /// The command is created once on first read and then reused. It is enabled only while
        /// neither a scan nor a backup runs.
        /// </summary>
        public ICommand ScanDriversCommand
        {
            get
            {
                if (scanDriversCommand == null)
                {
                    scanDriversCommand = new RelayCommand(ExecuteScanDriversCommand, CanExecuteCommand);
                }
                return scanDriversCommand;
            }
        }

        /// <summary>
        /// Brings the main view to front when a main window exists, then starts the asynchronous
        /// search. Results come back only through the RegSys4 events handled further down.
        /// </summary>
        private void ExecuteScanDriversCommand(object parameter)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Executing ScanDrivers");

            var mainWindow = MainWindow.getInstance(false);
            if (mainWindow != null)
            {
                MainWindowViewModel vm = ((ViewModelLocator)mainWindow.DataContext).MainWindowViewModel;
                if (vm != null)
                    vm.ShowView("MainView");
            }
            emRegSys.GetLocalDriverInfoAsync();
        }
        private ICommand cancelScanDriversCommand;
        public ICommand CancelScanDriversCommand
        {
            get
            {
                if (cancelScanDriversCommand == null)
                {
                    cancelScanDriversCommand = new RelayCommand(ExecuteCancelScanDriversCommand, CanCancelScanDriversExecuteCommand);
                }
                return cancelScanDriversCommand;
            }
        }
        /// <summary>
        /// Only clears the flag. The next progress event sets e.Cancel, and the stop handler then
        /// skips publishing the partial result.
        /// </summary>
        private void ExecuteCancelScanDriversCommand(object parameter)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Cancel ScanDrivers");
            IsScanning = false;
        }

        private ICommand cancelBackupDriversCommand;
        /// <summary>
        /// Enabled only while a backup runs; its action clears IsBackupInProgress, which the backup
        /// loop checks before each driver.
        /// </summary>
        public ICommand CancelBackupDriversCommand
        {
            get
            {
                if (cancelBackupDriversCommand == null)
                {
                    cancelBackupDriversCommand = new RelayCommand(ExecuteCancelBackupDriversCommand, CanCancelBackupDriversExecuteCommand);
                }
                return cancelBackupDriversCommand;
            }
        }
        private ICommand updateAllDriversCommand;
        /// <summary>
        /// Async command sharing the scan/backup guard. The method first checks the UpdateDriver
        /// feature, backs up each outdated driver and then installs its update.
        /// </summary>
        public ICommand UpdateAllDriversCommand
        {
            get
            {
                if (updateAllDriversCommand == null)
                {
                    updateAllDriversCommand = new AsyncRelayCommand(ExecuteUpdateAllDriversCommandAsync, CanExecuteCommand);
                }
                return updateAllDriversCommand;
            }
        }

        /// <summary>
        /// Drivers whose state value is greater than UpdatedDriver are processed, one at a time in
        /// list order. Each is backed up first, and it is updated only if the backup returned 0 or
        /// less.
        /// </summary>
        private async Task ExecuteUpdateAllDriversCommandAsync(object parameter)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Executing UpdateAllDrivers");

            // Without the feature the user is sent to the BuyView and nothing is changed.
            if (!emRegSys.IsFeatureAvailable("UpdateDriver"))
            {
                var mainWindow = MainWindow.getInstance(false);
                if (mainWindow != null)
                {
                    MainWindowViewModel vm = ((ViewModelLocator)mainWindow.DataContext).MainWindowViewModel;
                    if (vm != null)
                        vm.ShowView("BuyView");
                }
                return;
            }

            int nUpdatesAvailable = Drivers.Where(p => p.DriverState > Driver.evDriverState.UpdatedDriver).Count();

            int nUpdatesSuccessful = 0;
            int nUpdatesFailed = 0;
            bool bRebootRequired = false;

            // mark all outdated drivers for update
            foreach (Driver driver1 in Drivers)
            {
                // Marks the drivers about to be processed so the view can show them; every Action
                // is reset to Undefined at the end.
                if (driver1.DriverState > Driver.evDriverState.UpdatedDriver)
                    driver1.Action = Driver.evDriverAction.Update;
            }

            // set state of application to "Updating"
            IsUpdating = true;

            // backup drivers
            foreach (Driver driver in Drivers)
            {
                // The same state test as above, so the set of drivers marked and the set processed
                // match.
                if (driver.DriverState > Driver.evDriverState.UpdatedDriver)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, App.GetLine(829), $"Installing driver {driver.Name} (ID:{driver.DriverID})");
                    driver.IsUpdating = true;
                    // Waits until the network reports available, polling every 300 ms without
                    // blocking the UI.
                    while (!NetworkStatus.IsAvailable) { await Task.Delay(300); }
                    try
                    {
                        // Per the backup command, 0 means a new package was made and -1 means one
                        // already existed; both let the update go ahead, while a positive result
                        // counts as a failure with no update.
                        int nRet = await driver.BackupDriver(Settings.Default.DriversBackupFolder, false);
                        if (nRet <= 0)
                        {
                            // UpdateDriver reports whether a restart is needed; the OR keeps true
                            // once any driver needed one.
                            bRebootRequired |= await driver.UpdateDriver();
                            ++nUpdatesSuccessful;
                        }
                        else
                            ++nUpdatesFailed;
                    }

                    catch (Exception e)
                    {
                        AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5005, $"Installing failed: {e.Message}");
                        ++nUpdatesFailed;
                    }
                    finally
                    {
                        // Runs after success, failure or exception, so no driver stays shown as
                        // updating.
                        driver.IsUpdating = false;
                    }
                }
            }

            // States may have changed during the updates, so the count binding is refreshed.
            OnPropertyChanged("OutdatedDriversCount");
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, App.GetLine(878), $"UpdateAll result: successfull = {nUpdatesSuccessful} | failed = {nUpdatesFailed}");

            StringBuilder strngBilderInfo = new StringBuilder();

            // Builds the result text from localized format strings, with a line break between the
            // success and failure parts only when both are present.
            if (nUpdatesSuccessful > 0)
            {
                strngBilderInfo.AppendFormat(TranslationManager.Instance.GetString("IDS_MSG_T1_DRIVERS_UPDATED_SUCCESSFULLY"), nUpdatesSuccessful);
            }
            if (nUpdatesFailed > 0)
            {
                if (strngBilderInfo.Length > 0) strngBilderInfo.AppendFormat("\r\n");
                strngBilderInfo.AppendFormat(TranslationManager.Instance.GetString("IDS_MSG_T1_DRIVERS_UPDATED_FAILED"), nUpdatesFailed);
            }

            // no reboot required
            if (bRebootRequired == false)
            {
                // When there were no updates and no failures the string is empty and no box is
                // shown.
                string info = strngBilderInfo.ToString();
                if (info.Length > 0)
                {
                    UserControls.MessageBox.Show(info, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                // With a reboot pending, the reboot notice and question are appended and Yes sends
                // "REBOOT", which the constructor handles.
                strngBilderInfo.Append("\r\n");
                strngBilderInfo.Append(TranslationManager.Instance.GetString("IDS_MSG_T0_REBOOT_REQUIRED"));
                strngBilderInfo.Append("\r\n");
                strngBilderInfo.Append(TranslationManager.Instance.GetString("IDS_MSG_Q0_REBOOT"));

                UserControls.MessageBox.ShowMessageBoxAndRunAction(strngBilderInfo.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, () =>
                {
                    Messenger.Instance.Send(this, "REBOOT");
                });
            }
            // Cleared only after the message box call has returned.
            IsUpdating = false;

            foreach (Driver driver1 in Drivers)
            {
                driver1.Action = Driver.evDriverAction.Undefined;
            }
        }

        private ICommand searchForDriverUpdatesCommand;

        public ICommand SearchForDriverUpdatesCommand
        {
            get
            {
                if (searchForDriverUpdatesCommand == null)
                {
                    searchForDriverUpdatesCommand = new RelayCommand(ExecuteSearchForDriverUpdatesCommand, CanExecuteCommand);
                }
                return searchForDriverUpdatesCommand;
            }
        }

        /// <summary>
        /// Reads the server answer from emRegSys.DriversUpdateInfoXML and copies each result into
        /// the Drivers entry with the same DevInst. Each matched driver gets a server date, a state
        /// by age gap and the optional server fields. It ends by clearing the scan text and
        /// refreshing the outdated count.
        /// </summary>
        private void ExecuteSearchForDriverUpdatesCommand(object parameter)
        {
            string strXml = string.Empty;

            try
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Start, 5003, "ExecuteSearchForDriverUpdatesCommand");
                // A failure reading the property leaves strXml empty, so the parsing block is
                // skipped.
                strXml = emRegSys.DriversUpdateInfoXML;
            }
            catch (Exception e1)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5101, $"{e1.Message}");
            }

            if (!string.IsNullOrWhiteSpace(strXml))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops LoadXml from fetching any external DTD or entity
                // referenced in the server text.
                xmlDoc.XmlResolver = null;
                try
                {
                    xmlDoc.LoadXml(strXml);
                }
                catch (Exception e2)
                {
                    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5102, $"{e2.Message}");
                }

                XmlNode root = xmlDoc.DocumentElement;
                // Absolute path from the document root; each drv node describes one driver by its
                // DI value.
                XmlNodeList driverNodes = root.SelectNodes("/DriverUpdater/getLatestDriverResult/drivers/drv");

                foreach (XmlNode node in driverNodes)
                {
                    string sDriverInstance = node["DI"].InnerText;
                    string sDriverUploadDate = node["DATE"].InnerText;

                    // Nodes with an empty DI are skipped.
                    if (!string.IsNullOrWhiteSpace(sDriverInstance))
                    {
                        try
                        {
                            // First throws InvalidOperationException when no driver has this
                            // DevInst; the catch below logs it under 5103 and moves on.
                            Driver driver = drivers.First(p => p.DevInst == sDriverInstance);
                            driver.ServerDriverDate = DateTime.Parse(sDriverUploadDate);
                            // The gap in whole days is checked against the three thresholds from
                            // the largest down, each with a strict "greater than". With thresholds
                            // of, say, 365, 180 and 30, a 200-day gap gives
                            // SignificantlyOutdatedDriver and exactly 30 days gives UpdatedDriver.
                            TimeSpan tdiffOutdated = driver.ServerDriverDate - driver.DriverDate;
                            if (tdiffOutdated.Days > Settings.Default.ThresholdDriverHeavyOutdated)
                            {
                                driver.DriverState = Driver.evDriverState.CriticalOutdatedDriver;
                            }
                            else if (tdiffOutdated.Days > Settings.Default.ThresholdDriverOutdated)
                            {
                                driver.DriverState = Driver.evDriverState.SignificantlyOutdatedDriver;
                            }
                            else if (tdiffOutdated.Days > Settings.Default.ThresholdDriverSlightlyOutdated)
                            {
                                driver.DriverState = Driver.evDriverState.SlightlyOutdatedDriver;
                            }
                            else
                            {
                                driver.DriverState = Driver.evDriverState.UpdatedDriver;
                            }
                            // The optional fields are copied only when non-blank, so earlier
                            // values stay. A missing element throws on InnerText and is logged
                            // under 5104, keeping whatever was set before it.
                            string sValue = node["VERSION"].InnerText;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                driver.ServerDriverVersion = sValue;
                            }
                            sValue = node["PROVIDER"].InnerText;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                driver.ServerDriverProvider = sValue;
                            }
                            sValue = node["MANUFACTURER_URL"].InnerText;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                driver.ServerDriverManufacturerDownloadURL = sValue;
                            }
                            sValue = node["ID"].InnerText;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                driver.DriverPackageID = sValue;
                            }
                            sValue = node["DID"].InnerText;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                driver.DriverID = sValue;
                            }
                        }
                        catch (InvalidOperationException e3)
                        {
                            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5103, $"{e3.Message}");
                            continue;
                        }
                        catch (Exception e4)
                        {
                            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5104, $"{e4.Message}");
                            continue;
                        }
                    }
                }
            }

            // Clears the "checking drivers on server" text set by the progress and stop handlers.
            ScanCurrentDrivername = "";

            OnPropertyChanged("OutdatedDriversCount");
        }
        [NonSerialized]
        private Visibility smallUIVisibility;

        private bool CanAlwaysExecuteCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Shared guard for scan, update-all and search: off while a scan or a backup runs.
        /// IsUpdating is not part of it.
        /// </summary>
        private bool CanExecuteCommand(object parameter)
        {
            return !IsScanning && !IsBackupInProgress;
        }

        /// <summary>
        /// The cancel-scan command is only enabled during a scan.
        /// </summary>
        private bool CanCancelScanDriversExecuteCommand(object parameter)
        {
            return IsScanning;
        }

        private bool CanCancelBackupDriversExecuteCommand(object parameter)
        {
            return IsBackupInProgress;
        }

        /// <summary>
        /// Only clears the flag; the running loop notices it before the next driver and ends with
        /// the canceled message.
        /// </summary>
        private void ExecuteCancelBackupDriversCommand(object parameter)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Cancel BackupDrivers");
            IsBackupInProgress = false;
        }


        // BackupDrivers
        private ICommand backupDriversCommand;
        public ICommand BackupDriversCommand
        {
            get
            {
                if (backupDriversCommand == null)
                {
                    // Unlike the other commands, backup uses its own guard based on the selection.
                    backupDriversCommand = new AsyncRelayCommand(ExecuteBackupDriversCommandAsync, CanExecuteBackupDriversCommand);
                }
                return backupDriversCommand;
            }
        }

        /// <summary>
        /// With BackupAllDrivers off, at least one driver must be ticked; with it on, the command
        /// is always enabled, even during a running backup.
        /// </summary>
        private bool CanExecuteBackupDriversCommand(object parameter)
        {
            if (!Settings.Default.BackupAllDrivers)
                return drivers.Where(d => d.SelectedForBackup.Equals(true)).Any();

            return true;
        }

        /// <summary>
        /// Backs up either all drivers or the ticked ones, one at a time. It records each new
        /// package in Backups and reports created, existing and failed counts in one message.
        /// Cancellation, an unexpected error and success all leave through finally, which clears
        /// the flag and refreshes Backups.
        /// </summary>
        private async Task ExecuteBackupDriversCommandAsync(object parameter)
        {
            int count = 0;
            int alreadyBackuped = 0;
            try
            {
                IsBackupInProgress = true;
                // count how many drivers have SelectedForBackup flag is true

                int nBackupCount = 0;
                if (Settings.Default.BackupAllDrivers)
                {
                    // DriverCount becomes the progress maximum. For example, 5 ticked drivers out
                    // of 40 gives 5, and BackupProgressValue then steps from 1 to 5.
                    nBackupCount = Drivers.Count;
                }
                else
                {
                    nBackupCount = Drivers.Where(p => p.SelectedForBackup).Count();
                }

                DriverCount = nBackupCount;

                int nCurrentIndex = 0;
                int nBackupErrors = 0;
                int res = 0;
                foreach (Driver driver in Drivers)
                {
                    // Checked before each driver, so a driver whose backup has already started
                    // still finishes before the cancel takes effect.
                    if (!IsBackupInProgress)
                        throw new OperationCanceledException();
                    
                    if (Settings.Default.BackupAllDrivers || driver.SelectedForBackup)
                    {
                        BackupCurrentDrivername = $"{driver.Manufacturer} / {driver.Name}";

                        // Pre-increment, so the first driver shows progress 1 rather than 0.
                        BackupProgressValue = ++nCurrentIndex;

                        try
                        {
                            // 0 is a new package, -1 means it already existed, and any other value
                            // is a failure.
                            res = await driver.BackupDriver(Settings.Default.DriversBackupFolder, false);
                            if (res == 0)
                            {
                                ++count;

                                // The stored file name is the full path of the sanitized
                                // "Manufacturer_Name_Version.zip", as in the constructor's rebuild.
                                Backups.Add(new Backup()
                                {
                                    BackupDateTaken = DateTime.Now,
                                    BackupFilename = Path.Combine(Settings.Default.DriversBackupFolder, AppHelper.Instance.RemoveInvalidFileNameChars($"{driver.Manufacturer}_{driver.Name}_{driver.Version}.zip")),
                                    DriverInfFilename = driver.DriverInfFilename,
                                    DriverInfSection = driver.DriverSectionName,
                                    Name = driver.Name,
                                    Date = driver.DriverDate,
                                    DriverVersion = driver.Version,
                                    DevInst = driver.DevInst,
                                    ClassGuid = driver.ClassGuid,
                                    SelectedForRestore = false,
                                });
                            }
                            else if (res == -1)
                            {
                                // Existing packages are only counted; no second Backups entry is
                                // added for them.
                                ++alreadyBackuped;
                            }
                            else
                            {
                                // Any other result counts as a failure and leaves the driver
                                // ticked, so it is included again in a selective run.
                                driver.SelectedForBackup = true;
                                ++nBackupErrors;
                            }
                        }
                        catch (Exception e)
                        {
                            // The log names the package file and the INF file and section, which
                            // helps match it to the zip in the folder.
                            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 1301, $"failed to backup driver '{AppHelper.Instance.RemoveInvalidFileNameChars($"{driver.Manufacturer}_{driver.Name}_{driver.Version}.zip")}', Inf {driver.DriverInfFilename}/{driver.DriverSectionName} with error: {e.Message}");
                            ++nBackupErrors;
                        }
                    }
                }

                // The created count is always shown; the existing and failed lines are added only
                // when non-zero, with a singular text for exactly 1.
                string backupMsg = string.Format(TranslationManager.Instance.GetString("IDS_MSG_T1_CREATED_NUM_BACKUPS"), count);
                if (alreadyBackuped > 0)
                {
                    backupMsg += "\r\n";
                    if (alreadyBackuped == 1)
                        backupMsg += TranslationManager.Instance.GetString("IDS_MSG_T0_ALREADY_CREATED_BACKUP");
                    else
                        backupMsg += string.Format(TranslationManager.Instance.GetString("IDS_MSG_T1_ALREADY_CREATED_NUM_BACKUPS"), alreadyBackuped);
                }
                if (nBackupErrors > 0)
                {
                    backupMsg += "\r\n";
                    if (nBackupErrors == 1)
                        backupMsg += TranslationManager.Instance.GetString("IDS_MSG_T0_CREATE_BACKUP_FAILED");
                    else
                        backupMsg += string.Format(TranslationManager.Instance.GetString("IDS_MSG_T1_CREATE_BACKUP_FAILED"), nBackupErrors);
                }

                UserControls.MessageBox.Show(backupMsg, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (OperationCanceledException e1)
            {
                // Shown for a cancel from the loop; the packages created before it stay in
                // Backups.
                UserControls.MessageBox.Show(TranslationManager.Instance.GetString("IDS_MSG_T0_BACKUP_CANCELED"), MessageBoxButton.OK, MessageBoxImage.Warning);
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 5105, $"{e1.Message}");
            }
            catch (Exception e2)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5106, $"{e2.Message}");
            }
            finally
            {
                // Runs in every case, so the commands guarded by IsBackupInProgress are enabled
                // again.
                IsBackupInProgress = false;
                OnPropertyChanged("Backups");
            }
        }


        // RestoreDrivers
        private ICommand restoreDriversCommand;
        public ICommand RestoreDriversCommand
        {
            get
            {
                if (restoreDriversCommand == null)
                {
                    restoreDriversCommand = new AsyncRelayCommand(ExecuteRestoreDriversCommandAsync, CanExecuteRestoreDriversCommand);
                }
                return restoreDriversCommand;
            }
        }

        /// <summary>
        /// Enabled as soon as any backup is ticked for restore.
        /// </summary>
        private bool CanExecuteRestoreDriversCommand(object parameter)
        {
            return backups.Where(d => d.SelectedForRestore.Equals(true)).Any();
        }

        /// <summary>
        /// Restores each ticked backup in list order, one at a time. Each install runs via
        /// Task.Run, so the UI stays responsive, and the awaits resume before the next one starts.
        /// The final message states how many succeeded.
        /// </summary>
        private async Task ExecuteRestoreDriversCommandAsync(object parameter)
        {
            int count = 0;
            foreach (Backup backup in Backups)
            {
                if (backup.SelectedForRestore)
                {
                    // Each restore step runs on a thread-pool thread, installs the backup and
                    // clears SelectedForRestore. A result of 0 or more counts as restored.
                    int res = await Task.Run(() =>
                    {
                        DateTime tstart = DateTime.Now;
                        try
                        {
                            DriverInstaller.InstallPackage(backup.DevInst, backup.BackupFilename);
                            backup.SelectedForRestore = false;
                            return 0;
                        }
                        catch (Exception)
                        {
                            return -1;
                        }
                    });

                    // A failed install returns -1 and keeps its tick, so only successes are
                    // counted and failures stay selected for another try.
                    if (res >= 0)
                        ++count;
                }
            }
            // The count message is shown even when nothing was restored.
            UserControls.MessageBox.Show(string.Format(TranslationManager.Instance.GetString("IDS_MSG_T1_RESTORED_NUM_BACKUPS"), count), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            OnPropertyChanged("Backups");
        }

        // FinalizationSaves work if don't close with X
        ~MainViewModel()
        {
            // Runs whenever the garbage collector finalizes the instance, writing the three XML
            // files at that point.
            Save();
        }

        /// <summary>
        /// Writes the three files in turn; each writer catches and logs its own error, so one
        /// failure does not stop the others.
        /// </summary>
        public void Save()
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5509, $"Saving current status.");

            SaveDriversXML();
            SaveExcludedDriversXML();
            SaveBackupsXML();
        }

        private void SaveDriversXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Driver>));
                // StreamWriter replaces any existing Drivers.xml in the folder returned by
                // GetCommonProgramDataFolder(null, true).
                using (StreamWriter WriteXml = new StreamWriter(Path.Combine(AppHelper.Instance.GetCommonProgramDataFolder(null, true), "Drivers.xml")))
                {
                    serializer.Serialize(WriteXml, drivers);
                }
            }
            catch (Exception e)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5110, $"Error saving Drivers.xml: {e.Message}");
            }
        }

        private void SaveExcludedDriversXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Driver>));
                using (StreamWriter WriteXml = new StreamWriter(Path.Combine(AppHelper.Instance.GetCommonProgramDataFolder(null, true), "ExcludedDrivers.xml")))
                {
                    serializer.Serialize(WriteXml, excluded_drivers);
                }
            }
            catch (Exception e)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5111, $"Error saving ExcludedDrivers.xml: {e.Message}");
            }
        }

        private void SaveBackupsXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Backup>));
                using (StreamWriter WriteXml = new StreamWriter(Path.Combine(AppHelper.Instance.GetCommonProgramDataFolder(null, true), "Backups.xml")))
                {
                    serializer.Serialize(WriteXml, Backups);
                }
            }
            catch (Exception e)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 5112, $"Error saving Backups.xml: {e.Message}");
            }
        }
        /// <summary>
        /// Raised during the search. Invoke blocks the raising thread until the UI thread has
        /// applied the update, so e.Cancel is set before the handler returns.
        /// </summary>
        private void EmRegSys_OnDriverSearchProgressEvent(object sender, RegSys4.DriverSearchProgressEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                // Positions are copied as doubles for the progress bar, and DeviceCount becomes
                // its maximum.
                ScanProgressValue = e.CurrentPosition;
                DeviceCount = e.EndPosition;
                // When the last position is reached, for example 120 of 120, the class text is
                // cleared and the server-check text is shown while the stop event is pending.
                if (ScanProgressValue == DeviceCount)
                {
                    ScanCurrentClassname = "";
                    ScanCurrentDrivername = TranslationManager.Instance.GetString("IDS_TXT_T0_CHECKING_DRIVERS_ON_SERVER");
                }
                // This is where the cancel command's cleared flag reaches the search, through
                // e.Cancel.
                if (!IsScanning)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception)
            {
            }
        });
        }

        /// <summary>
        /// Starts a new result set: the flag goes on, the buffer from any earlier scan is emptied
        /// and the expected device count is set.
        /// </summary>
        private void EmRegSys_OnDriverSearchStartEvent(object sender, RegSys4.DriverSearchStartEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                IsScanning = true;
                driversTemp.Clear();
                DeviceCount = e.DeviceCount;
            }
            catch (Exception)
            {
            }
        });
        }

        /// <summary>
        /// Each event carries one device as XML. The same text is deserialized twice, once as
        /// Device and once as Driver, and the Driver becomes the device's ActiveDriver.
        /// </summary>
        private void EmRegSys_OnDriverSearchDeviceInfoEvent(object sender, RegSys4.DriverSearchDeviceInfoEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                // Blank device info is ignored, though the trace line at the end of the lambda is
                // then skipped as well.
                if (string.IsNullOrWhiteSpace(e.DeviceInfo))
                    return;

                XmlSerializer serializer = new XmlSerializer(typeof(Device));
                var device = serializer.Deserialize(new StringReader(e.DeviceInfo)) as Device;
                if (device != null)
                {
                    XmlSerializer serializerDriver = new XmlSerializer(typeof(Driver));
                    // The state is forced to UpdatedDriver; the server search later replaces it
                    // for drivers the server knows.
                    device.ActiveDriver = serializerDriver.Deserialize(new StringReader(e.DeviceInfo)) as Driver;

                    // set new drivers to updated state because the server do not have informations about thisone eg at DriverBackup
                    device.ActiveDriver.DriverState = Driver.evDriverState.UpdatedDriver;

                    ScanCurrentClassname = device.ActiveDriver.ClassName;
                    ScanCurrentDrivername = device.ActiveDriver.Name;
                    // set image
                    try
                    {
                        // A ClassGuid that isn't a valid Guid throws here, and only the image is
                        // skipped.
                        device.ActiveDriver.Image = DeviceImages.DeviceImages.Instance.GetClassImage(new Guid(device.ActiveDriver.ClassGuid));
                    }
                    catch (Exception) { }


                    // Duplicates are judged by DevInst through DriverDevInstEqualityComparer, so a
                    // second report of the same device instance is only traced.
                    if (!driversTemp.Contains(device.ActiveDriver, DriverDevInstEqualityComparer.Instance))
                    {
                        driversTemp.Add(device.ActiveDriver);
                    }
                    else
                        Trace.Write($"Driver {device.DriverInfFileName} already exists.");
                }

            }
            catch (Exception e1)
            {
                Trace.Write(e1.Message);
            }
            // Logged for every non-blank event, whether or not the device was added.
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Verbose, 5015, $"Found {e.Index}/{e.DeviceCount}: {e.DeviceInfo}");
        });
        }

        /// <summary>
        /// Publishes the scan result only if the scan wasn't canceled. Excluded drivers are
        /// removed, duplicates are merged by DriverEqualityComparer, Drivers.xml is written and the
        /// server search starts. The finally clears IsScanning on every path.
        /// </summary>
        private void EmRegSys_OnDriverSearchStopEvent(object sender, RegSys4.DriverSearchStopEventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // A canceled scan skips all of this, leaving the previous Drivers list as it
                    // was.
                    if (IsScanning)
                    {
                        // remove all excluded drivers
                        foreach (var d in excluded_drivers)
                        {
                            // Removal uses Driver's own equality, so an excluded entry loaded from
                            // XML must compare equal to the freshly scanned object to be dropped.
                            driversTemp.Remove(d);
                        }

                        // write to Drivers
                        Drivers = new ObservableCollection<Driver>(driversTemp.Distinct(DriverEqualityComparer.Instance));

                        // save Drivers
                        SaveDriversXML();

                        // Pins the progress bar at its maximum while the server lookup runs.
                        ScanProgressValue = DeviceCount;
                        ScanCurrentClassname = "";
                        ScanCurrentDrivername = TranslationManager.Instance.GetString("IDS_TXT_T0_CHECKING_DRIVERS_ON_SERVER");
                        // sleep a little during releasing driver list
                        System.Threading.Thread.Sleep(1000);
                        // Invoked directly on the UI thread inside this handler, while IsScanning
                        // is still true.
                        SearchForDriverUpdatesCommand.Execute(null);
                    }
                    return;
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    // Runs after the server search returns, so the scan-related commands stay
                    // disabled until the whole sequence ends.
                    IsScanning = false;
                }
            });
        }

        private void EmRegSys_OnDriverSearchErrorEvent(object sender, RegSys4.DriverSearchErrorEventArgs e)
        {
            // Do nothing
        }
        /// <summary>
        /// Logs the cancellation and reads the negated scanning flag on the UI thread through a
        /// synchronous Dispatcher.Invoke.
        /// </summary>
        private void EmRegSys_OnDriverSearchCancelEvent(object sender, ref bool bCancel)
        {
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 5115, $"DriverSearch canceled");
            bool prevScanning = App.Current.Dispatcher.Invoke(() => { return !IsScanning; }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Assigning a different collection raises both Drivers and OutdatedDriversCount, since the
        /// count is derived from the list.
        /// </summary>
        public ObservableCollection<Driver> Drivers
        {
            get
            {
                return drivers;
            }
            set
            {
                if (value != drivers)
                {
                    drivers = value;
                    OnPropertyChanged("Drivers");
                    OnPropertyChanged("OutdatedDriversCount");
                }
            }
        }

        public ObservableCollection<Driver> ExcludedDrivers
        {
            get
            {
                return excluded_drivers;
            }
            set
            {
                if (value != excluded_drivers)
                {
                    excluded_drivers = value;
                    OnPropertyChanged("ExcludedDrivers");
                }
            }
        }

        /// <summary>
        /// Asks SyreFenAssembly for the RegSys4 object on every read. It is visible for any
        /// application state other than FREE_DEMO and collapsed for FREE_DEMO.
        /// </summary>
        public Visibility FreeVisibility
        {
            get
            {
                RegSys4 reg = SyreFenAssembly.Instance.GetRegSys4();
                bool registered = (reg.AppState != RegSys4.ApplicationState.FREE_DEMO);
                return registered ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raises Backups only when a different collection is assigned; item changes reach the view
        /// through the collection's own events.
        /// </summary>
        public ObservableCollection<Backup> Backups
        {
            get
            {
                return backups;
            }
            set
            {
                if (value != backups)
                {
                    backups = value;
                    OnPropertyChanged("Backups");
                }
            }
        }

        /// <summary>
        /// Combines scanning and updating only; a running backup does not make it true. Assignments
        /// are ignored.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                // The default value of the design-mode property's metadata is true inside the WPF
                // designer and false at runtime, so in the designer these flags all report busy.
                bool isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                if (isInDesignMode)
                {
                    return true;
                }
                else
                {
                    return isScanning || isUpdating;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// The setter also raises IsBusy, because IsBusy is computed from this flag.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                bool isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                if (isInDesignMode)
                {
                    return true;
                }
                else
                {
                    return isScanning;
                }
            }
            set
            {
                if (value != isScanning)
                {
                    isScanning = value;
                    OnPropertyChanged("IsScanning");
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// The setter also raises IsBusy for the same reason as IsScanning.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                bool isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                if (isInDesignMode)
                {
                    return true;
                }
                else
                {
                    return isUpdating;
                }
            }
            set
            {
                if (value != isUpdating)
                {
                    isUpdating = value;
                    OnPropertyChanged("IsUpdating");
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Current position from the search progress events; the bar's maximum is DeviceCount.
        /// </summary>
        public double ScanProgressValue
        {
            get
            {
                return scanProgressValue;
            }
            set
            {
                if (value != scanProgressValue)
                {
                    scanProgressValue = value;
                    OnPropertyChanged("ScanProgressValue");
                }
            }
        }

        /// <summary>
        /// Class name of the device last reported by the search; it is cleared at the end of the
        /// scan.
        /// </summary>
        public string ScanCurrentClassname
        {
            get
            {
                return scanCurrentClassname;
            }
            set
            {
                if (value != scanCurrentClassname)
                {
                    scanCurrentClassname = value;
                    OnPropertyChanged("ScanCurrentClassname");
                }
            }
        }

        [NonSerialized]
        private bool isBackupInProgress = false;
        /// <summary>
        /// Design-mode reads return true like the other flags. The setter raises only its own name,
        /// since IsBusy does not depend on it.
        /// </summary>
        public bool IsBackupInProgress
        {
            get
            {
                DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                bool isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                if (isInDesignMode)
                {
                    return true;
                }
                else
                {
                    return isBackupInProgress;
                }
            }
            set
            {
                if (value != isBackupInProgress)
                {
                    isBackupInProgress = value;
                    OnPropertyChanged("IsBackupInProgress");
                }
            }
        }

        /// <summary>
        /// Also used for the "checking drivers on server" text at the end of the scan.
        /// </summary>
        public string ScanCurrentDrivername
        {
            get
            {
                return scanCurrentDrivername;
            }
            set
            {
                if (value != scanCurrentDrivername)
                {
                    scanCurrentDrivername = value;
                    OnPropertyChanged("ScanCurrentDrivername");
                }
            }
        }

        /// <summary>
        /// Shows "Manufacturer / Name" of the driver being backed up.
        /// </summary>
        public string BackupCurrentDrivername
        {
            get
            {
                return backupCurrentDrivername;
            }
            set
            {
                if (value != backupCurrentDrivername)
                {
                    backupCurrentDrivername = value;
                    OnPropertyChanged("BackupCurrentDrivername");
                }
            }
        }


        [NonSerialized]
        private double backupProgressValue = 0.0;
        /// <summary>
        /// One-based index of the driver being backed up, measured against DriverCount.
        /// </summary>
        public double BackupProgressValue
        {
            get
            {
                return backupProgressValue;
            }
            set
            {
                if (value != backupProgressValue)
                {
                    backupProgressValue = value;
                    OnPropertyChanged("BackupProgressValue");
                }
            }
        }

        [NonSerialized]
        private double dblDriverCount = 0.0;
        /// <summary>
        /// Number of drivers chosen for the current backup run, used as the backup progress
        /// maximum.
        /// </summary>
        public double DriverCount
        {
            get
            {
                return dblDriverCount;
            }
            set
            {
                if (value != dblDriverCount)
                {
                    dblDriverCount = value;
                    OnPropertyChanged("DriverCount");
                }
            }
        }

        private double dblDeviceCount = 0.0;
        /// <summary>
        /// Set from the start event and from each progress event's end position; it is the scan
        /// progress maximum.
        /// </summary>
        public double DeviceCount
        {
            get
            {
                return dblDeviceCount;
            }
            set
            {
                if (value != dblDeviceCount)
                {
                    dblDeviceCount = value;
                    OnPropertyChanged("DeviceCount");
                }
            }
        }

        /// <summary>
        /// Starts the asynchronous search only when the scanning flag is already set; otherwise it
        /// just resets the scan progress to zero.
        /// </summary>
        private void ScanDrivers()
        {
            if (isScanning)
            {
                //*** Async Version ***************************************
                emRegSys.GetLocalDriverInfoAsync();
                return;
            }

            ScanProgressValue = 0;
        }
    }
}

/*
 * Holds the program's user-scoped settings, each read and written by name through
 * ApplicationSettingsBase with the default written on it, behind one shared instance.
 * GetNextScheduledScan combines SchedulerType, the weekday flags, RunSchedulerOnMonthDays and
 * RunSchedulerStartTime into the next time a scan should start, and NextScheduledScanDateTime asks
 * it for the present moment.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

namespace DriverUpdater.Properties {

    public sealed partial class Settings : ApplicationSettingsBase {

        /// <summary>
        /// SettingsBase.Synchronized wraps the instance so access to its values is synchronized,
        /// and every caller shares this one object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>The next scheduled scan, DateTime.MinValue when none is scheduled.</summary>
        public static DateTime NextScheduledScanDateTime => GetNextScheduledScan(DateTime.Now);

        /// <summary>
        /// The first day from "now" on whose start time (RunSchedulerStartTime) is not yet passed and that
        /// matches the schedule as MainViewModel.OnTimer does: daily any day, weekly a ticked weekday,
        /// monthly a day listed in RunSchedulerOnMonthDays.
        /// </summary>
        public static DateTime GetNextScheduledScan(DateTime now) {
            Settings s = Default;
            TimeSpan t = s.RunSchedulerStartTime;
            // Indexed by (int)DayOfWeek, which counts from Sunday = 0, so the Sunday flag must
            // come first.
            bool[] weekDays = { s.RunSchedulerOnSunday, s.RunSchedulerOnMonday, s.RunSchedulerOnTuesday, s.RunSchedulerOnWednesday,
                                s.RunSchedulerOnThursday, s.RunSchedulerOnFriday, s.RunSchedulerOnSaturday };
            // Turns "1,15" into [1, 15]. An entry that is not a number, and a null or empty
            // setting, become 0, which matches no day of a month.
            int[] monthDays = (s.RunSchedulerOnMonthDays ?? "").Split(',').Select(d => int.TryParse(d, out int n) ? n : 0).ToArray();
            // Tries today and the next 366 days. When nothing matches, for example with
            // SchedulerType 0 or no weekday ticked, the loop ends and MinValue is returned.
            for (int i = 0; i <= 366; i++) {
                DateTime day = now.Date.AddDays(i);
                // Only the hour, minute and second parts of the TimeSpan are used, so any days
                // part is dropped.
                DateTime start = new DateTime(day.Year, day.Month, day.Day, t.Hours, t.Minutes, t.Seconds);
                // A start that has passed is skipped. With now at 12:30 and a start of 12:00, day
                // 0 fails and day 1 at 12:00 is the first candidate. A start equal to now still
                // counts.
                if (start < now)
                    continue;
                // Type 2 is daily, 3 weekly and 4 monthly. Example: now is Wednesday 10:00, the
                // start time is 12:00 and the schedule is weekly with only Monday ticked.
                // Wednesday 12:00 passes the time test but fails the weekday test, and the loop
                // returns Monday 12:00 at i = 5.
                if (s.SchedulerType == 2
                    || (s.SchedulerType == 3 && weekDays[(int)day.DayOfWeek])
                    || (s.SchedulerType == 4 && monthDays.Contains(day.Day)))
                    return start;
            }
            return DateTime.MinValue;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ApplicationVersion { get => (string)this["ApplicationVersion"]; set => this["ApplicationVersion"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DriversBackupFolder { get => (string)this["DriversBackupFolder"]; set => this["DriversBackupFolder"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DriversDownloadFolder { get => (string)this["DriversDownloadFolder"]; set => this["DriversDownloadFolder"] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ZipperExePath { get => (string)this["ZipperExePath"]; set => this["ZipperExePath"] = value; }

        [UserScopedSetting, DefaultSettingValue("MainView")]
        public string StartView { get => (string)this["StartView"]; set => this["StartView"] = value; }

        /// <summary>
        /// With the default "1", a monthly schedule runs on the first day of each month.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public string RunSchedulerOnMonthDays { get => (string)this["RunSchedulerOnMonthDays"]; set => this["RunSchedulerOnMonthDays"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BackupAllDrivers { get => (bool)this["BackupAllDrivers"]; set => this["BackupAllDrivers"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CheckForUpdates { get => (bool)this["CheckForUpdates"]; set => this["CheckForUpdates"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CloseAppOnExit { get => (bool)this["CloseAppOnExit"]; set => this["CloseAppOnExit"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MinimizeToTray { get => (bool)this["MinimizeToTray"]; set => this["MinimizeToTray"] = value; }

        /// <summary>
        /// Read by MainView's OutdatedDrivers filter. When it is true, every driver is listed, not
        /// only those with a newer server date.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowAllDrivers { get => (bool)this["ShowAllDrivers"]; set => this["ShowAllDrivers"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool StartMaximized { get => (bool)this["StartMaximized"]; set => this["StartMaximized"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnMonday { get => (bool)this["RunSchedulerOnMonday"]; set => this["RunSchedulerOnMonday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnTuesday { get => (bool)this["RunSchedulerOnTuesday"]; set => this["RunSchedulerOnTuesday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnWednesday { get => (bool)this["RunSchedulerOnWednesday"]; set => this["RunSchedulerOnWednesday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnThursday { get => (bool)this["RunSchedulerOnThursday"]; set => this["RunSchedulerOnThursday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnFriday { get => (bool)this["RunSchedulerOnFriday"]; set => this["RunSchedulerOnFriday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnSaturday { get => (bool)this["RunSchedulerOnSaturday"]; set => this["RunSchedulerOnSaturday"] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RunSchedulerOnSunday { get => (bool)this["RunSchedulerOnSunday"]; set => this["RunSchedulerOnSunday"] = value; }

        /// <summary>
        /// The default 0 matches none of the types that GetNextScheduledScan tests, so no scan is
        /// scheduled.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int SchedulerType { get => (int)this["SchedulerType"]; set => this["SchedulerType"] = value; }

        /// <summary>
        /// Number of LineDown or LineUp calls that MainView and RestoreView make for each
        /// mouse-wheel event.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("3")]
        public int ScrollSpeed { get => (int)this["ScrollSpeed"]; set => this["ScrollSpeed"] = value; }

        [UserScopedSetting, DefaultSettingValue("365")]
        public int ThresholdDriverHeavyOutdated { get => (int)this["ThresholdDriverHeavyOutdated"]; set => this["ThresholdDriverHeavyOutdated"] = value; }

        [UserScopedSetting, DefaultSettingValue("180")]
        public int ThresholdDriverOutdated { get => (int)this["ThresholdDriverOutdated"]; set => this["ThresholdDriverOutdated"] = value; }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int ThresholdDriverSlightlyOutdated { get => (int)this["ThresholdDriverSlightlyOutdated"]; set => this["ThresholdDriverSlightlyOutdated"] = value; }

        /// <summary>
        /// The default is DateTime.MinValue.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime LastSchedulerRun { get => (DateTime)this["LastSchedulerRun"]; set => this["LastSchedulerRun"] = value; }

        [UserScopedSetting, DefaultSettingValue("12:00:00")]
        public TimeSpan RunSchedulerStartTime { get => (TimeSpan)this["RunSchedulerStartTime"]; set => this["RunSchedulerStartTime"] = value; }

        [UserScopedSetting, DefaultSettingValue("Warning")]
        public SourceLevels LogLevel { get => (SourceLevels)this["LogLevel"]; set => this["LogLevel"] = value; }
    }
}

/*
 * Reads and writes a value named after the assembly under the current user's Run key, holding the
 * quoted path of the assembly file.
 */
using Microsoft.Win32;

namespace DriverUpdater.Views
{
    /// <summary>
    /// The program's entry under the current user's Run key, which starts it with Windows.
    /// </summary>
    public class RunAtWindowsStartup
    {
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static string EntryName => typeof(RunAtWindowsStartup).Assembly.GetName().Name;

        public bool IsEnabled
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    // A missing key gives null here, so IsEnabled is false.
                    return key?.GetValue(EntryName) != null;
                }
            }
            set
            {
                // CreateSubKey opens the key for writing and creates it if it is missing.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // The path is quoted so that a path containing spaces starts as one command.
                    // Passing false to DeleteValue makes disabling an absent entry do nothing
                    // instead of throwing.
                    if (value)
                        key.SetValue(EntryName, $"\"{typeof(RunAtWindowsStartup).Assembly.Location}\"");
                    else
                        key.DeleteValue(EntryName, false);
                }
            }
        }
    }
}

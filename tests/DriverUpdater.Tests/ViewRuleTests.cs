/*
 * Tests two rules: RunAtWindowsStartup writes a quoted assembly path under the current user's Run
 * key when enabled and reports disabled after being switched off, and the exclude and remove
 * commands reject the other model type and publish their item through the shared Messenger under
 * fixed tokens.
 */
using DriverUpdater.Commands;
using DriverUpdater.Models;
using DriverUpdater.Views;
using Microsoft.Win32;
using Ralbevel.Mvvm;
using System.Windows.Input;
using Xunit;

namespace DriverUpdater.Tests
{
    public class ViewRuleTests
    {
        [Fact]
        public void RunAtWindowsStartupWritesAndRemovesTheProgramsRunEntry()
        {
            var startup = new RunAtWindowsStartup();
            // Saving the real setting lets the finally block restore the user's registry state
            // even when an assertion fails.
            bool before = startup.IsEnabled;
            try
            {
                startup.IsEnabled = true;
                Assert.True(startup.IsEnabled);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunAtWindowsStartup.RunKey))
                {
                    // The value named DriverUpdater must hold the assembly's path wrapped in
                    // double quotes.
                    Assert.Equal($"\"{typeof(RunAtWindowsStartup).Assembly.Location}\"", key.GetValue("DriverUpdater"));
                }

                startup.IsEnabled = false;
                Assert.False(startup.IsEnabled);
            }
            finally
            {
                startup.IsEnabled = before;
            }
        }

        [Fact]
        public void PerItemCommandsSendTheirItemToMainViewModelsTokens()
        {
            var driver = new Driver { Name = "excluded" };
            var backup = new Backup { Name = "removed" };
            Driver excluded = null;
            Backup removed = null;
            // Each handler stores whatever payload arrives, so the tokens must match the commands'
            // strings exactly.
            Messenger.Instance.Register<Driver>(this, "ExludeDriver", d => excluded = d);
            Messenger.Instance.Register<Backup>(this, "REMOVE_BACKUP", b => removed = b);
            ICommand exclude = new ExcludeDriverCommand();
            ICommand remove = new RemoveBackupCommand();

            // Each command must refuse an item of the other model type.
            Assert.False(exclude.CanExecute(backup));
            Assert.False(remove.CanExecute(driver));
            exclude.Execute(driver);
            remove.Execute(backup);

            // Assert.Same requires the very instance that was passed to Execute.
            Assert.Same(driver, excluded);
            Assert.Same(backup, removed);
        }
    }
}

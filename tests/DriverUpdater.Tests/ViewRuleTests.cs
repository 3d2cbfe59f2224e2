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
            bool before = startup.IsEnabled;
            try
            {
                startup.IsEnabled = true;
                Assert.True(startup.IsEnabled);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunAtWindowsStartup.RunKey))
                {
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
        public void ExcludeDriverCommandSendsTheDriverToMainViewModelsToken()
        {
            var driver = new Driver { Name = "excluded" };
            Driver received = null;
            Messenger.Instance.Register<Driver>(this, "ExludeDriver", d => received = d);
            ICommand command = new ExcludeDriverCommand();

            Assert.False(command.CanExecute(new Backup()));
            Assert.True(command.CanExecute(driver));
            command.Execute(driver);

            Assert.Same(driver, received);
        }

        [Fact]
        public void RemoveBackupCommandSendsTheBackupToMainViewModelsToken()
        {
            var backup = new Backup { Name = "removed" };
            Backup received = null;
            Messenger.Instance.Register<Backup>(this, "REMOVE_BACKUP", b => received = b);
            ICommand command = new RemoveBackupCommand();

            Assert.False(command.CanExecute(new Driver()));
            Assert.True(command.CanExecute(backup));
            command.Execute(backup);

            Assert.Same(backup, received);
        }
    }
}

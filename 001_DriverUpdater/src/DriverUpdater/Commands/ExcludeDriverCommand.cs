using DriverUpdater.Models;
using Ralbevel.Mvvm;
using System;
using System.Windows.Input;

namespace DriverUpdater.Commands
{
    /// <summary>
    /// Excludes the driver given as parameter: MainViewModel moves it from Drivers to ExcludedDrivers.
    /// </summary>
    public class ExcludeDriverCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => parameter is Driver;

        public void Execute(object parameter) => Messenger.Instance.Send((Driver)parameter, "ExludeDriver");
    }
}

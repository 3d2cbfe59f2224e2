using DriverUpdater.Models;
using Ralbevel.Mvvm;
using System;
using System.Windows.Input;

namespace DriverUpdater.Commands
{
    /// <summary>
    /// Deletes the backup given as parameter: MainViewModel deletes its file and list entry.
    /// </summary>
    public class RemoveBackupCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => parameter is Backup;

        public void Execute(object parameter) => Messenger.Instance.Send((Backup)parameter, "REMOVE_BACKUP");
    }
}

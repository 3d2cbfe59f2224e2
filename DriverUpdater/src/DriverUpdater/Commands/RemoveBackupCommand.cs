using DriverUpdater.Models;
using Ralbevel.Mvvm;

namespace DriverUpdater.Commands
{
    /// <summary>
    /// Deletes the backup given as parameter: MainViewModel deletes its file and list entry.
    /// </summary>
    public class RemoveBackupCommand : RelayCommand
    {
        public RemoveBackupCommand()
            : base(parameter => Messenger.Instance.Send((Backup)parameter, "REMOVE_BACKUP"), parameter => parameter is Backup)
        {
        }
    }
}

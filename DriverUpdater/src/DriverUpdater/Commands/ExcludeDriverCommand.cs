using DriverUpdater.Models;
using Ralbevel.Mvvm;

namespace DriverUpdater.Commands
{
    /// <summary>
    /// Excludes the driver given as parameter: MainViewModel moves it from Drivers to ExcludedDrivers.
    /// </summary>
    public class ExcludeDriverCommand : RelayCommand
    {
        public ExcludeDriverCommand()
            : base(parameter => Messenger.Instance.Send((Driver)parameter, "ExludeDriver"), parameter => parameter is Driver)
        {
        }
    }
}

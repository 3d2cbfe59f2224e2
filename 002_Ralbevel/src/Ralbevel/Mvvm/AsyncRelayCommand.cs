using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralbevel.Mvvm
{
    /// <summary>Command whose work is a task, awaited on the calling (UI) thread.</summary>
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> execute;
        private readonly Predicate<object> canExecute;

        public AsyncRelayCommand(Func<object, Task> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public async void Execute(object parameter)
        {
            await execute(parameter);
        }
    }
}

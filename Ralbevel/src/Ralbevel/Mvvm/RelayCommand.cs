/*
 * ICommand built from an execute delegate and a can-execute predicate, for use in WPF bindings.
 */
using System;
using System.Windows.Input;

namespace Ralbevel.Mvvm
{
    /// <summary>Command over two delegates; WPF re-queries CanExecute through the CommandManager.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, which WPF raises on input and focus
            // changes, so CanExecute is asked again then. RequerySuggested holds handlers only
            // weakly, so each subscriber must keep its own reference.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

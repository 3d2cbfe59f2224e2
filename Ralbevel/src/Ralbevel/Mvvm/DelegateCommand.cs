using System;

namespace Ralbevel.Mvvm
{
    /// <summary>The same command over two delegates as RelayCommand, under the name the program's view models use.</summary>
    public class DelegateCommand : RelayCommand
    {
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}

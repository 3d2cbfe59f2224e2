using System;
using System.Threading.Tasks;

namespace Ralbevel.Mvvm
{
    /// <summary>Command whose work is a task, awaited on the calling (UI) thread.</summary>
    public class AsyncRelayCommand : RelayCommand
    {
        public AsyncRelayCommand(Func<object, Task> execute, Predicate<object> canExecute)
            : base(async parameter => await execute(parameter), canExecute)
        {
        }
    }
}

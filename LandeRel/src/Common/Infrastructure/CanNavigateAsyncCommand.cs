using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// Runs the task only while its owner may navigate, and blocks the owner's other navigation
    /// commands until the task has finished, so a double tap opens nothing twice.
    /// </summary>
    public class CanNavigateAsyncCommand : Command
    {
        public CanNavigateAsyncCommand(BaseViewModel owner, Func<Task> execute, Func<bool> canExecute = null)
            : this(owner, parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }

        public CanNavigateAsyncCommand(BaseViewModel owner, Func<object, Task> execute, Func<object, bool> canExecute = null)
            : base(async parameter => await ExecuteAsync(owner, () => execute(parameter)), canExecute ?? (parameter => true))
        {
        }

        internal static async Task ExecuteAsync(BaseViewModel owner, Func<Task> execute)
        {
            if (!owner.CanNavigate)
            {
                return;
            }

            owner.CanNavigate = false;
            try
            {
                await execute();
            }
            finally
            {
                owner.CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// The same for a typed command parameter.
    /// </summary>
    public class CanNavigateAsyncCommand<T> : CanNavigateAsyncCommand
    {
        public CanNavigateAsyncCommand(BaseViewModel owner, Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(owner, parameter => execute((T)parameter), parameter => canExecute == null || canExecute((T)parameter))
        {
        }
    }
}

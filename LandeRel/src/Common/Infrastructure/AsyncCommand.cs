using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LandeRel.Common.Infrastructure
{
    /// <summary>
    /// A command that runs a task.
    /// </summary>
    public class AsyncCommand : Command
    {
        public AsyncCommand(Func<Task> execute) : base(async () => await execute())
        {
        }
    }
}

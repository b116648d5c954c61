using System.Threading;
using System.Threading.Tasks;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Lets a caller stop waiting for a task; the task itself keeps running.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Completes with the task, or throws TaskCanceledException once the token is cancelled.
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken, bool continueOnCapturedContext = true)
        {
            await WaitAsync(task, cancellationToken, continueOnCapturedContext);
            await task.ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// Gives the task's result, or throws TaskCanceledException once the token is cancelled.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken, bool continueOnCapturedContext = true)
        {
            await WaitAsync(task, cancellationToken, continueOnCapturedContext);
            return await task.ConfigureAwait(continueOnCapturedContext);
        }

        private static async Task WaitAsync(Task task, CancellationToken cancellationToken, bool continueOnCapturedContext)
        {
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(task, cancelled.Task).ConfigureAwait(continueOnCapturedContext) != task)
                {
                    throw new TaskCanceledException();
                }
            }
        }
    }
}

// Stand-in for the maker's utility library Helpers: running work on the application's UI thread.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Helpers
{
    /// <summary>
    /// Runs work on the dispatcher of the running application.
    /// </summary>
    public static class CurrentAppDispatcher
    {
        /// <summary>
        /// The application's dispatcher, or the current thread's if no application runs.
        /// </summary>
        private static Dispatcher Dispatcher
        {
            get { return Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher; }
        }

        /// <summary>
        /// Queues the action on the UI thread; the task completes when it has run.
        /// </summary>
        public static Task InvokeAsync(Action callback, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return Dispatcher.InvokeAsync(callback, priority).Task;
        }

        /// <summary>
        /// Queues the function on the UI thread; the task completes with its result. If the result
        /// is itself a task (an async lambda), it is awaited as well before the task completes.
        /// </summary>
        public static async Task<T> InvokeAsync<T>(Func<T> callback, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            T result = await Dispatcher.InvokeAsync(callback, priority);
            Task innerTask = result as Task;
            if (innerTask != null)
            {
                await innerTask;
            }

            return result;
        }
    }
}

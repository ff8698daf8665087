using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// HM800 specific extension methods for <see cref="TaskFactory"/>.
    /// </summary>
    public static class TaskFactoryExtensions
    {

        /// <summary>
        /// Starts a new <see cref="Task"/>.
        /// </summary>
        /// <param name="taskFactory">The task factory.</param>
        /// <param name="action">The action delegate to run.</param>
        /// <param name="uiCulture">The UI culture.</param>
        /// <returns>The task reference.</returns>
        public static Task StartNew(this TaskFactory taskFactory, Action action, CultureInfo uiCulture)
        {
            // The UI culture is set inside the task because a pool thread does not inherit the
            // caller's CurrentUICulture. Resources looked up inside the action then use the
            // caller's language.
            return taskFactory.StartNew(() =>
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
            });
        }

        /// <summary>
        /// Starts a new <see cref="Task"/>.
        /// </summary>
        /// <param name="taskFactory">The task factory.</param>
        /// <param name="action">The action delegate to run.</param>
        /// <param name="creationOptions">The <see cref="TaskCreationOptions"/> to be used.</param>
        /// <param name="uiCulture">The UI culture.</param>
        /// <returns>The task reference.</returns>
        public static Task StartNew(this TaskFactory taskFactory, Action action, TaskCreationOptions creationOptions, CultureInfo uiCulture)
        {
            return taskFactory.StartNew(() =>
            {
                // Same culture setup as above, with the caller's creation options passed through
                // unchanged.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
            }, creationOptions);
        }

        /// <summary>
        /// Starts a new <see cref="Task"/>.
        /// </summary>
        /// <param name="taskFactory">The task factory.</param>
        /// <param name="action">The action delegate to run.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="creationOptions">The <see cref="TaskCreationOptions"/> to be used.</param>
        /// <param name="scheduler">The task scheduler.</param>
        /// <param name="uiCulture">The UI culture.</param>
        /// <returns>The task reference.</returns>
        public static Task StartNew(this TaskFactory taskFactory, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler, CultureInfo uiCulture)
        {
            return taskFactory.StartNew(() =>
            {
                // The culture is set on whichever thread the given scheduler runs the task on, and
                // it is not restored afterwards, so a pooled thread keeps it.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
            }, cancellationToken, creationOptions, scheduler);
        }
    }
}

/*
 * Starts tasks through a TaskFactory so that the caller's action runs under a chosen UI culture.
 * Each overload wraps the action in a new delegate that first assigns the culture to the thread
 * running the task and then invokes the action. The cancellation token, creation options and
 * scheduler are forwarded unchanged to the matching TaskFactory.StartNew.
 */
using System.Globalization;

namespace ELBELIA.Alta;

public static class TaskFactoryExtensions
{

    public static Task StartNew(this TaskFactory taskFactory,
                                      Action    action,
                                      CultureInfo uiCulture)
    {
        return taskFactory.StartNew(new Action(() =>
        {
            // This runs on whichever thread executes the task, before the action, so
            // culture-dependent lookups inside the action use the given culture.
            Thread.CurrentThread.CurrentUICulture = uiCulture;

            action.Invoke();
        }));
    }

    public static Task StartNew(this TaskFactory taskFactory,
                                       Action   action,
                                       TaskCreationOptions   creationOptions,
                                       CultureInfo uiCulture)
    {
        return taskFactory.StartNew(new Action(() =>
        {
            Thread.CurrentThread.CurrentUICulture = uiCulture;

            action.Invoke();
        }), creationOptions);
    }

    public static Task StartNew(this TaskFactory    taskFactory,
                                        Action      action,
                                        CancellationToken cancellationToken,
                                        TaskCreationOptions creationOptions,
                                        TaskScheduler       scheduler,
                                       CultureInfo uiCulture)
    {
        return taskFactory.StartNew(new Action(() =>
        {
            Thread.CurrentThread.CurrentUICulture = uiCulture;

            action.Invoke();
        }), cancellationToken, creationOptions, scheduler);
    }
}

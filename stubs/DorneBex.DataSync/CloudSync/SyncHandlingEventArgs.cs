// Stands in for the maker's data sync library's sync event arguments (DorneBex.DataSync.CloudSync): handlers add work that the sync awaits before going on.
namespace DorneBex.DataSync.CloudSync;

public abstract class SyncHandlingEventArgs : EventArgs
{
    private readonly List<(Func<Task> Task, bool Concurrent)> _handlingTasks = [];

    public void AddHandlingTask(Func<Task> handlingTask, bool concurrent)
    {
        lock (_handlingTasks)
        {
            _handlingTasks.Add((handlingTask, concurrent));
        }
    }

    /// <summary>
    /// Runs the added tasks: the concurrent ones together, the others one after another in the order added.
    /// </summary>
    public async Task RunHandlingTasksAsync()
    {
        (Func<Task> Task, bool Concurrent)[] tasks;
        lock (_handlingTasks)
        {
            tasks = _handlingTasks.ToArray();
        }

        var concurrent = tasks.Where(t => t.Concurrent).Select(t => t.Task()).ToList();
        foreach (var sequential in tasks.Where(t => !t.Concurrent))
        {
            await sequential.Task().ConfigureAwait(false);
        }

        await Task.WhenAll(concurrent).ConfigureAwait(false);
    }
}

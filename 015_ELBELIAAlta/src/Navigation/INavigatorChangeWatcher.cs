using System;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Raises NavigatorChanged when the running harvest or note taking gets another navigator.
    /// </summary>
    public interface INavigatorChangeWatcher
    {
        event EventHandler<AsyncEventArgs> NavigatorChanged;
    }
}

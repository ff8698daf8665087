using System;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Holds the navigator of the running harvest or note taking.
    /// </summary>
    public interface INavigatorManager : INavigatorChangeWatcher
    {
        INavigator Navigator { get; }

        bool IsNavigatorActive { get; }
    }
}

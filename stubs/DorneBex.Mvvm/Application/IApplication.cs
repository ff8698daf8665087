// Stands in for DorneBex.Mvvm.IApplication of the maker's MVVM library: the running application, its dispatcher and facts.
using DorneBex.Core;

namespace DorneBex.Mvvm
{
    public interface IApplication
    {
        IAppServiceContainer Container { get; }

        IAsyncDispatcher Dispatcher { get; }

        ApplicationInfo Info { get; }

        ApplicationUtility Utility { get; }
    }
}

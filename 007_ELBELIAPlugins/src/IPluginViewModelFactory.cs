using System;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// A plugin's own view model factory: creates the view models of the types it accepts.
    /// </summary>
    public interface IPluginViewModelFactory : IViewModelFactory
    {
        bool CanCreateViewModel(Type viewModelType);
    }
}

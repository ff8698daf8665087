/*
 * Extends the Alta view interface with a settable view model whose type must derive from MVVM
 * Light's ViewModelBase.
 */
using GalaSoft.MvvmLight;

namespace ELBELIA.PluginManager.Views
{
    public interface IView<T>: Alta.Views.IView where T:ViewModelBase
    {
        T ViewModel { get; set; }

    }
}

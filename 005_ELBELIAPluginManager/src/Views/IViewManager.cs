/*
 * A view factory that also exposes a stack of views and looks views up by type string, either
 * alone or together with a view model.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.Views
{
    public interface IViewManager : IViewFactory
    {
        Stack<IView> ViewStack { get; }

        IView this[string type] { get; }

        IView Get(string type, GalaSoft.MvvmLight.ViewModelBase viewModel);
    }
}

/*
 * Loads the view layer, shows a view for a given module view model and closes it.
 */
using ELBELIA.ServiceApp.ViewModel;

namespace ELBELIA.ServiceApp.Interfaces
{
    public interface IViewHelper
    {
        void Load();
        void LoadView(ModuleViewModel viewModel);
        void CloseView();
    }
}

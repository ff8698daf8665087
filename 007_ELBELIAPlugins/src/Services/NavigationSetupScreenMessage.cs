using System;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// The program's navigation setup screen message for the view model TViewModel; the view model
    /// sets Result (and Canceled) as it hides the screen.
    /// </summary>
    public abstract class NavigationSetupMessage<TViewModel> : ScreenChangeMessage<TViewModel>, INavigationSetupMessage
        where TViewModel : IViewModel
    {
        protected NavigationSetupMessage()
            : base(ViewContext.None)
        {
        }

        protected NavigationSetupMessage(Uri uri)
            : base(uri)
        {
        }

        public NavigationSetupResult Result { get; set; }

        public bool Canceled { get; set; }
    }
}

/*
 * Base for overlay messages that run navigation setup and complete with a NavigationSetupResult.
 * Both constructors pass the view type, the optional view model type and the priority to the base
 * overlay message.
 */
using ELBELIA.Alta.Navigation;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using System;

namespace ELBELIA.Plugins.Services
{
    public abstract class NavigationSetupMessage : OverlayMessage<NavigationSetupResult>
    {
        protected NavigationSetupMessage(Type viewType, Type viewModelType = null, NotificationPriority priority = NotificationPriority.Normal) :
            base(viewType, viewModelType, priority)
        {
        }

        protected NavigationSetupMessage(Type viewType, NotificationPriority priority) :
                base(viewType, priority)
        {
        }
    }
}

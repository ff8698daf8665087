/*
 * Harvest screen host: the current screen and its request, harvest buttons, a return to the main
 * menu, plus overlay and lightbox hosting.
 */
using System;
using System.Collections.Generic;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.ViewModels;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
    public interface IHarvestScreenManager : IDisposable, ILightboxHost, IOverlayHostViewModel            
    {
        IView CurrentScreen { get; }
        HarvestScreenRequest CurrentScreenRequest { get; }
        IEnumerable<HarvestButton> Buttons { get; }
        void ReturnToMainMenu();
    }
}

/*
 * Carries maps to the export lightbox; the constructor copies the given sequence into a new list.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    public class ExportMapMessage : LightboxMessage<ExportToolbox>
    {
        public IList<MapInfoViewModel> Maps { get; set; }

        public ExportMapMessage(IEnumerable<MapInfoViewModel> maps)
        {
            Maps = new List<MapInfoViewModel>(maps);
        }
    }
}

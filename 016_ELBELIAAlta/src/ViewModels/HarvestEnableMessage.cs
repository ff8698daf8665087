using System.Threading.Tasks;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Shows the lightbox that turns a harvest setup payload into a running harvest.
    /// </summary>
    public class HarvestEnableMessage : LightboxMessage<HarvestEnableToolboxView>
    {
        public HarvestEnableMessage(HarvestSetupPayload payload)
        {
            Payload = payload;
        }

        public HarvestSetupPayload Payload { get; }

        /// <summary>
        /// Sends the lightbox to its host; the task ends once it is sent.
        /// </summary>
        public new Task Show()
        {
            base.Show();
            return Task.CompletedTask;
        }
    }
}

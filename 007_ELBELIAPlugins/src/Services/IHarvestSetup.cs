using System.Collections.Generic;
using ELBELIA.Alta.Harvest;
using ELBELIA.Devices;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Harvest setup contract: supplies setup screens, decides whether a harvest can resume, and
    /// applies configuration.
    /// </summary>
    public interface IHarvestSetup
    {
        IList<IHarvestSetupViewProvider> GetHarvestSetupScreens(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, IApplicationServiceProvider applicationServiceProvider);

        /// <summary>
        /// When this returns false, failMessage carries the text explaining why resume is refused.
        /// </summary>
        bool CanResume(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, out string failMessage);
        
        void ConfigureHarvest(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, System.Action<string> messageNotifier);
    }
}

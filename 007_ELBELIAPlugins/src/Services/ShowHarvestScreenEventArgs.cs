/*
 * Carries one HarvestScreenRequest, fixed at construction; the type does not derive from
 * EventArgs.
 */
using ELBELIA.Plugins.Quad;

namespace ELBELIA.Plugins.Services
{
    public class ShowHarvestScreenEventArgs
    {
        private readonly HarvestScreenRequest _harvestScreenRequest;


        public ShowHarvestScreenEventArgs(HarvestScreenRequest harvestScreenRequest)
        {
            _harvestScreenRequest = harvestScreenRequest;
        }


        public HarvestScreenRequest HarvestScreenRequest
        {
            get { return _harvestScreenRequest; }
        }
    }
}

/*
 * Treats both Operational and PreOperational node states as operational.
 */
using static ELBELIA.Devices.VCG.VCG;
namespace ELBELIA.Devices.VCG
{
    public static class NodeStateExtensions
    {
        public static bool IsOperational(this NodeState state)
        {
            return state == NodeState.Operational || state == NodeState.PreOperational;
        }
    }
}

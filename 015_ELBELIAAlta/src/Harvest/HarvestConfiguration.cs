using ELBELIA.Alta.Navigation;

namespace ELBELIA.Alta
{
    /// <summary>
    /// How the harvest being entered is set up; handed to the harvest services when it starts.
    /// </summary>
    public sealed class HarvestConfiguration
    {
        public HarvestConfiguration(NavigationOrder navigationOrder)
        {
            NavigationOrder = navigationOrder;
        }

        public NavigationOrder NavigationOrder { get; }
    }
}

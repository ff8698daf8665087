/*
 * Immutable outcome of navigation setup: the overlay's result, the chosen navigation data and an
 * optional note-taking collection order, all fixed at construction.
 */
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using Mvvm.Overlay;

namespace ELBELIA.Plugins.Services
{
    public class NavigationSetupResult
    {
        private readonly OverlayMessageResult _result;
        private readonly NavigationData _navigationData;
        private readonly NoteTakingCollectionOrder? _noteTakingCollectionOrder;


        /// <summary>
        /// Stores the values as given; none is checked for null.
        /// </summary>
        public NavigationSetupResult(OverlayMessageResult result, NavigationData navigationData, NoteTakingCollectionOrder? noteTakingCollectionOrder)
        {
            _result = result;
            _navigationData = navigationData;
            _noteTakingCollectionOrder = noteTakingCollectionOrder;
        }

        /// <summary>
        /// Shortcut for a completed setup, with Result set to OK.
        /// </summary>
        public NavigationSetupResult(NavigationData navigationData, NoteTakingCollectionOrder? noteTakingCollectionOrder)
            : this(OverlayMessageResult.OK, navigationData, noteTakingCollectionOrder)
        {
        }




        public OverlayMessageResult Result
        {
            get { return _result; }
        }

        public NavigationData NavigationData
        {
            get { return _navigationData; }
        }

        public NoteTakingCollectionOrder? NoteTakingCollectionOrder
        {
            get { return _noteTakingCollectionOrder; }
        }
    }
}

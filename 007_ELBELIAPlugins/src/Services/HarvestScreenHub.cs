/*
 * Static relay for harvest screen traffic. Requests to show a screen go out through
 * ShowHarvestScreenRequest and screen changes go out through HarvestScreenChanged; both events are
 * raised synchronously with a null sender.
 */
using System;

namespace ELBELIA.Plugins.Services
{
    public static class HarvestScreenHub
    {
        #region Events

        public static event EventHandler<ShowHarvestScreenEventArgs> ShowHarvestScreenRequest;

        private static void RaiseShowHarvestScreenRequest(ShowHarvestScreenEventArgs e)
        {
            // Copying the delegate first means the null check and the call use the same handler
            // list, even if a handler unsubscribes in between.
            var handler = ShowHarvestScreenRequest;
            if (handler != null)
                handler(null, e);
        }

        internal static void Send(HarvestScreenRequest harvestScreenRequest)
        {
            RaiseShowHarvestScreenRequest(new ShowHarvestScreenEventArgs(harvestScreenRequest));
        }

        public static event EventHandler<HarvestScreenChangedEventArgs> HarvestScreenChanged;

        public static void RaiseHarvestScreenChanged(HarvestScreenManager manager, HarvestButton previous, HarvestButton current)
        {
            // manager is only checked for null; handlers receive just the two buttons.
            if (manager == null) { throw new ArgumentNullException("manager"); }

            var handler = HarvestScreenChanged;
            if (handler != null)
            {
                handler(null, new HarvestScreenChangedEventArgs(previous, current));
            }
        }


        #endregion
    }
}

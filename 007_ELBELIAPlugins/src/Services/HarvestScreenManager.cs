/*
 * Registers one IHarvestScreenManager for the process and exposes its current screen, current
 * request and buttons. Register is the only way to create a wrapper: the new wrapper becomes the
 * static Instance, and Dispose clears Instance so that another manager can register.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    public class HarvestScreenManager
    {
        #region Fields

        private readonly IHarvestScreenManager _manager;

        #endregion Fields

        #region Constructors

        private HarvestScreenManager(IHarvestScreenManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            // Only one manager may be registered at a time. A different manager throws, with the
            // registered manager's type and hash code in the message, while registering the same
            // manager again just replaces Instance with a new wrapper.
            if (Instance != null && Instance.Manager != manager)
            {
                Type managerType = Instance.Manager.GetType();
                int managerHashCode = Instance.Manager.GetHashCode();
                throw new InvalidOperationException(string.Format(Resource.HarvestScreenManager_HarvestScreenManager_Only_1_Harvest_screen_manager_is_allowed_to_be_instantiated_at_a_time___Please_dispose_the_other_screen_manager_before_creating_a_new_one__Currently_a_type__0__exists_as_the_manager_with_hashcode__1_, managerType, managerHashCode));
            }

            ErrorLogger.DebugFormatted("{0} [{1}] registered as the HarvestScreenManager", manager, manager.GetHashCode());

            Instance = this;
            _manager = manager;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Null until Register succeeds and null again after Dispose; it can be read only within
        /// this assembly.
        /// </summary>
        internal static HarvestScreenManager Instance { get; private set; }

        public IHarvestScreenManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// These properties forward to the wrapped manager on each read, so they reflect its state
        /// at the moment of reading.
        /// </summary>
        public IView CurrentScreen
        {
            get
            {
                return _manager.CurrentScreen;
            }
        }

        public HarvestScreenRequest CurrentScreenRequest
        {
            get
            {
                return _manager.CurrentScreenRequest;
            }
        }

        public IEnumerable<HarvestButton> Buttons
        {
            get
            {
                return _manager.Buttons;
            }
        }

        #endregion Properties

        #region Methods

        public void Dispose()
        {
            // Only clears the static slot; the wrapped manager is left untouched.
            Instance = null;
        }

        public static HarvestScreenManager Register(IHarvestScreenManager manager)
        {
            return new HarvestScreenManager(manager);
        }

        #endregion Methods
    }
}

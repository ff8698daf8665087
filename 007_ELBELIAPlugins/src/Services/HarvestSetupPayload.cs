/*
 * Collects the choices made during harvest or note-taking setup and passes them on. These are the
 * collector, the navigation data and service, the collection settings, and the custom traits and
 * data sources enabled so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Services
{
    public class HarvestSetupPayload
    {
        #region Fields

        private readonly bool _isResume;
        private readonly List<Trait> _customTraits = new List<Trait>();
        private readonly List<string> _dataSources = new List<string>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Watch the argument order: navigationData comes before navigationService here and after
        /// it in the other constructor.
        /// </summary>
        public HarvestSetupPayload(IPlotCollector plotCollector, NavigationData navigationData, INavigationServiceProvider navigationService, bool customTraitsEnabled, bool isResume = false)
        {
            _isResume = isResume;
            PlotCollector = plotCollector;
            CustomTraitsEnabled = customTraitsEnabled;
            NavigationData = navigationData;
            // With no plot collector the run is note taking; otherwise it is a harvest.
            NavigationOrder = PlotCollector == null ? NavigationOrder.NoteTaking : NavigationOrder.Harvest;
            NavigationServiceProvider = navigationService;
        }

        /// <summary>The program's form: custom traits are off until set.</summary>
        public HarvestSetupPayload(IPlotCollector plotCollector, INavigationServiceProvider navigationService, NavigationData navigationData, bool isResume)
            : this(plotCollector, navigationData, navigationService, false, isResume)
        {
        }

        #endregion Constructors

        #region Properties

        public bool IsResume { get { return _isResume; } }

        public INavigationServiceProvider NavigationServiceProvider { get; private set; }

        public CollectionMode CollectionMode { get; set; }

        public NoteTakingCollectionOrder NoteTakingCollectionOrder { get; set; }

        /// <summary>
        /// AsReadOnly returns a wrapper over the live list, so a collection read earlier still
        /// shows traits enabled later. DataSources behaves the same way.
        /// </summary>
        public ReadOnlyCollection<Trait> CustomTraits { get { return _customTraits.AsReadOnly(); } }

        /// <summary>
        /// Settable after construction. It must be true when EnableCustomTrait is called, and
        /// setting it to false later leaves traits already added in place.
        /// </summary>
        public bool CustomTraitsEnabled { get; set; }

        public ReadOnlyCollection<string> DataSources { get { return _dataSources.AsReadOnly(); } }

        public NavigationData NavigationData { get; private set; }

        public NavigationOrder NavigationOrder { get; private set; }

        public IPlotCollector PlotCollector { get; private set; }

        public bool RepetitiveWeight { get; set; }

        #endregion Properties

        #region Methods

        public void EnableCustomTrait(Trait trait)
        {
            if (!CustomTraitsEnabled)
            {
                throw new InvalidOperationException(Resource.HarvestSetupPayload_EnableCustomTrait_Custom_traits_are_not_enabled_);
            }

            // Neither null nor a repeated trait is rejected; each call appends.
            _customTraits.Add(trait);
        }

        public void EnableDataSource(string dataSourceName)
        {
            // Appends without any check, so the same name can appear more than once.
            _dataSources.Add(dataSourceName);
        }

        #endregion Methods
    }
}

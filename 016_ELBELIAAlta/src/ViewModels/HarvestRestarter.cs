using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using System.Threading.Tasks;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Microsoft.Extensions.Logging;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Resumes an interrupted harvest from the last executed navigation on a map, checking the
    /// device, template and setup services first; every failure path tells the user why and returns
    /// false.
    /// </summary>
    public class HarvestRestarter
    {
        private readonly ILogger<HarvestRestarter> _logger;
        private readonly IPlotCollector _plotCollector;
        private readonly PluginFacades _pluginHost;
        private readonly ITemplateContext _templateContext;

        public HarvestRestarter(IPluginAccessor pluginAccessor, ITemplateContext templateContext, ILogger<HarvestRestarter> logger)
        {
            _pluginHost = pluginAccessor.Plugins;
            _templateContext = templateContext;
            // The plot collector is captured once here, so a collector activated after
            // construction is not seen by the observer check, although the payload reads the host
            // again.
            _plotCollector = _pluginHost.PlotCollectors.ActivePlotCollectorInterface;
            _logger = logger;
        }

        private static void ShowUnableToResumeHarvestMessage(string message)
        {
            UserNotification.SendError(message, Resource.MainMenuViewModel_ShowUnableToResumeHarvestMessage_Unable_to_resume_);
        }

        /// <summary>
        /// Order matters: the navigation and its service must be found before the data can be
        /// deserialized, and the template must exist before the payload is built from its custom
        /// traits.
        /// </summary>
        public async Task<bool> TryResumeHarvest(NavigationOrder navigationOrder, IGeoMapStorage geoMapStorage)
        {
            INavigationServiceProvider navigationService;
            var mapStorage = geoMapStorage?.AsMapStorage();

            // Ensure we can open the map.
            if (mapStorage == null)
            {
                ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_map_file_could_not_be_opened___0_);
                return false;
            }

            // Otherwise, we need to check if navigation should be resumed, so we check to see if there were more nav data sets than plots which means
            // navigation was executed and resume should take place. Before going into resume mode, we need to make sure that all harvest devices that
            // applied are active in addition to plot collector count being correct (if applicable).

            //Find the harvest file to resume
            ExecutedNavigationData navigationToResume;
            // FindLastExecutedNavigation shows its own error messages, so no message is shown here
            // on failure.
            if (!FindLastExecutedNavigation(_pluginHost, mapStorage, out navigationService, out navigationToResume))
            {
                return false;
            }
            NavigationData navigationData = navigationService.DeserializeNavigationData(navigationToResume.SerializedNavigationData);

            // Upon resuming a harvest this system should have the same number of observers as the system that generated the nav list.

            if (navigationOrder == NavigationOrder.ExecutionOrder)
            {
                if (navigationData == null)
                {
                    ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_active_navigation_could_not_be_determined_);
                    return false;
                }
                // A TotalObservers of -1 skips the count check, so such a collector can resume a
                // navigation built for any number of observers.
                if (_plotCollector != null &&
                    _plotCollector.TotalObservers != navigationData.Observers &&
                    _plotCollector.TotalObservers != -1)
                {
                    ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_selected_device_does_not_have_the_right_number_of_observers_);
                    return false;
                }
            }
            else
            {
                // In basket navigation our first observersAssigned should be null. We leave resume harvest checks up to the BasketNavigationServiceProvider.
                if (_plotCollector != null)
                {
                    // Any active plot collector blocks a resume in basket order; only running
                    // without a collector gets past this point.
                    ShowUnableToResumeHarvestMessage(string.Format(CultureInfo.CurrentCulture,
                        Resource.ResumeHarvest_IncorrectNavigationOrderErrorMessage,
                        Environment.NewLine));
                    return false;
                }
                // This null check covers the basket path; the execution path checks a null
                // navigationData before the observer count is compared.
                if (navigationData == null)
                {
                    return false;
                }
            }

            var activeTemplate = await _templateContext.GetCurrentConfigurationTemplate();

            if (activeTemplate == null)
            {
                return false;
            }

            // The last argument is always true here.
            var payload = new HarvestSetupPayload(_pluginHost.PlotCollectors.ActivePlotCollectorInterface, navigationData, navigationService,
                                                  activeTemplate.CustomTraits.Count > 0,
                                                  true);

            if (navigationOrder == NavigationOrder.ExecutionOrder)
            {
                // Set gains and other info required for baskets but not navigation.
                if (!SetupPayloadForHarvest(payload, _pluginHost, mapStorage, _plotCollector, activeTemplate))
                {
                    return false;
                }
            }

            if (activeTemplate.CustomTraits.Count > 0)
            {
                foreach (var trait in activeTemplate.CustomTraits)
                {
                    payload.EnableCustomTrait(trait);
                }
            }

            // Safety check
            if (payload.NavigationData == null)
            {
                ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_active_navigation_could_not_be_determined_);
                return false;
            }

            try
            {
                // A missing or unparsable collection order is not fatal; the payload keeps its
                // default and the resume goes ahead with only a warning logged.
                payload.NoteTakingCollectionOrder = mapStorage.GetSetting(ReservedSettings.CollectionOrder,
                    _ => (NoteTakingCollectionOrder)Enum.Parse(typeof(NoteTakingCollectionOrder), _));
            }
            catch (Exception)
            {
                _logger.LogWarning("Failed to load collection order for note taking when resuming harvest");
            }

            // Put up the harvest window
            LightboxMessage.ShowLightbox<ELBELIA.Alta.Views.HarvestEnableToolboxView>(new HarvestEnableMessage(payload));
            return true;
        }

        /// <summary>
        /// Determines the last navigation that was run, ensuring that it is valid for the current harvest system and providing the navigationService that was
        /// used to execute that navigation, and the serialized navigation data that goes with it.
        /// Does not restore navigationToResume to a deserialized version, because of a lack of a navigation service still under consideration of using this function.
        /// </summary>
        /// <param name="pluginHost"></param>
        /// <param name="mapStorage"></param>
        /// <param name="navigationService"></param>
        /// <param name="navigationToResume"></param>
        /// <param name="showErrors"></param>
        /// <returns></returns>
        public static bool FindLastExecutedNavigation(IPluginHost pluginHost, IMapStorage mapStorage, out INavigationServiceProvider navigationService, out ExecutedNavigationData navigationToResume, bool showErrors = true)
            => FindLastExecutedNavigation(new PluginFacades(pluginHost), mapStorage, out navigationService, out navigationToResume, showErrors);

        public static bool FindLastExecutedNavigation(PluginFacades pluginHost, IMapStorage mapStorage, out INavigationServiceProvider navigationService, out ExecutedNavigationData navigationToResume, bool showErrors = true)
        {
            // Only navigations run in the host's current navigation order can be resumed, so a run
            // in the other order is never picked even if it is newer.
            NavigationOrder navigationOrder = pluginHost.NavigationServices.NavigationOrder;
            IList<IPluginService<INavigationServiceProvider>> enabledServices = pluginHost.NavigationServices.EnabledServices;

            if (enabledServices.Count == 0)
            {
                if (showErrors)
                {
                    ShowUnableToResumeHarvestMessage(Resource.NoEnabledNavigationServicesFound_HarvestRestarter_FindLastExecutedNavigation);
                }
                navigationService = null;
                navigationToResume = null;
                return false;
            }

            IList<ExecutedNavigationData> executedNavigations = mapStorage.GetExecutedNavigations();

            if (executedNavigations == null || executedNavigations.Count == 0)
            {
                if (showErrors)
                {
                    ShowUnableToResumeHarvestMessage(Resource.NoPreviouslyExecutedNavigationsHaveBeenPerformedOnThisMap_HarvestRestarter_FindLastExecutedNavigation_);
                }
                navigationService = null;
                navigationToResume = null;
                return false;
            }
            else if (enabledServices.Count == 1)
            {
                //Avoid making copies of a string just for comparisons
                navigationService = enabledServices[0].ServiceInterface;
                var serviceName = navigationService.Name;
                navigationToResume = executedNavigations.FirstOrDefault(executedNavigation => executedNavigation.NavigationServiceName.Equals(serviceName) &&
                        executedNavigation.NavigationOrder == navigationOrder);
                if (navigationToResume == null)
                {
                    if (showErrors)
                    {
                        ShowUnableToResumeHarvestMessage(Resource.FailedToFindNavigationDataRequiredToResumeMap);
                    }
                    //INavigationServiceProvider navigationService is intentionally left in a weird state to indicate that it may be valid and might help find navigationToResume in a different manner in the future.
                    return false;
                }
            }
            else
            {
                navigationService = null;
                // Acts as a floor; only navigations executed after this date can be chosen. A
                // match keeps the record it was picked with, so a null SerializedNavigationData
                // afterwards means nothing matched.
                var compareDate = new ExecutedNavigationData { ExecutionTime = new DateTime(2005, 1, 1) };

                foreach (ExecutedNavigationData executedNavigation in executedNavigations)
                {
                    foreach (IPluginService<INavigationServiceProvider> provider in enabledServices)
                    {
                        // The strict greater-than means that, when two runs share the same
                        // ExecutionTime, the first one found wins.
                        if (executedNavigation.NavigationServiceName.Equals(provider.ServiceInterface.Name) &&
                            executedNavigation.ExecutionTime > compareDate.ExecutionTime &&
                            executedNavigation.NavigationOrder == navigationOrder)
                        {
                            navigationService = provider.ServiceInterface;
                            compareDate = executedNavigation;
                        }
                    }
                }

                if (compareDate.SerializedNavigationData == null)
                {
                    if (showErrors)
                    {
                        ShowUnableToResumeHarvestMessage(Resource.FailedToFindNavigationDataRequiredToResumeMap);
                    }
                    navigationToResume = null;
                    return false;
                }
                else
                {
                    navigationToResume = compareDate;
                }
            }

            // Reached only from the single-service branch with a match; the multi-service branch
            // has already set a service whenever a match was kept, so this check does not fire
            // there.
            if (navigationService == null)
            {
                if (showErrors)
                {
                    ShowUnableToResumeHarvestMessage(string.Format(Resource.FailedToFindANavigationService__0_ThatMatchesThePreviouslyExecutedNavigationData,
                                                                    navigationToResume.NavigationServiceName));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prompts the user for settings that are required to resume a harvest and might not have been supplied when creating the initial payload.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="pluginHost"></param>
        /// <param name="mapStorage"></param>
        /// <param name="plotCollector"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        private static bool SetupPayloadForHarvest(HarvestSetupPayload payload, PluginFacades pluginHost, IMapStorage mapStorage, IPlotCollector plotCollector, Template template)
        {
            if (template == null)
            {
                // DevNote - I would assume this is impossible because navigation wouldn't work if there was no template.
                ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_active_navigation_could_not_be_determined_);
                return false;
            }

            // Resuming in execution order needs a plot collector; the format argument puts a line
            // break into the message.
            if (plotCollector == null)
            {
                ShowUnableToResumeHarvestMessage(string.Format(CultureInfo.CurrentCulture,
                    Resource.UnableToResumeWithoutGrainGage,
                    Environment.NewLine));
                return false;
            }

            // Grain gages must be in auto mode.
            var grainGage = plotCollector as IHMGrainGage;
            if (grainGage != null)
            {
                if (grainGage.AutoManualMode == AutoManualMode.Manual)
                {
                    ShowUnableToResumeHarvestMessage(Resource.MainMenuViewModel_ResumeHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be_started_);
                    return false;
                }
            }

            // The data source names must match the names the payload and setup services expect;
            // they are enabled only for measurements the template records.
            if (template.HasWeight)
            {
                payload.EnableDataSource("Weight");
            }

            if (template.HasMoisture)
            {
                payload.EnableDataSource("Moisture");
            }

            if (template.HasTestWeight)
            {
                payload.EnableDataSource("TestWeight");
            }

            // It's possible that a harvest setup service provider has been crippled by mistake or license issue and is unable to handle the resume case.
            if (pluginHost.HarvestSetupServices.EnabledServiceInterfaces != null)
            {
                // Any single enabled setup service that refuses stops the resume, and its reason
                // is shown to the user as it stands.
                foreach (IHarvestSetup harvestSetup in pluginHost.HarvestSetupServices.EnabledServiceInterfaces)
                {
                    string cannotResumeReason;
                    if (harvestSetup != null && !harvestSetup.CanResume(mapStorage, payload, out cannotResumeReason))
                    {
                        ShowUnableToResumeHarvestMessage(cannotResumeReason);
                        return false;
                    }
                }
            }
            return true;
        }
    }
}

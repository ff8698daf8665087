namespace ELBELIA.Alta.Properties
{
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resource {

        /// <summary>
        ///   Looks up a localized string similar to No data was found to export..
        /// </summary>
        public static string NoDataFoundToExport {
            get {
                return ResourceManager.GetString("NoDataFoundToExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The 8 character identifier for the Node..
        /// </summary>
        public static string NodeIdPanelItem_ShowHelp_Node_ID_Help {
            get {
                return ResourceManager.GetString("NodeIdPanelItem_ShowHelp_Node_ID_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are no diagnostics plugins available to be run..
        /// </summary>
        public static string NoDiagnosticsPlugins {
            get {
                return ResourceManager.GetString("NoDiagnosticsPlugins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No enabled navigation services were found. CalculateHarvestPosition..
        /// </summary>
        public static string NoEnabledNavigationServicesFound_HarvestRestarter_FindLastExecutedNavigation {
            get {
                return ResourceManager.GetString("NoEnabledNavigationServicesFound_HarvestRestarter_FindLastExecutedNavigation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No grain gage found!.
        /// </summary>
        public static string NoGrainGageFound {
            get {
                return ResourceManager.GetString("NoGrainGageFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening PDF: No Identifiers in the Identifier List.
        /// </summary>
        public static string NoIdentifiersInIdentifierListError {
            get {
                return ResourceManager.GetString("NoIdentifiersInIdentifierListError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No in caps.
        /// </summary>
        public static string NoInCaps {
            get {
                return ResourceManager.GetString("NoInCaps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening CSV: No Moisture Curve selected. Please fix and try again..
        /// </summary>
        public static string NoMoistureCurveAvailableError {
            get {
                return ResourceManager.GetString("NoMoistureCurveAvailableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening PDF: Because of PDF limits, only 2 Observers allowed for Harvest..
        /// </summary>
        public static string NoMoreThanTwoObserversForHarvestMessage {
            get {
                return ResourceManager.GetString("NoMoreThanTwoObserversForHarvestMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No navigator has been loaded. NavigatorWrapper.ThrowIfNavigatorIsNull().
        /// </summary>
        public static string NoNavigatorHasBeenLoaded_NavigatorWrapper_ThrowIfNavigatorIsNull {
            get {
                return ResourceManager.GetString("NoNavigatorHasBeenLoaded_NavigatorWrapper_ThrowIfNavigatorIsNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No previously executed navigations have been performed on this map!.
        /// </summary>
        public static string NoPreviouslyExecutedNavigationsHaveBeenPerformedOnThisMap_HarvestRestarter_FindLastExecutedNavigation_ {
            get {
                return ResourceManager.GetString("NoPreviouslyExecutedNavigationsHaveBeenPerformedOnThisMap_HarvestRestarter_FindLast" +
                        "ExecutedNavigation_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Label Template Selected, Select Label Template in Settings.
        /// </summary>
        public static string NoSelectedLabelTemplateSelectLabelTemplateInSettings {
            get {
                return ResourceManager.GetString("NoSelectedLabelTemplateSelectLabelTemplateInSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening PDF: No subplot information created..
        /// </summary>
        public static string NoSubplotInfoError {
            get {
                return ResourceManager.GetString("NoSubplotInfoError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All the modules found are not modules for this configuration type. Use Factory Reset in Preferences to remove old modules..
        /// </summary>
        public static string NotAllModulesFoundForHighCapConfigurationType {
            get {
                return ResourceManager.GetString("NotAllModulesFoundForHighCapConfigurationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note Taking.
        /// </summary>
        public static string Note_Taking {
            get {
                return ResourceManager.GetString("Note_Taking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NOTES.
        /// </summary>
        public static string NotesQuadName {
            get {
                return ResourceManager.GetString("NotesQuadName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note taking.
        /// </summary>
        public static string NoteTaking {
            get {
                return ResourceManager.GetString("NoteTaking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note Taking.
        /// </summary>
        public static string NoteTakingCongifHeader {
            get {
                return ResourceManager.GetString("NoteTakingCongifHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening PDF: Note Taking Order {0} is not available for Circular Navigation. The Order must be greater than 0..
        /// </summary>
        public static string NoteTakingOrderNotAvailableForCircularMessage {
            get {
                return ResourceManager.GetString("NoteTakingOrderNotAvailableForCircularMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note taking is not possible. No plots exist in the plot collection..
        /// </summary>
        public static string NoteTakingScreen_UpdateForm_No_plots_in_collection {
            get {
                return ResourceManager.GetString("NoteTakingScreen_UpdateForm_No_plots_in_collection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note taking is not possible. No traits are are setup to be collected..
        /// </summary>
        public static string NoteTakingScreen_UpdateForm_No_traits_to_collect {
            get {
                return ResourceManager.GetString("NoteTakingScreen_UpdateForm_No_traits_to_collect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is not active..
        /// </summary>
        public static string NoteTakingServicePluginCreator_CreatePlugin_The_license_is_not_active_ {
            get {
                return ResourceManager.GetString("NoteTakingServicePluginCreator_CreatePlugin_The_license_is_not_active_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note Taking Settings.
        /// </summary>
        public static string NoteTakingSettings {
            get {
                return ResourceManager.GetString("NoteTakingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Id: {0}.
        /// </summary>
        public static string NoteTakingSetupHeaderFormat {
            get {
                return ResourceManager.GetString("NoteTakingSetupHeaderFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Opening PDF: No Traits in the Trait List.
        /// </summary>
        public static string NoTraitsInTraitListError {
            get {
                return ResourceManager.GetString("NoTraitsInTraitListError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Null Plot search key..
        /// </summary>
        public static string NullSearchKeyErrorMessage {
            get {
                return ResourceManager.GetString("NullSearchKeyErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number.
        /// </summary>
        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of Collectors must be greater than zero..
        /// </summary>
        public static string NumberOfCollectorsCanNotBeNegativeOrZero {
            get {
                return ResourceManager.GetString("NumberOfCollectorsCanNotBeNegativeOrZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of Observers.
        /// </summary>
        public static string NumberOfObservers {
            get {
                return ResourceManager.GetString("NumberOfObservers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number required.
        /// </summary>
        public static string NumericSettingViewModel_StringValue_Number_required {
            get {
                return ResourceManager.GetString("NumericSettingViewModel_StringValue_Number_required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid value entered.
        /// </summary>
        public static string NumericSettingViewModel_Value_Invalid_value {
            get {
                return ResourceManager.GetString("NumericSettingViewModel_Value_Invalid_value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Out of range.
        /// </summary>
        public static string NumericSettingViewModel_Value_Out_of_range {
            get {
                return ResourceManager.GetString("NumericSettingViewModel_Value_Out_of_range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Observation Wedges.
        /// </summary>
        public static string ObservationWedges {
            get {
                return ResourceManager.GetString("ObservationWedges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Observer.
        /// </summary>
        public static string Observer {
            get {
                return ResourceManager.GetString("Observer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Observers can not be zero or negative..
        /// </summary>
        public static string ObserversCannotBeZeroError {
            get {
                return ResourceManager.GetString("ObserversCannotBeZeroError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ok.
        /// </summary>
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OLD COEFFICIENT:.
        /// </summary>
        public static string OldCoefficientWithColon {
            get {
                return ResourceManager.GetString("OldCoefficientWithColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oldest.
        /// </summary>
        public static string OldestSort {
            get {
                return ResourceManager.GetString("OldestSort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Old Slope &amp; Motion Coefficient.
        /// </summary>
        public static string OldSlopeAndMotionCoefficient {
            get {
                return ResourceManager.GetString("OldSlopeAndMotionCoefficient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On.
        /// </summary>
        public static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1 hr ago.
        /// </summary>
        public static string OneHourAgo {
            get {
                return ResourceManager.GetString("OneHourAgo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only 1 Grain Gage can be connected at a time..
        /// </summary>
        public static string Only1GraingageCanBeConnected {
            get {
                return ResourceManager.GetString("Only1GraingageCanBeConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only one Chamberless Actuator Module can be connected during configuration..
        /// </summary>
        public static string OnlyOneActuatorModuleCanBeConnectedDuringConfiguration_ActuatorConfiguratorWizardViewModel_RunConfiguration_ {
            get {
                return ResourceManager.GetString("OnlyOneActuatorModuleCanBeConnectedDuringConfiguration_ActuatorConfiguratorWizardVi" +
                        "ewModel_RunConfiguration_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Calibration Wizard.
        /// </summary>
        public static string Open_Calibration_Wizard {
            get {
                return ResourceManager.GetString("Open_Calibration_Wizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open 1.
        /// </summary>
        public static string Open1 {
            get {
                return ResourceManager.GetString("Open1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open All.
        /// </summary>
        public static string OpenAll {
            get {
                return ResourceManager.GetString("OpenAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open Factory Reset Wizard.
        /// </summary>
        public static string OpenFactoryResetWizard {
            get {
                return ResourceManager.GetString("OpenFactoryResetWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening Air Lock Hopper failed: Check Connection and Power to the 2nd Actuator..
        /// </summary>
        public static string OpeningAirLockHopperFailed_CheckConnectionAndPowerTo2ndActuator {
            get {
                return ResourceManager.GetString("OpeningAirLockHopperFailed_CheckConnectionAndPowerTo2ndActuator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening Diverter failed: Check Connection and Power to 1st Actuator..
        /// </summary>
        public static string OpeningDiverterFailedCheckConnectionAndPowerTo2ndActuator {
            get {
                return ResourceManager.GetString("OpeningDiverterFailedCheckConnectionAndPowerTo2ndActuator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string asking the user to call if no clear pattern emerges.
        /// </summary>
        public static string OrCall {
            get {
                return ResourceManager.GetString("OrCall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Output Location and File Root Name.
        /// </summary>
        public static string OutputFilepath {
            get {
                return ResourceManager.GetString("OutputFilepath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overall.
        /// </summary>
        public static string Overall {
            get {
                return ResourceManager.GetString("Overall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overwrite existing data ?.
        /// </summary>
        public static string OverwriteDataQuestion {
            get {
                return ResourceManager.GetString("OverwriteDataQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OVERWRITE EXISTING SETTINGS ON DEVICE?.
        /// </summary>
        public static string OverwriteExistingSettingsToDeviceMessage {
            get {
                return ResourceManager.GetString("OverwriteExistingSettingsToDeviceMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Packager.
        /// </summary>
        public static string Packager {
            get {
                return ResourceManager.GetString("Packager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Packager error: Check console and retry. Label will NOT be saved if Ignored..
        /// </summary>
        public static string PackagerErrorCheckConsoleAndRetryLabelNotSavedOnIgnore {
            get {
                return ResourceManager.GetString("PackagerErrorCheckConsoleAndRetryLabelNotSavedOnIgnore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Packager is in manual mode: Check packager screen..
        /// </summary>
        public static string PackagerIsInManualModeCheckPackagerScreen {
            get {
                return ResourceManager.GetString("PackagerIsInManualModeCheckPackagerScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Packager not ready: Check console and retry. Label will NOT be saved if Ignored..
        /// </summary>
        public static string PackagerNotReadyCheckConsoleAndRetryLabelWillNotBeSavedOnIgnore {
            get {
                return ResourceManager.GetString("PackagerNotReadyCheckConsoleAndRetryLabelWillNotBeSavedOnIgnore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The packager did not signal that it was ready within the expected time.
        /// </summary>
        public static string PackagerReadyTimeout_KincaidPackagerAttachment_KincaidPackagerAttachment {
            get {
                return ResourceManager.GetString("PackagerReadyTimeout_KincaidPackagerAttachment_KincaidPackagerAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PARTEN MAP AND FILE LOCATION:.
        /// </summary>
        public static string PartenMapAndFileLocation {
            get {
                return ResourceManager.GetString("PartenMapAndFileLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least one part of the path is too long..
        /// </summary>
        public static string PathTooLongException {
            get {
                return ResourceManager.GetString("PathTooLongException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pattern.
        /// </summary>
        public static string Pattern {
            get {
                return ResourceManager.GetString("Pattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pattern: .
        /// </summary>
        public static string PatternColon {
            get {
                return ResourceManager.GetString("PatternColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Percent.
        /// </summary>
        public static string Percent {
            get {
                return ResourceManager.GetString("Percent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please return to lightbox and mark all the herbicide map(s) further from the plot/tags than the map used for navigation..
        /// </summary>
        public static string PleaseMarkMaps {
            get {
                return ResourceManager.GetString("PleaseMarkMaps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot.
        /// </summary>
        public static string Plot {
            get {
                return ResourceManager.GetString("Plot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attachment failed; Failed to start {0}.
        /// </summary>
        public static string PlotCollectorPluginFacade_WhenAttachmentIsEnabled_Attachment_failed_ {
            get {
                return ResourceManager.GetString("PlotCollectorPluginFacade_WhenAttachmentIsEnabled_Attachment_failed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifier.
        /// </summary>
        public static string PlotDataProxy_this_Identifier {
            get {
                return ResourceManager.GetString("PlotDataProxy_this_Identifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait.
        /// </summary>
        public static string PlotDataProxy_this_Trait {
            get {
                return ResourceManager.GetString("PlotDataProxy_this_Trait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The depth of the plot..
        /// </summary>
        public static string PlotDepth {
            get {
                return ResourceManager.GetString("PlotDepth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot increment:.
        /// </summary>
        public static string PlotIncrementColon {
            get {
                return ResourceManager.GetString("PlotIncrementColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot mode.
        /// </summary>
        public static string PlotMode {
            get {
                return ResourceManager.GetString("PlotMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot not in navigation path!.
        /// </summary>
        public static string PlotNotInNavigationPathErrorMessage {
            get {
                return ResourceManager.GetString("PlotNotInNavigationPathErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot position is not a recognized position!.
        /// </summary>
        public static string PlotPositionIsNotARecognizedPosition {
            get {
                return ResourceManager.GetString("PlotPositionIsNotARecognizedPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submap &apos;{0}&apos; does not exist in map &apos;{1}&apos;.
        /// </summary>
        public static string PlotSelectorViewModel_OnLightboxLoad_Submap__0__does_not_exist_in_map__1_ {
            get {
                return ResourceManager.GetString("PlotSelectorViewModel_OnLightboxLoad_Submap__0__does_not_exist_in_map__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plots per replication:.
        /// </summary>
        public static string PlotsPerReplicationColon {
            get {
                return ResourceManager.GetString("PlotsPerReplicationColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PLOTS WIDE:.
        /// </summary>
        public static string PlotsWideColon {
            get {
                return ResourceManager.GetString("PlotsWideColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot template.
        /// </summary>
        public static string PlotTemplate {
            get {
                return ResourceManager.GetString("PlotTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot text source:.
        /// </summary>
        public static string PlotTextSource {
            get {
                return ResourceManager.GetString("PlotTextSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot Width.
        /// </summary>
        public static string PlotWidth {
            get {
                return ResourceManager.GetString("PlotWidth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin.
        /// </summary>
        public static string Plugin {
            get {
                return ResourceManager.GetString("Plugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Interface Error.
        /// </summary>
        public static string Plugin_Interface_Error {
            get {
                return ResourceManager.GetString("Plugin_Interface_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Load Failed.
        /// </summary>
        public static string Plugin_Load_Failed {
            get {
                return ResourceManager.GetString("Plugin_Load_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin manifest can&apos;t be null..
        /// </summary>
        public static string Plugin_Plugin_The_plugin_manifest_can_t_be_null_ {
            get {
                return ResourceManager.GetString("Plugin_Plugin_The_plugin_manifest_can_t_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Repair Failed.
        /// </summary>
        public static string Plugin_Repair_Failed {
            get {
                return ResourceManager.GetString("Plugin_Repair_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file at path &apos;{0}&apos; could not be loaded..
        /// </summary>
        public static string PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__could_not_be_loaded_ {
            get {
                return ResourceManager.GetString("PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__could_not_be_loaded_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file at path &apos;{0}&apos; is not a .NET assembly or is missing a dependency..
        /// </summary>
        public static string PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__is_not_a__NET_assembly_or_is_missing_a_dependency_ {
            get {
                return ResourceManager.GetString("PluginAssemblyLoader_GetOrLoadAssembly_The_file_at_path__0__is_not_a__NET_assembly_or" +
                        "_is_missing_a_dependency_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Bundles.
        /// </summary>
        public static string PluginBundles {
            get {
                return ResourceManager.GetString("PluginBundles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A plugin root has not been configured..
        /// </summary>
        public static string PluginConfiguration_GetAssemblyPath_A_plugin_root_has_not_been_configured_ {
            get {
                return ResourceManager.GetString("PluginConfiguration_GetAssemblyPath_A_plugin_root_has_not_been_configured_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to Auto Connect Conditional Actions.
        /// </summary>
        public static string PluginCreator_WhenActivePlotCollectorChanges_Failed_to_Auto_Connect_Conditional_Actions {
            get {
                return ResourceManager.GetString("PluginCreator_WhenActivePlotCollectorChanges_Failed_to_Auto_Connect_Conditional_Actio" +
                        "ns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The configuration root doesn&apos;t point to an existing directory..
        /// </summary>
        public static string PluginHostConfiguration_ConfigurePaths_The_configuration_root_doesn_t_point_to_an_existing_directory_ {
            get {
                return ResourceManager.GetString("PluginHostConfiguration_ConfigurePaths_The_configuration_root_doesn_t_point_to_an_ex" +
                        "isting_directory_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The manifest root doesn&apos;t point to an existing directory..
        /// </summary>
        public static string PluginHostConfiguration_ConfigurePaths_The_manifest_root_doesn_t_point_to_an_existing_directory_ {
            get {
                return ResourceManager.GetString("PluginHostConfiguration_ConfigurePaths_The_manifest_root_doesn_t_point_to_an_existin" +
                        "g_directory_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugins root doesn&apos;t point to an existing directory..
        /// </summary>
        public static string PluginHostConfiguration_ConfigurePaths_The_plugins_root_doesn_t_point_to_an_existing_directory_ {
            get {
                return ResourceManager.GetString("PluginHostConfiguration_ConfigurePaths_The_plugins_root_doesn_t_point_to_an_existing" +
                        "_directory_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin &apos;{0}&apos; did not load in the expected time..
        /// </summary>
        public static string PluginLoader_LoadPlugins__0__did_not_load_in_the_expected_time {
            get {
                return ResourceManager.GetString("PluginLoader_LoadPlugins__0__did_not_load_in_the_expected_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The host configuration manifest root cannot be null or empty..
        /// </summary>
        public static string PluginLoader_PluginLoader_The_host_configuration_manifest_root_cannot_be_null_or_empty_ {
            get {
                return ResourceManager.GetString("PluginLoader_PluginLoader_The_host_configuration_manifest_root_cannot_be_null_or_emp" +
                        "ty_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The application encountered a fatal error and needs to restart. We apologize for the inconvenience.
        ///
        ///The following pieces of data may be helpful to support:
        ///
        ///{0}.
        /// </summary>
        public static string PluginManager_AttachmentErrorMessage {
            get {
                return ResourceManager.GetString("PluginManager_AttachmentErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An attachment error occurred in &apos;{0}&apos; with message: &apos;{1}&apos; at the time of error the last plugin invocation was: &apos;{2}&apos; on thread &apos;{3}&apos; at: &apos;{4}&apos;.
        /// </summary>
        public static string PluginManager_AttachmentErrorMessageVerbose {
            get {
                return ResourceManager.GetString("PluginManager_AttachmentErrorMessageVerbose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An incompatible plugin was detected.
        ///
        ///Device firmware is not compatible and needs to be updated..
        /// </summary>
        public static string PluginManager_IncompatibleAttachmentErrorMessage {
            get {
                return ResourceManager.GetString("PluginManager_IncompatibleAttachmentErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified type does not match the plugin interface type..
        /// </summary>
        public static string PluginRegistry_RegisterPlugin_The_specified_type_does_not_match_the_plugin_interface_type_ {
            get {
                return ResourceManager.GetString("PluginRegistry_RegisterPlugin_The_specified_type_does_not_match_the_plugin_interface" +
                        "_type_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin must be loaded before services can be registered..
        /// </summary>
        public static string PluginRegistry_RegisterService_The_plugin_must_be_loaded_before_services_can_be_registered_ {
            get {
                return ResourceManager.GetString("PluginRegistry_RegisterService_The_plugin_must_be_loaded_before_services_can_be_regi" +
                        "stered_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin must be registered before any services can be registered..
        /// </summary>
        public static string PluginRegistry_RegisterService_The_plugin_must_be_registered_before_any_services_can_be_registered_ {
            get {
                return ResourceManager.GetString("PluginRegistry_RegisterService_The_plugin_must_be_registered_before_any_services_can" +
                        "_be_registered_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The service&apos;s plugin cannot be null..
        /// </summary>
        public static string PluginRegistry_RegisterService_The_service_s_plugin_cannot_be_null_ {
            get {
                return ResourceManager.GetString("PluginRegistry_RegisterService_The_service_s_plugin_cannot_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified type does not match the type of the service interface..
        /// </summary>
        public static string PluginRegistry_RegisterService_The_specified_type_does_not_match_the_type_of_the_service_interface_ {
            get {
                return ResourceManager.GetString("PluginRegistry_RegisterService_The_specified_type_does_not_match_the_type_of_the_serv" +
                        "ice_interface_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugins.
        /// </summary>
        public static string Plugins {
            get {
                return ResourceManager.GetString("Plugins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin is missing files in the plugin directory..
        /// </summary>
        public static string PluginVerifier_CheckManifestDataFiles_The_plugin_is_missing_files_in_the_plugin_directory_ {
            get {
                return ResourceManager.GetString("PluginVerifier_CheckManifestDataFiles_The_plugin_is_missing_files_in_the_plugin_dire" +
                        "ctory_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is not active for &apos;{0}&apos;.
        /// </summary>
        public static string PluginVerifier_VerifyLicense_The_license_is_not_active_for__0__ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyLicense_The_license_is_not_active_for__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no available license..
        /// </summary>
        public static string PluginVerifier_VerifyLicense_There_is_no_available_license_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyLicense_There_is_no_available_license_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Manifest &apos;{0}&apos; Error: The assembly file could not be found..
        /// </summary>
        public static string PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_assembly_file_could_not_be_found_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_assembly_file_could_n" +
                        "ot_be_found_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Manifest &apos;{0}&apos; Error: The fully qualified creator name cannot be null..
        /// </summary>
        public static string PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_fully_qualified_creator_name_cannot_be_null_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_fully_qualified_creat" +
                        "or_name_cannot_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Manifest &apos;{0}&apos; Error: The script class name cannot be null..
        /// </summary>
        public static string PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_class_name_cannot_be_null_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_class_name_can" +
                        "not_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin Manifest &apos;{0}&apos; Error: The script file name cannot be null..
        /// </summary>
        public static string PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_file_name_cannot_be_null_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_file_name_cann" +
                        "ot_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin is missing some files and needs to be repaired..
        /// </summary>
        public static string PluginVerifier_VerifyManifest_The_plugin_is_missing_some_files_and_needs_to_be_repaired_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyManifest_The_plugin_is_missing_some_files_and_needs_to_be_repai" +
                        "red_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The plugin requires application version &apos;{0}&apos; or greater.
        /// </summary>
        public static string PluginVerifier_VerifyMelbevo_The_plugin_requires_application_version__0__or_greater_ {
            get {
                return ResourceManager.GetString("PluginVerifier_VerifyMelbevo_The_plugin_requires_application_version__0__or_greater_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Emulated Mode &amp; Spotless Deactivated.
        /// </summary>
        public static string PluginViewModel_EmulatedModeTitle {
            get {
                return ResourceManager.GetString("PluginViewModel_EmulatedModeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incompatible Firmware.
        /// </summary>
        public static string PluginViewModel_ToggleConnectionAsync_Incompatible_Firmware {
            get {
                return ResourceManager.GetString("PluginViewModel_ToggleConnectionAsync_Incompatible_Firmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This device is incompatible with the required firmware version &apos;{0}&apos;. Ensure you selected the correct device ..
        /// </summary>
        public static string PluginViewModel_ToggleConnectionAsync_This_device_is_incompatible_with_the_required_firmware_version___0___Ensure_you_selected_the_correct_device_ {
            get {
                return ResourceManager.GetString("PluginViewModel_ToggleConnectionAsync_This_device_is_incompatible_with_the_required" +
                        "_firmware_version___0___Ensure_you_selected_the_correct_device_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to +.
        /// </summary>
        public static string PlusSign {
            get {
                return ResourceManager.GetString("PlusSign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Possible Incompatible Device Firmware.
        /// </summary>
        public static string PossibleIncompatibleDeviceFirmware {
            get {
                return ResourceManager.GetString("PossibleIncompatibleDeviceFirmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Possible Incompatible Firmware File.
        /// </summary>
        public static string PossibleIncompatibleFirmwareFile {
            get {
                return ResourceManager.GetString("PossibleIncompatibleFirmwareFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Precision.
        /// </summary>
        public static string Precision {
            get {
                return ResourceManager.GetString("Precision", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Precision =  {0}.
        /// </summary>
        public static string PrecisionEqualsParam {
            get {
                return ResourceManager.GetString("PrecisionEqualsParam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preferences.
        /// </summary>
        public static string Preferences {
            get {
                return ResourceManager.GetString("Preferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application Cache.
        /// </summary>
        public static string PreferencesSetupViewModel_OnSelected_Application_Cache {
            get {
                return ResourceManager.GetString("PreferencesSetupViewModel_OnSelected_Application_Cache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup Log.
        /// </summary>
        public static string PreferencesViewModel_PreferencesViewModel_Backup_Log {
            get {
                return ResourceManager.GetString("PreferencesViewModel_PreferencesViewModel_Backup_Log", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        public static string PreferencesViewModel_PreferencesViewModel_Language {
            get {
                return ResourceManager.GetString("PreferencesViewModel_PreferencesViewModel_Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Units of measure.
        /// </summary>
        public static string PreferencesViewModel_PreferencesViewModel_Units_of_Measure {
            get {
                return ResourceManager.GetString("PreferencesViewModel_PreferencesViewModel_Units_of_Measure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preparing.
        /// </summary>
        public static string Preparing {
            get {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The packager did not signal that it started to print when expected.
        /// </summary>
        public static string PrintStartedTime_KincaidPackagerAttachment_KincaidPackagerAttachment {
            get {
                return ResourceManager.GetString("PrintStartedTime_KincaidPackagerAttachment_KincaidPackagerAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to QTY.
        /// </summary>
        public static string QTY {
            get {
                return ResourceManager.GetString("QTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ACTIVATE PLUGIN NOW.
        /// </summary>
        public static string Question_ActivatePluginNow {
            get {
                return ResourceManager.GetString("Question_ActivatePluginNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ?.
        /// </summary>
        public static string QuestionMark {
            get {
                return ResourceManager.GetString("QuestionMark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Note.
        /// </summary>
        public static string Quick_Note {
            get {
                return ResourceManager.GetString("Quick_Note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick Notes.
        /// </summary>
        public static string QuickNotes {
            get {
                return ResourceManager.GetString("QuickNotes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range.
        /// </summary>
        public static string Range {
            get {
                return ResourceManager.GetString("Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row/Columns are likely incorrect and need manual correction (This may indicate that there is a formatting error within the CSV file).
        /// </summary>
        public static string Range___Row_Columns_are_likely_incorrect_and_need_manual_correction___This_may_indicate_that_there_is_a_formatting_error_within_the_CSV_file_ {
            get {
                return ResourceManager.GetString("Range___Row_Columns_are_likely_incorrect_and_need_manual_correction___This_may_indic" +
                        "ate_that_there_is_a_formatting_error_within_the_CSV_file_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range/Row.
        /// </summary>
        public static string Range_Row {
            get {
                return ResourceManager.GetString("Range_Row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range Increment.
        /// </summary>
        public static string RangeIncrement {
            get {
                return ResourceManager.GetString("RangeIncrement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range increment:.
        /// </summary>
        public static string RangeIncrementColon {
            get {
                return ResourceManager.GetString("RangeIncrementColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range is out of bounds.
        /// </summary>
        public static string RangeIsOutOfBounds {
            get {
                return ResourceManager.GetString("RangeIsOutOfBounds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range is outside of the map boundary. PhysicalToDisplayConverter.CalculateDisplayRangePosition.
        /// </summary>
        public static string RangeIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRangePosition {
            get {
                return ResourceManager.GetString("RangeIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRangePosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range Row.
        /// </summary>
        public static string RangeRow {
            get {
                return ResourceManager.GetString("RangeRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ranges deep.
        /// </summary>
        public static string RangesDeep {
            get {
                return ResourceManager.GetString("RangesDeep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ranges deep should be greater than zero..
        /// </summary>
        public static string RangesDeepCanNotBeNegativeOrZero {
            get {
                return ResourceManager.GetString("RangesDeepCanNotBeNegativeOrZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ranges Deep:.
        /// </summary>
        public static string RangesDeepColon {
            get {
                return ResourceManager.GetString("RangesDeepColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RANGE/ROW:.
        /// </summary>
        public static string RangeSpaceRow {
            get {
                return ResourceManager.GetString("RangeSpaceRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rating.
        /// </summary>
        public static string Rating {
            get {
                return ResourceManager.GetString("Rating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reading File.
        /// </summary>
        public static string ReadingFile {
            get {
                return ResourceManager.GetString("ReadingFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to REAL TIME WEIGHT.
        /// </summary>
        public static string RealTimeWeightQuadName {
            get {
                return ResourceManager.GetString("RealTimeWeightQuadName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A minimum of 100 MB is required. We recommend at least 1 GB of free disk space..
        /// </summary>
        public static string RecommendedFreeDiskSpaceForHarvestDescription {
            get {
                return ResourceManager.GetString("RecommendedFreeDiskSpaceForHarvestDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register at.
        /// </summary>
        public static string RegisterAt {
            get {
                return ResourceManager.GetString("RegisterAt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registration Key.
        /// </summary>
        public static string RegistrationKey {
            get {
                return ResourceManager.GetString("RegistrationKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Weight from Weigh Bucket 1.
        /// </summary>
        public static string RemoveWeightFromWeighBucket1 {
            get {
                return ResourceManager.GetString("RemoveWeightFromWeighBucket1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Weight from Weigh Bucket 2.
        /// </summary>
        public static string RemoveWeightFromWeighBucket2 {
            get {
                return ResourceManager.GetString("RemoveWeightFromWeighBucket2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repetitive.
        /// </summary>
        public static string Repetitive {
            get {
                return ResourceManager.GetString("Repetitive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repetitive =  {0}.
        /// </summary>
        public static string RepetitiveEqualsParam {
            get {
                return ResourceManager.GetString("RepetitiveEqualsParam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repetitive ID.
        /// </summary>
        public static string RepetitiveIdDisplayName {
            get {
                return ResourceManager.GetString("RepetitiveIdDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repetitive Identifier.
        /// </summary>
        public static string RepetitiveIdentifierDisplayName {
            get {
                return ResourceManager.GetString("RepetitiveIdentifierDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replications Increment:.
        /// </summary>
        public static string ReplicationIncrementColon {
            get {
                return ResourceManager.GetString("ReplicationIncrementColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifier Filter.
        /// </summary>
        public static string ReservedIdentifiers_IdentifierFilter_Identifier_Filter {
            get {
                return ResourceManager.GetString("ReservedIdentifiers_IdentifierFilter_Identifier_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RESETTING TO FACTORY DEFAULTS.
        /// </summary>
        public static string ResettingToFactoryDefaultsMessage {
            get {
                return ResourceManager.GetString("ResettingToFactoryDefaultsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resume.
        /// </summary>
        public static string Resume {
            get {
                return ResourceManager.GetString("Resume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repetitive value is not correct..
        /// </summary>
        public static string ResumeHarvest_IncorrectNavigationOrderErrorMessage {
            get {
                return ResourceManager.GetString("ResumeHarvest_IncorrectNavigationOrderErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retract 1.
        /// </summary>
        public static string Retract1 {
            get {
                return ResourceManager.GetString("Retract1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrieving settings.
        /// </summary>
        public static string RetrievingSettings {
            get {
                return ResourceManager.GetString("RetrievingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RIGHT.
        /// </summary>
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RIGHT .
        /// </summary>
        public static string Right_Space {
            get {
                return ResourceManager.GetString("Right_Space", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right Actuator 1.
        /// </summary>
        public static string RightActuator1Eq48 {
            get {
                return ResourceManager.GetString("RightActuator1Eq48", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right Actuator 2.
        /// </summary>
        public static string RightActuator2Eq49 {
            get {
                return ResourceManager.GetString("RightActuator2Eq49", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to )|.
        /// </summary>
        public static string RightParen {
            get {
                return ResourceManager.GetString("RightParen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row.
        /// </summary>
        public static string Row {
            get {
                return ResourceManager.GetString("Row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row Increment.
        /// </summary>
        public static string RowIncrement {
            get {
                return ResourceManager.GetString("RowIncrement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row Increment:.
        /// </summary>
        public static string RowIncrementColon {
            get {
                return ResourceManager.GetString("RowIncrementColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row {0} is not in a valid format. PhysicalToDisplayConverter.CalculateDisplayRowFourRow.
        /// </summary>
        public static string RowIsNotInAValidFormat_PhysicalToDisplayConverter_CalculateDisplayRowFourRow {
            get {
                return ResourceManager.GetString("RowIsNotInAValidFormat_PhysicalToDisplayConverter_CalculateDisplayRowFourRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row is out of bounds.
        /// </summary>
        public static string RowIsOutOfBounds {
            get {
                return ResourceManager.GetString("RowIsOutOfBounds", resourceCulture);
            }
        }
    }
}

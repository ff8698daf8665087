namespace ELBELIA.Alta.Properties {
    using System;
    
    
    public partial class Resource {
        
        /// <summary>
        ///   Looks up a localized string similar to The circular pattern navigator does not support up or down as the secondary navigation directions..
        /// </summary>
        public static string TheCircularPatternNavigatorDoesNotSupportUpOrDownAsSecondaryDirections {
            get {
                return ResourceManager.GetString("TheCircularPatternNavigatorDoesNotSupportUpOrDownAsSecondaryDirections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The first trait does not exist!.
        /// </summary>
        public static string TheFirstTraitDoesNotExist_ {
            get {
                return ResourceManager.GetString("TheFirstTraitDoesNotExist_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The identifier configuration can not be changed when a map is not loaded or the current map contains collected data..
        /// </summary>
        public static string TheIdentifierConfigurationCanNotBeChangedWhenAMapIsNotLoaded {
            get {
                return ResourceManager.GetString("TheIdentifierConfigurationCanNotBeChangedWhenAMapIsNotLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The identifier does not exist!.
        /// </summary>
        public static string TheIdentifierDoesNotExist {
            get {
                return ResourceManager.GetString("TheIdentifierDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifer.
        /// </summary>
        public static string THEListView_LoadIdentifierColumns_Identifier {
            get {
                return ResourceManager.GetString("THEListView_LoadIdentifierColumns_Identifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait.
        /// </summary>
        public static string THEListView_LoadTraitColumns_Trait {
            get {
                return ResourceManager.GetString("THEListView_LoadTraitColumns_Trait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The map size must be set before calling .Start().
        /// </summary>
        public static string TheMapSizeMustBeSetBeforeCallingStart {
            get {
                return ResourceManager.GetString("TheMapSizeMustBeSetBeforeCallingStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There are no exportable attributes!.
        /// </summary>
        public static string There_are_no_exportable_attributes {
            get {
                return ResourceManager.GetString("There_are_no_exportable_attributes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The second trait does not exist!.
        /// </summary>
        public static string TheSecondTraitDoesNotExist {
            get {
                return ResourceManager.GetString("TheSecondTraitDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified file does not have an extension..
        /// </summary>
        public static string TheSpecifiedFileDoesNotHaveAnExtension {
            get {
                return ResourceManager.GetString("TheSpecifiedFileDoesNotHaveAnExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The starting primary and starting secondary directions must be set before calling .Start().
        /// </summary>
        public static string TheStartingPrimaryAndSecondaryDirectionsMustBeSetBeforeCallingStart {
            get {
                return ResourceManager.GetString("TheStartingPrimaryAndSecondaryDirectionsMustBeSetBeforeCallingStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The starting primary direction can not match the starting secondary direction.\r\nStarting primary direction is &apos;{0}&apos; and starting secondary direction is &apos;{1}&apos;..
        /// </summary>
        public static string TheStartingPrimaryDirectionCanNotMatchTheStartingSecondaryDirection_Navigator_Navigator {
            get {
                return ResourceManager.GetString("TheStartingPrimaryDirectionCanNotMatchTheStartingSecondaryDirection_Navigator_Navigator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Toolbox failed to load..
        /// </summary>
        public static string TheToolboxFailedToLoad_LightboxLaunchViewModel_Launch {
            get {
                return ResourceManager.GetString("TheToolboxFailedToLoad_LightboxLaunchViewModel_Launch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of milliseconds to wait for the packager to respond before showing the error.
        /// </summary>
        public static string TheValueInMillisecondsToWaitBeforeShowingAnErrorMessageThatThePackagerDidNotRespond {
            get {
                return ResourceManager.GetString("TheValueInMillisecondsToWaitBeforeShowingAnErrorMessageThatThePackagerDidNotRespo" +
                        "nd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of milliseconds to wait for the packager to respond before going into an error state.
        /// </summary>
        public static string TheValueInMillisecondsToWaitBeforeSignalingAnErrorThatThePackagerDidNotRespond {
            get {
                return ResourceManager.GetString("TheValueInMillisecondsToWaitBeforeSignalingAnErrorThatThePackagerDidNotRespond", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tilt Calibration Reset.
        /// </summary>
        public static string TiltCalibrationReset_TiltResetPanelItem_DisplayName {
            get {
                return ResourceManager.GetString("TiltCalibrationReset_TiltResetPanelItem_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout waiting for packager ready, make sure the bag is clear, the printer is ready and press &apos;Retry&apos; to try again..
        /// </summary>
        public static string TimeoutWaitingForPackagerReadyClearBagReadyPrinterAndPressRetryToTryAgain {
            get {
                return ResourceManager.GetString("TimeoutWaitingForPackagerReadyClearBagReadyPrinterAndPressRetryToTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout waiting to disable!.
        /// </summary>
        public static string TimeoutWaitingToDisable {
            get {
                return ResourceManager.GetString("TimeoutWaitingToDisable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Toolbar Position.
        /// </summary>
        public static string ToolbarPosition {
            get {
                return ResourceManager.GetString("ToolbarPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many observers. There are {0} observers and there are {1} collectors in the collection..
        /// </summary>
        public static string TooManyObserversMoreThanMapSizeError {
            get {
                return ResourceManager.GetString("TooManyObserversMoreThanMapSizeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to to recieve an unlock for using a 3G or 4G disk.
        /// </summary>
        public static string ToReceiveUnlockCode {
            get {
                return ResourceManager.GetString("ToReceiveUnlockCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait.
        /// </summary>
        public static string Trait {
            get {
                return ResourceManager.GetString("Trait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string Trait_Import_Enabled {
            get {
                return ResourceManager.GetString("Trait_Import_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait must be prefixed with the &quot;{0}&quot; PickListPrefix when using data exporter..
        /// </summary>
        public static string Trait_must_be_prefixed_with_the_PickListPrefix {
            get {
                return ResourceManager.GetString("Trait_must_be_prefixed_with_the_PickListPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Value..
        /// </summary>
        public static string TraitDataViewModel_this_Invalid_Trait_Value {
            get {
                return ResourceManager.GetString("TraitDataViewModel_this_Invalid_Trait_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text: Default value is limited to {0} characters.
        /// </summary>
        public static string TraitDefaultValueLengthError {
            get {
                return ResourceManager.GetString("TraitDefaultValueLengthError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The existing trait {0} has note taking data applied to it and without a selection list it will not show up on the notes page..
        /// </summary>
        public static string TraitHasExistingNoteTakingDataFormat {
            get {
                return ResourceManager.GetString("TraitHasExistingNoteTakingDataFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Trait is invalid and cannot be saved..
        /// </summary>
        public static string TraitIsInvalidAndCannotBeSaved {
            get {
                return ResourceManager.GetString("TraitIsInvalidAndCannotBeSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pick List: Only {0} Per Lines are allowed..
        /// </summary>
        public static string TraitLengthError {
            get {
                return ResourceManager.GetString("TraitLengthError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred updating the map..
        /// </summary>
        public static string TraitManagerViewModel_ConfirmDeleteTrait_Delete_Map_Error_Occurred {
            get {
                return ResourceManager.GetString("TraitManagerViewModel_ConfirmDeleteTrait_Delete_Map_Error_Occurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are about to delete a trait: &apos;{0}&apos;
        ///This cannot be undone.
        ///
        ///Are you sure you want to continue?.
        /// </summary>
        public static string TraitManagerViewModel_DeleteTrait_You_are_about_to_delete_a_trait___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_ {
            get {
                return ResourceManager.GetString("TraitManagerViewModel_DeleteTrait_You_are_about_to_delete_a_trait___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name: {0}.
        /// </summary>
        public static string TraitName {
            get {
                return ResourceManager.GetString("TraitName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Traits.
        /// </summary>
        public static string Traits {
            get {
                return ResourceManager.GetString("Traits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy &quot;{0}&quot;.
        /// </summary>
        public static string TraitsViewModel_OnLightboxLoad____Copy {
            get {
                return ResourceManager.GetString("TraitsViewModel_OnLightboxLoad____Copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add New Trait.
        /// </summary>
        public static string TraitsViewModel_OnLightboxLoad_Add_New_Trait {
            get {
                return ResourceManager.GetString("TraitsViewModel_OnLightboxLoad_Add_New_Trait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit - {0}.
        /// </summary>
        public static string TraitsViewModel_OnLightboxLoad_Edit____0_ {
            get {
                return ResourceManager.GetString("TraitsViewModel_OnLightboxLoad_Edit____0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default Value: must be less than {0} characters.
        /// </summary>
        public static string TraitsViewModel_this_Default_value_must_be_less_than_length {
            get {
                return ResourceManager.GetString("TraitsViewModel_this_Default_value_must_be_less_than_length", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rating: Trait rating must fall between [{0}-{1}].
        /// </summary>
        public static string TraitsViewModel_this_Invalid_rating {
            get {
                return ResourceManager.GetString("TraitsViewModel_this_Invalid_rating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name: This name is already in use by another trait. Please enter a unique trait name..
        /// </summary>
        public static string TraitsViewModel_this_Trait_name_already_exists {
            get {
                return ResourceManager.GetString("TraitsViewModel_this_Trait_name_already_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name: Trait name is required..
        /// </summary>
        public static string TraitsViewModel_this_Trait_name_required {
            get {
                return ResourceManager.GetString("TraitsViewModel_this_Trait_name_required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Visible.
        /// </summary>
        public static string TraitsVisible {
            get {
                return ResourceManager.GetString("TraitsVisible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait Template Error.
        /// </summary>
        public static string TraitTemplateErrorCaption {
            get {
                return ResourceManager.GetString("TraitTemplateErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Two samples size of different Moisture are required..
        /// </summary>
        public static string Two_samples_of_different_Moisture_are_required {
            get {
                return ResourceManager.GetString("Two_samples_of_different_Moisture_are_required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type::.
        /// </summary>
        public static string TypeColon {
            get {
                return ResourceManager.GetString("TypeColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type={0}&amp;.
        /// </summary>
        public static string TypeEqualsParam {
            get {
                return ResourceManager.GetString("TypeEqualsParam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type=&quot;{0}&quot;.
        /// </summary>
        public static string TypeEqualsParameter_ToString_ {
            get {
                return ResourceManager.GetString("TypeEqualsParameter_ToString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Typical configurations:.
        /// </summary>
        public static string Typical_configurations_ {
            get {
                return ResourceManager.GetString("Typical_configurations_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to find lightbox.
        /// </summary>
        public static string UnableToFindLightbox {
            get {
                return ResourceManager.GetString("UnableToFindLightbox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to get visual for analysis. The visual is not ready..
        /// </summary>
        public static string UnableToGetVisualForAnalysis {
            get {
                return ResourceManager.GetString("UnableToGetVisualForAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The following error occurred while processing the analysis:.
        /// </summary>
        public static string UnableToProcessAnalysis_ {
            get {
                return ResourceManager.GetString("UnableToProcessAnalysis_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please configure the grain gage for grain compensation first..
        /// </summary>
        public static string UnableToResumeWithoutGrainGage {
            get {
                return ResourceManager.GetString("UnableToResumeWithoutGrainGage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unauthorized Access Exception.
        /// </summary>
        public static string UnauthorizedAccessException {
            get {
                return ResourceManager.GetString("UnauthorizedAccessException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unhandled error has occurred in the database..
        /// </summary>
        public static string UnhandledErrorInDatabase {
            get {
                return ResourceManager.GetString("UnhandledErrorInDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Units.
        /// </summary>
        public static string Units_ExcelMapExporter {
            get {
                return ResourceManager.GetString("Units_ExcelMapExporter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Units.
        /// </summary>
        public static string UnitSetupViewModel_UnitSetupViewModel_Units {
            get {
                return ResourceManager.GetString("UnitSetupViewModel_UnitSetupViewModel_Units", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown collect order error. Illegian navigation order: &apos;{0}&apos;..
        /// </summary>
        public static string UnknownCollectOrderError {
            get {
                return ResourceManager.GetString("UnknownCollectOrderError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown collect order directions.
        /// </summary>
        public static string UnknownNavigationDirectionError {
            get {
                return ResourceManager.GetString("UnknownNavigationDirectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown navigation pattern error. Illegian navigation order: &apos;{0}&apos;..
        /// </summary>
        public static string UnknownNavigationPatternError {
            get {
                return ResourceManager.GetString("UnknownNavigationPatternError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown plotKeySeq.
        /// </summary>
        public static string UnknownPlotKeySeq_Parameter_HarvestListView_GetProxyInfo {
            get {
                return ResourceManager.GetString("UnknownPlotKeySeq_Parameter_HarvestListView_GetProxyInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Trait Type: &quot;{0}&quot;.
        /// </summary>
        public static string UnknownTraitType__0 {
            get {
                return ResourceManager.GetString("UnknownTraitType__0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait: Unknown Trait Type [{0}].
        /// </summary>
        public static string UnknownTraitType_Trait_TypeAsText {
            get {
                return ResourceManager.GetString("UnknownTraitType_Trait_TypeAsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlock Code.
        /// </summary>
        public static string UnlockCode {
            get {
                return ResourceManager.GetString("UnlockCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        public static string UpdateButtonText {
            get {
                return ResourceManager.GetString("UpdateButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updated.
        /// </summary>
        public static string Updated {
            get {
                return ResourceManager.GetString("Updated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating Firmware.
        /// </summary>
        public static string UpdatingFirmware {
            get {
                return ResourceManager.GetString("UpdatingFirmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error has occurred while updating module firmare for module &apos;{0}&apos;..
        /// </summary>
        public static string UpdatingModuleFirmwareViewModel_Update_Update_firmware_error_on_module__0_ {
            get {
                return ResourceManager.GetString("UpdatingModuleFirmwareViewModel_Update_Update_firmware_error_on_module__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upgrade License.
        /// </summary>
        public static string UpgradeLicense {
            get {
                return ResourceManager.GetString("UpgradeLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Demo Mode.
        /// </summary>
        public static string UseDemoMode {
            get {
                return ResourceManager.GetString("UseDemoMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Emulator.
        /// </summary>
        public static string UseEmulatorButton {
            get {
                return ResourceManager.GetString("UseEmulatorButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Local Curve.
        /// </summary>
        public static string UseLocalCurve {
            get {
                return ResourceManager.GetString("UseLocalCurve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Grain Gage Curve.
        /// </summary>
        public static string UserGrainGageCurve {
            get {
                return ResourceManager.GetString("UserGrainGageCurve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the cycle button to run more samples with this curve. Results will show in this window..
        /// </summary>
        public static string UseTheCycleButtonToRunMoreSamplesWithThisCurveResultsWillShowInThisWindow {
            get {
                return ResourceManager.GetString("UseTheCycleButtonToRunMoreSamplesWithThisCurveResultsWillShowInThisWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use the plus icon to add additional points to the curve..
        /// </summary>
        public static string UseThePlusIconToAddAdditionalPointsToTheCurve {
            get {
                return ResourceManager.GetString("UseThePlusIconToAddAdditionalPointsToTheCurve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait: Length is limited to {0} characters.
        /// </summary>
        public static string ValueExceedsLength {
            get {
                return ResourceManager.GetString("ValueExceedsLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        public static string Vertical {
            get {
                return ResourceManager.GetString("Vertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 3.
        /// </summary>
        public static string VerticalSeparator {
            get {
                return ResourceManager.GetString("VerticalSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;View.
        /// </summary>
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to and.
        /// </summary>
        public static string ViewModelText_and {
            get {
                return ResourceManager.GetString("ViewModelText_and", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Voltage.
        /// </summary>
        public static string Voltage {
            get {
                return ResourceManager.GetString("Voltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Volts.
        /// </summary>
        public static string Volts {
            get {
                return ResourceManager.GetString("Volts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning received from - {0}.
        /// </summary>
        public static string WarningPanelViewModel_DeviceWarningOccurred_Warning_received_from___0_ {
            get {
                return ResourceManager.GetString("WarningPanelViewModel_DeviceWarningOccurred_Warning_received_from___0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left Tare Warning.
        /// </summary>
        public static string WarningPanelViewModel_OnTareWarning___Tare_Warning_ {
            get {
                return ResourceManager.GetString("WarningPanelViewModel_OnTareWarning___Tare_Warning_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} {1} is out of tare: {2}.
        /// </summary>
        public static string WarningPanelViewModel_OnTareWarning__0___1__is_out_of_tare___2___ {
            get {
                return ResourceManager.GetString("WarningPanelViewModel_OnTareWarning__0___1__is_out_of_tare___2___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Tare Warning.
        /// </summary>
        public static string WarningPanelViewModel_OnTareWarning_Tare_Warning {
            get {
                return ResourceManager.GetString("WarningPanelViewModel_OnTareWarning_Tare_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized website URL.
        /// </summary>
        public static string WebsiteUrlAllalix {
            get {
                return ResourceManager.GetString("WebsiteUrlAllalix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weight.
        /// </summary>
        public static string Weight {
            get {
                return ResourceManager.GetString("Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weight for sample:.
        /// </summary>
        public static string Weight_for_sample_ {
            get {
                return ResourceManager.GetString("Weight_for_sample_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weight(in kg).
        /// </summary>
        public static string Weight1 {
            get {
                return ResourceManager.GetString("Weight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weight Calibration.
        /// </summary>
        public static string WeightCalibration {
            get {
                return ResourceManager.GetString("WeightCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weight Settings.
        /// </summary>
        public static string WeightSettingsViewModel_Header_Weight_Settings {
            get {
                return ResourceManager.GetString("WeightSettingsViewModel_Header_Weight_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Weight.
        /// </summary>
        public static string WeightSettingsViewModel_MaximumWeightDisplayName_Maximum_Weight {
            get {
                return ResourceManager.GetString("WeightSettingsViewModel_MaximumWeightDisplayName_Maximum_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Weight.
        /// </summary>
        public static string WeightSettingsViewModel_MinimumWeightDisplayName_Minimum_Weight {
            get {
                return ResourceManager.GetString("WeightSettingsViewModel_MinimumWeightDisplayName_Minimum_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to What is your starting location?.
        /// </summary>
        public static string WhatIsYourStartingLocation {
            get {
                return ResourceManager.GetString("WhatIsYourStartingLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When setup is called on &apos;{0}&apos; with an edit type of &apos;Copy&apos;, a trait must also be provided..
        /// </summary>
        public static string When_setup_is_called_on__0__with_an_edit_type_of__Copy__a_trait_must_also_be_provided {
            get {
                return ResourceManager.GetString("When_setup_is_called_on__0__with_an_edit_type_of__Copy__a_trait_must_also_be_provided", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to When setup is called on &apos;{0}&apos; with an edit type of &apos;Edit&apos;, a trait must also be provided..
        /// </summary>
        public static string When_setup_is_called_on__0__with_an_edit_type_of__Edit__a_trait_must_also_be_provided {
            get {
                return ResourceManager.GetString("When_setup_is_called_on__0__with_an_edit_type_of__Edit__a_trait_must_also_be_provi" +
                        "ded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to cancel the exporting operation?.
        /// </summary>
        public static string WouldYouLikeToCancelExport {
            get {
                return ResourceManager.GetString("WouldYouLikeToCancelExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to configure the connected grain gage as a left grain gage?.
        /// </summary>
        public static string WouldYouLikeToConfigureTheConnectedGrainGageAsALeftGrainGage {
            get {
                return ResourceManager.GetString("WouldYouLikeToConfigureTheConnectedGrainGageAsALeftGrainGage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to configure the connected grain gage as a right grain gage? (Double HM800 Creator - when connection fails).
        /// </summary>
        public static string WouldYouLikeToConfigureTheConnectedGrainGageAsARightGrainGage_DoubleHM800Creator_WhenConnectionFails_ {
            get {
                return ResourceManager.GetString("WouldYouLikeToConfigureTheConnectedGrainGageAsARightGrainGage_DoubleHM800Creator_W" +
                        "henConnectionFails_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extensible Markup Language Document.
        /// </summary>
        public static string XmlExtension {
            get {
                return ResourceManager.GetString("XmlExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &amp;Yes.
        /// </summary>
        public static string Yes_Button_Text {
            get {
                return ResourceManager.GetString("Yes_Button_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to YES.
        /// </summary>
        public static string YesInCaps {
            get {
                return ResourceManager.GetString("YesInCaps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yield.
        /// </summary>
        public static string Yield {
            get {
                return ResourceManager.GetString("Yield", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yield Settings.
        /// </summary>
        public static string YieldSettings {
            get {
                return ResourceManager.GetString("YieldSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yield Settings.
        /// </summary>
        public static string YieldSettingsViewModel_Header_Yield_Settings {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_Header_Yield_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Yield.
        /// </summary>
        public static string YieldSettingsViewModel_MaximumYieldDisplayName_Maximum_Yield {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_MaximumYieldDisplayName_Maximum_Yield", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Yield.
        /// </summary>
        public static string YieldSettingsViewModel_MinimumYieldDisplayName_Minimum_Yield {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_MinimumYieldDisplayName_Minimum_Yield", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot Width.
        /// </summary>
        public static string YieldSettingsViewModel_PlotWidthDisplayName_Plot_Width {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_PlotWidthDisplayName_Plot_Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard Bulk Density.
        /// </summary>
        public static string YieldSettingsViewModel_StandardBulkDensityDisplayName_Standard_BulkDensity {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_StandardBulkDensityDisplayName_Standard_BulkDensity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard Moisture.
        /// </summary>
        public static string YieldSettingsViewModel_StandardMoistureDisplayName_Standard_Moisture {
            get {
                return ResourceManager.GetString("YieldSettingsViewModel_StandardMoistureDisplayName_Standard_Moisture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yield Units.
        /// </summary>
        public static string YieldUnits {
            get {
                return ResourceManager.GetString("YieldUnits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: Please enter a positive (non-zero) number..
        /// </summary>
        public static string ZeroOrNegativeNumberError {
            get {
                return ResourceManager.GetString("ZeroOrNegativeNumberError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Z To A.
        /// </summary>
        public static string ZToASort {
            get {
                return ResourceManager.GetString("ZToASort", resourceCulture);
            }
        }
    }
}

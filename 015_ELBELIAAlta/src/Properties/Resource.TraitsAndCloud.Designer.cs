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
        
        /// <summary>
        ///   Looks up a localized string similar to Abort.
        /// </summary>
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign in or select an account.
        /// </summary>
        public static string AboutScreenViewModel_SignInOrSelectAccountToastMessageText {
            get {
                return ResourceManager.GetString("AboutScreenViewModel_SignInOrSelectAccountToastMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Admin.
        /// </summary>
        public static string Admin {
            get {
                return ResourceManager.GetString("Admin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Something went wrong while importing the file.
        /// </summary>
        public static string AppDropTarget_Drop_Something_went_wrong_while_importing_the_file {
            get {
                return ResourceManager.GetString("AppDropTarget_Drop_Something_went_wrong_while_importing_the_file", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup logging will not occur during data collection..
        /// </summary>
        public static string BackupLogManager_Backup_logging_will_not_occur_during_data_collection_ {
            get {
                return ResourceManager.GetString("BackupLogManager_Backup_logging_will_not_occur_during_data_collection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Session ID.
        /// </summary>
        public static string BuiltInSessionService_BuiltInSessionService_Session_ID {
            get {
                return ResourceManager.GetString("BuiltInSessionService_BuiltInSessionService_Session_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External User.
        /// </summary>
        public static string CloudUserItem_External_User {
            get {
                return ResourceManager.GetString("CloudUserItem_External_User", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Collection Setup.
        /// </summary>
        public static string Collection_Setup {
            get {
                return ResourceManager.GetString("Collection_Setup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create New.
        /// </summary>
        public static string Create_New {
            get {
                return ResourceManager.GetString("Create_New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cycling.
        /// </summary>
        public static string Cycling {
            get {
                return ResourceManager.GetString("Cycling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data Sources.
        /// </summary>
        public static string Data_Sources {
            get {
                return ResourceManager.GetString("Data_Sources", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TestWeight data was expected but was not received.
        /// </summary>
        public static string DatasourceAggregator_OnPlotCompleted_TestWeight_data_was_expected_but_was_not_received {
            get {
                return ResourceManager.GetString("DatasourceAggregator_OnPlotCompleted_TestWeight_data_was_expected_but_was_not_received", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete From Cloud.
        /// </summary>
        public static string DeleteFromCloud {
            get {
                return ResourceManager.GetString("DeleteFromCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Local Copy.
        /// </summary>
        public static string Delete_Local_Copy {
            get {
                return ResourceManager.GetString("Delete_Local_Copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discard.
        /// </summary>
        public static string Discard {
            get {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editor.
        /// </summary>
        public static string Editor {
            get {
                return ResourceManager.GetString("Editor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Notifying Plot Data Saved.
        /// </summary>
        public static string ErrorNotifyingPlotDataSaved {
            get {
                return ResourceManager.GetString("ErrorNotifyingPlotDataSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Notifying Sub Cycle Data Saved.
        /// </summary>
        public static string ErrorNotifyingSubCycleDataSaved {
            get {
                return ResourceManager.GetString("ErrorNotifyingSubCycleDataSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Cycle Data.
        /// </summary>
        public static string ErrorSavingCycleData {
            get {
                return ResourceManager.GetString("ErrorSavingCycleData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Cycle Data To Backup Log.
        /// </summary>
        public static string ErrorSavingCycleDataToBackupLog {
            get {
                return ResourceManager.GetString("ErrorSavingCycleDataToBackupLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Cycle Data To Map.
        /// </summary>
        public static string ErrorSavingCycleDataToMap {
            get {
                return ResourceManager.GetString("ErrorSavingCycleDataToMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Plot Data.
        /// </summary>
        public static string ErrorSavingPlotData {
            get {
                return ResourceManager.GetString("ErrorSavingPlotData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Plot Data To Backup Log.
        /// </summary>
        public static string ErrorSavingPlotDataToBackupLog {
            get {
                return ResourceManager.GetString("ErrorSavingPlotDataToBackupLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Plot Data To Map.
        /// </summary>
        public static string ErrorSavingPlotDataToMap {
            get {
                return ResourceManager.GetString("ErrorSavingPlotDataToMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Sub Cycle Data.
        /// </summary>
        public static string ErrorSavingSubCycleData {
            get {
                return ResourceManager.GetString("ErrorSavingSubCycleData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Sub Cycle Data To Backup Log.
        /// </summary>
        public static string ErrorSavingSubCycleDataToBackupLog {
            get {
                return ResourceManager.GetString("ErrorSavingSubCycleDataToBackupLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Saving Sub Cycle Data To Map.
        /// </summary>
        public static string ErrorSavingSubCycleDataToMap {
            get {
                return ResourceManager.GetString("ErrorSavingSubCycleDataToMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Importing.
        /// </summary>
        public static string Importing {
            get {
                return ResourceManager.GetString("Importing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to load the users that share your organization.
        /// </summary>
        public static string InviteUsersToProjectViewModel_Failed_to_load_the_users_that_share_your_organization {
            get {
                return ResourceManager.GetString("InviteUsersToProjectViewModel_Failed_to_load_the_users_that_share_your_organization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading users.
        /// </summary>
        public static string InviteUsersToProjectViewModel_Loading_users {
            get {
                return ResourceManager.GetString("InviteUsersToProjectViewModel_Loading_users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users haven't been invited yet. Are you sure you want to cancel?.
        /// </summary>
        public static string InviteUsersToProjectViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_ {
            get {
                return ResourceManager.GetString("InviteUsersToProjectViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subscription users could not be loaded. You may need to sign in to your account again..
        /// </summary>
        public static string InviteUsersToProjectViewModels_Subscription_users_could_not_be_loaded__You_may_need_to_sign_in_to_your_account_again_ {
            get {
                return ResourceManager.GetString("InviteUsersToProjectViewModels_Subscription_users_could_not_be_loaded__You_may_need_to_sign_in_to_your_account_again_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keep In Cloud.
        /// </summary>
        public static string KeepInCloud {
            get {
                return ResourceManager.GetString("KeepInCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave Cloud Project.
        /// </summary>
        public static string LeaveCloudProject {
            get {
                return ResourceManager.GetString("LeaveCloudProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit harvest to manage the logged in user.
        /// </summary>
        public static string LicensingViewModel_Exit_harvest_to_manage_the_logged_in_user {
            get {
                return ResourceManager.GetString("LicensingViewModel_Exit_harvest_to_manage_the_logged_in_user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Account.
        /// </summary>
        public static string LicensingViewModel_Select_Account {
            get {
                return ResourceManager.GetString("LicensingViewModel_Select_Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select License.
        /// </summary>
        public static string LicensingViewModel_Select_License {
            get {
                return ResourceManager.GetString("LicensingViewModel_Select_License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading map project.
        /// </summary>
        public static string Loading_map_project {
            get {
                return ResourceManager.GetString("Loading_map_project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diagnostic check: collection may continue.
        /// </summary>
        public static string MainMenuViewModel_DiagnosticCheck_MayContinue {
            get {
                return ResourceManager.GetString("MainMenuViewModel_DiagnosticCheck_MayContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Diagnostic check.
        /// </summary>
        public static string MainMenuViewModel_DiagnosticCheck_MayContinue_Title {
            get {
                return ResourceManager.GetString("MainMenuViewModel_DiagnosticCheck_MayContinue_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        public static string MainWindowViewModel_Home {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Users.
        /// </summary>
        public static string ManageUsers {
            get {
                return ResourceManager.GetString("ManageUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage users error.
        /// </summary>
        public static string ManageUsers_Error {
            get {
                return ResourceManager.GetString("ManageUsers_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully imported {0}.
        /// </summary>
        public static string MapProjectImportService_Successfully_imported__0_ {
            get {
                return ResourceManager.GetString("MapProjectImportService_Successfully_imported__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Later.
        /// </summary>
        public static string MapProjectManager_Sync_Later {
            get {
                return ResourceManager.GetString("MapProjectManager_Sync_Later", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync Now.
        /// </summary>
        public static string MapProjectManager_Sync_Now {
            get {
                return ResourceManager.GetString("MapProjectManager_Sync_Now", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync in Background.
        /// </summary>
        public static string MapProjectManager_Sync_in_Background {
            get {
                return ResourceManager.GetString("MapProjectManager_Sync_in_Background", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The map project could not be opened.
        /// </summary>
        public static string MapProjectManager_The_map_project_could_not_be_opened {
            get {
                return ResourceManager.GetString("MapProjectManager_The_map_project_could_not_be_opened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The map project is ready to open. Additional data may need to be synchronized. Would you like to synchronize now?.
        /// </summary>
        public static string MapProjectManager_The_map_project_is_ready_to_open__Additional_data_may_need_to_be_synchronized__Would_you_like_to_synchronize_now_ {
            get {
                return ResourceManager.GetString("MapProjectManager_The_map_project_is_ready_to_open__Additional_data_may_need_to_be_synchronized__Would_you_like_to_synchronize_now_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License required to create cloud projects.
        /// </summary>
        public static string MapProjectManager__License_required_to_create_cloud_projects {
            get {
                return ResourceManager.GetString("MapProjectManager__License_required_to_create_cloud_projects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin license not found.
        /// </summary>
        public static string MelbevoLicenseManager_PluginLicenseNotFoundCaption {
            get {
                return ResourceManager.GetString("MelbevoLicenseManager_PluginLicenseNotFoundCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} version {1} is not supported by the selected license, which only supports up to version {2}..
        /// </summary>
        public static string MelbevoLicenseManager_PluginVersionMismatchErrorMessage {
            get {
                return ResourceManager.GetString("MelbevoLicenseManager_PluginVersionMismatchErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plugin version not supported.
        /// </summary>
        public static string MelbevoLicenseManager_PluginVersionNotSupportedCaption {
            get {
                return ResourceManager.GetString("MelbevoLicenseManager_PluginVersionNotSupportedCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Melbevo Plugin.
        /// </summary>
        public static string MelbevoPlugin {
            get {
                return ResourceManager.GetString("MelbevoPlugin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move To Cloud.
        /// </summary>
        public static string MoveToCloud {
            get {
                return ResourceManager.GetString("MoveToCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No active synchronization.
        /// </summary>
        public static string No_active_synchronization {
            get {
                return ResourceManager.GetString("No_active_synchronization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No data was available for sub cycle {0}.
        /// </summary>
        public static string PlotDataManager_No_data_was_available_for_sub_cycle__0_ {
            get {
                return ResourceManager.GetString("PlotDataManager_No_data_was_available_for_sub_cycle__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Harvest Cycle Button.
        /// </summary>
        public static string PreferencesSetupViewModel_Harvest_Cycle_Button {
            get {
                return ResourceManager.GetString("PreferencesSetupViewModel_Harvest_Cycle_Button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cloud Sync.
        /// </summary>
        public static string PreferencesSetupViewModel_OnSelected_Clound_Sync {
            get {
                return ResourceManager.GetString("PreferencesSetupViewModel_OnSelected_Clound_Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This project already exists in the cloud.
        /// </summary>
        public static string ProjectImportService_RecreateProjectForCloudImport_This_project_already_exists_in_the_cloud {
            get {
                return ResourceManager.GetString("ProjectImportService_RecreateProjectForCloudImport_This_project_already_exists_in_the_cloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to push this project into the cloud again as a separate new project?.
        /// </summary>
        public static string ProjectImportService_RecreateProjectForCloudImport_Would_you_like_to_push_this_project_into_the_cloud_again_as_a_separate_new_project_ {
            get {
                return ResourceManager.GetString("ProjectImportService_RecreateProjectForCloudImport_Would_you_like_to_push_this_project_into_the_cloud_again_as_a_separate_new_project_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to delete the project from the cloud?.
        /// </summary>
        public static string PromptForCloudDeletion_Would_you_like_to_delete_the_project_from_the_cloud {
            get {
                return ResourceManager.GetString("PromptForCloudDeletion_Would_you_like_to_delete_the_project_from_the_cloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to download the map project?.
        /// </summary>
        public static string PromptForCloudDownload_Would_you_like_to_download_the_map_project {
            get {
                return ResourceManager.GetString("PromptForCloudDownload_Would_you_like_to_download_the_map_project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do Nothing.
        /// </summary>
        public static string PromptForCloudLeave_Do_Nothing {
            get {
                return ResourceManager.GetString("PromptForCloudLeave_Do_Nothing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to remove map project access for {0}?.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Are_you_sure_you_want_to_remove_map_project_access_for__0_ {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Are_you_sure_you_want_to_remove_map_project_access_for__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least 1 user must remain assigned to the map project.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_At_least_1_user_must_remain_assigned_to_the_map_project {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_At_least_1_user_must_remain_assigned_to_the_map_project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least 1 user must be assigned as an administrator for the map project.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_At_least_1_user_user_must_be_assigned_as_an_administrator_for_the_map_project {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_At_least_1_user_user_must_be_assigned_as_an_administrator_for_the_map_project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissions could not be verified to enable managing users.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Permissions_could_not_be_verified_to_enable_managing_users {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Permissions_could_not_be_verified_to_enable_managing_users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retain Local Copy.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Retain_Local_Copy {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Retain_Local_Copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revoke Access.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Revoke_Access {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Revoke_Access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Successfully updated project user access.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Successfully_updated_project_user_access {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Successfully_updated_project_user_access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The changes were not successfully completed. Verify that a valid internet connection is available and retry.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_The_changes_were_not_successfully_completed__Verify_that_a_valid_internet_connection_is_available_and_retry {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_The_changes_were_not_successfully_completed__Verify_that_a_valid_internet_connection_is_available_and_retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Updating user permissions.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Updating_user_permissions {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Updating_user_permissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Users haven't been invited yet. Are you sure you want to cancel?.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_ {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have not been granted access to make changes to this project..
        /// </summary>
        public static string SelectProjectUserRolesViewModel_You_have_not_been_granted_access_to_make_changes_to_this_project_ {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_You_have_not_been_granted_access_to_make_changes_to_this_project_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have removed yourself from this project.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_You_have_removed_yourself_from_this_project {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_You_have_removed_yourself_from_this_project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account does not have the necessary permissions to manage users.
        /// </summary>
        public static string SelectProjectUserRolesViewModel_Your_account_does_not_have_the_necessary_permissions_to_manage_users {
            get {
                return ResourceManager.GetString("SelectProjectUserRolesViewModel_Your_account_does_not_have_the_necessary_permissions_to_manage_users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Navigation.
        /// </summary>
        public static string Select_Navigation {
            get {
                return ResourceManager.GetString("Select_Navigation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The shared item could not be processed.
        /// </summary>
        public static string ShareException_GetFriendlyMessage_The_shared_item_could_not_be_processed {
            get {
                return ResourceManager.GetString("ShareException_GetFriendlyMessage_The_shared_item_could_not_be_processed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sharing files is not supported.
        /// </summary>
        public static string ShareService_ShareFile_Sharing_files_is_not_supported {
            get {
                return ResourceManager.GetString("ShareService_ShareFile_Sharing_files_is_not_supported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop.
        /// </summary>
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync.
        /// </summary>
        public static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A project backup snapshot has been created.
        /// </summary>
        public static string SynchronizationController_A_project_backup_snapshot_has_been_created {
            get {
                return ResourceManager.GetString("SynchronizationController_A_project_backup_snapshot_has_been_created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to synchronize database with cloud. Check internet connection..
        /// </summary>
        public static string SynchronizationController_Failed_to_synchronize_database_with_cloud__Check_internet_connection_ {
            get {
                return ResourceManager.GetString("SynchronizationController_Failed_to_synchronize_database_with_cloud__Check_internet_connection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Synchronizing with cloud.
        /// </summary>
        public static string SynchronizationController_Synchronizing_with_cloud {
            get {
                return ResourceManager.GetString("SynchronizationController_Synchronizing_with_cloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You don't seem to have access to this project. Please confirm your access level and if you still have problems try logging out and back into your account..
        /// </summary>
        public static string SynchronizationController_You_don_t_seem_to_have_access_to_this_project__Please_confirm_your_access_level_and_if_you_still_have_problems_try_logging_out_and_back_into_your_account_ {
            get {
                return ResourceManager.GetString("SynchronizationController_You_don_t_seem_to_have_access_to_this_project__Please_confirm_your_access_level_and_if_you_still_have_problems_try_logging_out_and_back_into_your_account_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Would you like to stop synchronization?.
        /// </summary>
        public static string SynchronizationSessionViewModel_Would_you_like_to_stop_synchronization_ {
            get {
                return ResourceManager.GetString("SynchronizationSessionViewModel_Would_you_like_to_stop_synchronization_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do this for this and all subsequent items ({0}).
        /// </summary>
        public static string SynchronizationSession_HandleSyncFailure_Do_this_for_this_and_all_subsequent_items___0__ {
            get {
                return ResourceManager.GetString("SynchronizationSession_HandleSyncFailure_Do_this_for_this_and_all_subsequent_items___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to because {0}.
        /// </summary>
        public static string SynchronizationSession_HandleSyncFailure_because__0_ {
            get {
                return ResourceManager.GetString("SynchronizationSession_HandleSyncFailure_because__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to error message.
        /// </summary>
        public static string SynchronizationSession_HandleSyncFailure_error_message {
            get {
                return ResourceManager.GetString("SynchronizationSession_HandleSyncFailure_error_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to on table {0} with item name {1}.
        /// </summary>
        public static string SynchronizationSession_HandleSyncFailure_on_table__0__with_item_name__1_ {
            get {
                return ResourceManager.GetString("SynchronizationSession_HandleSyncFailure_on_table__0__with_item_name__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelling data synchronization.
        /// </summary>
        public static string SynchronizationStatusViewModel_Cancelling_data_synchronization {
            get {
                return ResourceManager.GetString("SynchronizationStatusViewModel_Cancelling_data_synchronization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data is being synchronized. Would you like to stop and exit the application?.
        /// </summary>
        public static string SynchronizationStatusViewModel_Data_is_being_synchronized__Would_you_like_to_stop_and_exit_the_application_ {
            get {
                return ResourceManager.GetString("SynchronizationStatusViewModel_Data_is_being_synchronized__Would_you_like_to_stop_and_exit_the_application_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Synchronization in progress.
        /// </summary>
        public static string Synchronization_in_progress {
            get {
                return ResourceManager.GetString("Synchronization_in_progress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Syncing.
        /// </summary>
        public static string Syncing {
            get {
                return ResourceManager.GetString("Syncing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Something went wrong when loading the view.
        /// </summary>
        public static string ViewModel_Something_went_wrong_when_loading_the_view {
            get {
                return ResourceManager.GetString("ViewModel_Something_went_wrong_when_loading_the_view", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}, {1}, {2}, {3} will be imported as trait data if they are available.
        /// </summary>
        public static string _0___1___2__3__will_be_imported_as_trait_data_if_they_are_available {
            get {
                return ResourceManager.GetString("_0___1___2__3__will_be_imported_as_trait_data_if_they_are_available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        public static string retry {
            get {
                return ResourceManager.GetString("retry", resourceCulture);
            }
        }
    }
}

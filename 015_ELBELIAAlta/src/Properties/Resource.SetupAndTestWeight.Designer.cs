namespace ELBELIA.Alta.Properties {
    using System;
    
    
    public partial class Resource {
        
        /// <summary>
        ///   Looks up a localized string similar to Row is outside the map - CalculateDisplayRowPosition.
        /// </summary>
        public static string RowIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRowPosition {
            get {
                return ResourceManager.GetString("RowIsOutsideOfTheMap_PhysicalToDisplayConverter_CalculateDisplayRowPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rows Wide.
        /// </summary>
        public static string RowsWide {
            get {
                return ResourceManager.GetString("RowsWide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rows Wide cannot be negative or zero.
        /// </summary>
        public static string RowsWideCanNotBeNegativeOrZero {
            get {
                return ResourceManager.GetString("RowsWideCanNotBeNegativeOrZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rows Wide:.
        /// </summary>
        public static string RowsWideColon {
            get {
                return ResourceManager.GetString("RowsWideColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running Setup Script.
        /// </summary>
        public static string Running_Setup_Script {
            get {
                return ResourceManager.GetString("Running_Setup_Script", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sample.
        /// </summary>
        public static string Sample {
            get {
                return ResourceManager.GetString("Sample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save As.
        /// </summary>
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} settings have been saved to disk..
        /// </summary>
        public static string SavedSettingsFileFormat {
            get {
                return ResourceManager.GetString("SavedSettingsFileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCiO.
        /// </summary>
        public static string SCiO {
            get {
                return ResourceManager.GetString("SCiO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCiO Crop.
        /// </summary>
        public static string SCiO_Crop {
            get {
                return ResourceManager.GetString("SCiO_Crop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCiO Offset Calibration.
        /// </summary>
        public static string SCiO_Offset_Calibration {
            get {
                return ResourceManager.GetString("SCiO_Offset_Calibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export Complete.
        /// </summary>
        public static string ScioExportPanelItem_ExportScans_Export_Complete {
            get {
                return ResourceManager.GetString("ScioExportPanelItem_ExportScans_Export_Complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SCiO Scans exported to &apos;{0}&apos;.
        /// </summary>
        public static string ScioExportPanelItem_ExportScans_SCiO_scans_exported_to__0__ {
            get {
                return ResourceManager.GetString("ScioExportPanelItem_ExportScans_SCiO_scans_exported_to__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export SCiO scans to a .zip file for upload to Consumer Physics or AllaLix.
        /// </summary>
        public static string ScioExportPanelItem_OnCreateView_Export_SCiO_scans_to_a_zip_file_for_upload_to_Consumer_Physics_or_AllaLix_ {
            get {
                return ResourceManager.GetString("ScioExportPanelItem_OnCreateView_Export_SCiO_scans_to_a_zip_file_for_upload_to_Consumer_Physics_or_AllaLix_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to instantiate device &apos;{0}&apos;.
        /// </summary>
        public static string ScriptedPlugin_CreateScriptInstance_Unable_to_instantiate_device {
            get {
                return ResourceManager.GetString("ScriptedPlugin_CreateScriptInstance_Unable_to_instantiate_device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The device name cannot be null..
        /// </summary>
        public static string ScriptedPlugin_ScriptedPlugin_The_device_name_cannot_be_null_ {
            get {
                return ResourceManager.GetString("ScriptedPlugin_ScriptedPlugin_The_device_name_cannot_be_null_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The &apos;{0}&apos; method could not be found in the &apos;{1}&apos; script..
        /// </summary>
        public static string ScriptedPlugin_TryGetMethod_The__0__method_could_not_be_found_in_the__1__script_ {
            get {
                return ResourceManager.GetString("ScriptedPlugin_TryGetMethod_The__0__method_could_not_be_found_in_the__1__script_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occurred while executing a script action on the &apos;{0}&apos; device:.
        /// </summary>
        public static string ScriptedPlugin_WrapExecution_An_error_occurred_while_executing_a_script_action_on_the__0__device_ {
            get {
                return ResourceManager.GetString("ScriptedPlugin_WrapExecution_An_error_occurred_while_executing_a_script_action_on_the__0__device_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to calculate or save sub-map. There are readings that landed on a cell that the machine did not collect a GPS position for. If possible run a collection with a GPS signal to get fixes saved for all cells..
        /// </summary>
        public static string ScriptNotCompatibleSubSampling {
            get {
                return ResourceManager.GetString("ScriptNotCompatibleSubSampling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary direction cannot match primary direction.
        /// </summary>
        public static string SecondaryDirectionCannotMatchPrimaryDirection {
            get {
                return ResourceManager.GetString("SecondaryDirectionCannotMatchPrimaryDirection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary direction must be right or left when primary is down - MapTransformer..
        /// </summary>
        public static string SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsDown_MapTransformer_MapTransformer {
            get {
                return ResourceManager.GetString("SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsDown_MapTransformer_MapTransformer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary direction must be right or left when primary is up - MapTransformer..
        /// </summary>
        public static string SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsUp_MapTransformer_MapTransformer {
            get {
                return ResourceManager.GetString("SecondaryDirectionMustBeRightOrLeftWhenPrimaryIsUp_MapTransformer_MapTransformer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary direction must be up or down when primary is left - MapTransformer..
        /// </summary>
        public static string SecondaryDirectionMustBeUpOrDownWhenPrimaryIsLeft_MapTransformer_MapTransformer {
            get {
                return ResourceManager.GetString("SecondaryDirectionMustBeUpOrDownWhenPrimaryIsLeft_MapTransformer_MapTransformer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Secondary direction must be up or down when primary is right - MapTransformer..
        /// </summary>
        public static string SecondaryDirectionMustBeUpOrDownWhenPrimaryIsRight_MapTransformer_MapTransformer {
            get {
                return ResourceManager.GetString("SecondaryDirectionMustBeUpOrDownWhenPrimaryIsRight_MapTransformer_MapTransformer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to sec.
        /// </summary>
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to seconds ago.
        /// </summary>
        public static string SecondsAgo {
            get {
                return ResourceManager.GetString("SecondsAgo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a Direction.
        /// </summary>
        public static string SelectADirection {
            get {
                return ResourceManager.GetString("SelectADirection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select All.
        /// </summary>
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a Map.
        /// </summary>
        public static string SelectAMap {
            get {
                return ResourceManager.GetString("SelectAMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a Sub-Map.
        /// </summary>
        public static string SelectASubMap {
            get {
                return ResourceManager.GetString("SelectASubMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Collection Mode.
        /// </summary>
        public static string SelectCollectionMode_CollectionModeSetupViewProvider_Caption {
            get {
                return ResourceManager.GetString("SelectCollectionMode_CollectionModeSetupViewProvider_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a Template.
        /// </summary>
        public static string SelecteATemplate {
            get {
                return ResourceManager.GetString("SelecteATemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected printer not found.  Check connections and settings..
        /// </summary>
        public static string SelectedPrinterNotFound__CheckConnectionsAndSettings {
            get {
                return ResourceManager.GetString("SelectedPrinterNotFound__CheckConnectionsAndSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select {0} Moisture Curve.
        /// </summary>
        public static string SelectMoistureCurveCaptionFormat {
            get {
                return ResourceManager.GetString("SelectMoistureCurveCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Navigation Service.
        /// </summary>
        public static string SelectNavigationService {
            get {
                return ResourceManager.GetString("SelectNavigationService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the language to be used by the application..
        /// </summary>
        public static string SelectTheLanguageToBeUsedByTheApplication {
            get {
                return ResourceManager.GetString("SelectTheLanguageToBeUsedByTheApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select the units of measure to be used by the application..
        /// </summary>
        public static string SelectTheUnitsOfMeasureToBeUsedByTheApplication {
            get {
                return ResourceManager.GetString("SelectTheUnitsOfMeasureToBeUsedByTheApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Traits.
        /// </summary>
        public static string SelectTraits_TraitSelectionSetupViewProvider_Caption {
            get {
                return ResourceManager.GetString("SelectTraits_TraitSelectionSetupViewProvider_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select Weight Type.
        /// </summary>
        public static string SelectWeightType_WeightTypeSetupViewProvider_Caption {
            get {
                return ResourceManager.GetString("SelectWeightType_WeightTypeSetupViewProvider_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select which traits you want to record in this map..
        /// </summary>
        public static string SelectWhichTraitsYouWantToRecord {
            get {
                return ResourceManager.GetString("SelectWhichTraitsYouWantToRecord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sensor Type Mismatch.
        /// </summary>
        public static string Sensor_Type_Mismatch {
            get {
                return ResourceManager.GetString("Sensor_Type_Mismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sequence.
        /// </summary>
        public static string Sequence {
            get {
                return ResourceManager.GetString("Sequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sequence Format.
        /// </summary>
        public static string SequenceFormat {
            get {
                return ResourceManager.GetString("SequenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sequence Number Format.
        /// </summary>
        public static string SequenceNumberFormat {
            get {
                return ResourceManager.GetString("SequenceNumberFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sequential.
        /// </summary>
        public static string Sequential {
            get {
                return ResourceManager.GetString("Sequential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Serial.
        /// </summary>
        public static string Serial {
            get {
                return ResourceManager.GetString("Serial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Serpentine.
        /// </summary>
        public static string Serpentine {
            get {
                return ResourceManager.GetString("Serpentine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized service phone number.
        /// </summary>
        public static string ServicePhoneNumber {
            get {
                return ResourceManager.GetString("ServicePhoneNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings have been reset to defaults and saved to disk.
        /// </summary>
        public static string Settings_Cleared {
            get {
                return ResourceManager.GetString("Settings_Cleared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings Already Active.
        /// </summary>
        public static string SettingsAlreadyActive {
            get {
                return ResourceManager.GetString("SettingsAlreadyActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The invalid settings change has been prevented since it would make the working settings invalid..
        /// </summary>
        public static string SettingsAlreadyActiveMessage {
            get {
                return ResourceManager.GetString("SettingsAlreadyActiveMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Certain settings can be modified with the help of AllaLix engineers..
        /// </summary>
        public static string SettingsCanBeChangedWithHelpOfAllaLixEngineers {
            get {
                return ResourceManager.GetString("SettingsCanBeChangedWithHelpOfAllaLixEngineers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings Files (*.dsettings)|*.dsettings.
        /// </summary>
        public static string SettingsFileFilter {
            get {
                return ResourceManager.GetString("SettingsFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} settings have been loaded from disk.
        /// </summary>
        public static string SettingsLoaded {
            get {
                return ResourceManager.GetString("SettingsLoaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot update selected item - Settings panel does not support more than 3 columns.
        /// </summary>
        public static string SettingsPanel_UpdateSelected_Cannot_update_selected_item___Settings_panel_does_not_support_more_than_3_columns_ {
            get {
                return ResourceManager.GetString("SettingsPanel_UpdateSelected_Cannot_update_selected_item___Settings_panel_does_not_support_more_than_3_columns_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} settings have been saved to disk..
        /// </summary>
        public static string SettingsSaved {
            get {
                return ResourceManager.GetString("SettingsSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure Setup.
        /// </summary>
        public static string Setup {
            get {
                return ResourceManager.GetString("Setup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore Changes.
        /// </summary>
        public static string SetupScreen_Ignore_Changes_Button_Text {
            get {
                return ResourceManager.GetString("SetupScreen_Ignore_Changes_Button_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Setup.
        /// </summary>
        public static string SetupScreen_SelectedSetupTitle_Device_Setup {
            get {
                return ResourceManager.GetString("SetupScreen_SelectedSetupTitle_Device_Setup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to About Melbevo.
        /// </summary>
        public static string SetupScreen_TopTitle_About_Melbevo {
            get {
                return ResourceManager.GetString("SetupScreen_TopTitle_About_Melbevo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preferences.
        /// </summary>
        public static string SetupScreen_TopTitle_Preferences {
            get {
                return ResourceManager.GetString("SetupScreen_TopTitle_Preferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Traits.
        /// </summary>
        public static string SetupScreen_TopTitle_TraitsSetup {
            get {
                return ResourceManager.GetString("SetupScreen_TopTitle_TraitsSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid settings will have to be corrected or discarded before this page will go away..
        /// </summary>
        public static string SetupScreen_UnsavedAndInvalidSettingsWarning {
            get {
                return ResourceManager.GetString("SetupScreen_UnsavedAndInvalidSettingsWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to save them before leaving this page?.
        /// </summary>
        public static string SetupScreen_UnsavedSettingsPromptYesNoToSave {
            get {
                return ResourceManager.GetString("SetupScreen_UnsavedSettingsPromptYesNoToSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have unsaved changes..
        /// </summary>
        public static string SetupScreen_UnsavedSettingsWarning_You_have_unsaved_changes {
            get {
                return ResourceManager.GetString("SetupScreen_UnsavedSettingsWarning_You_have_unsaved_changes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure the collector for Melbevo..
        /// </summary>
        public static string SetupScreenView_SetupWindowTitleBarTitle {
            get {
                return ResourceManager.GetString("SetupScreenView_SetupWindowTitleBarTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sealing the bag failed. Verify the power and connection to the 2nd Bag-Sealing Actuator. The bag will not sustain vacuum integrity..
        /// </summary>
        public static string SignalingPackagerToSealBagFailedCheckConnectionAndPowerTo2ndActuator {
            get {
                return ResourceManager.GetString("SignalingPackagerToSealBagFailedCheckConnectionAndPowerTo2ndActuator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skip Import.
        /// </summary>
        public static string SkipImportCaption {
            get {
                return ResourceManager.GetString("SkipImportCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you wish to continue with the import of {0}?.
        /// </summary>
        public static string SkipImportQuestionFormat {
            get {
                return ResourceManager.GetString("SkipImportQuestionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slope and Motion.
        /// </summary>
        public static string SlopeAndMotion {
            get {
                return ResourceManager.GetString("SlopeAndMotion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slope &amp; Motion.
        /// </summary>
        public static string SlopeAndMotionCalibration {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slope &amp; Motion is an optional calibration which can help compensate for GrainGage Cable Quality, Cable Loss Resistance Issues, and Electronic issues with the BD System Console. Slope and motion calibration should not need to be performed unless any of these issues are encountered.
        ///If slope and motion calibration is not required, select the &apos;Exit&apos; button to return to the setup menu..
        /// </summary>
        public static string SlopeAndMotionCalibrationText1 {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationText1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To perform this calibration, ensure the GrainGage&alert; is disassembled. The GrainGage has been dissembled if the &quot;Retractor LED&alert; is glowing BLUE&quot;.
        ///
        ///Retraction and Slope &amp; Motion calibrations should be performed during the same period as Slope &amp; Zero calibration..
        /// </summary>
        public static string SlopeAndMotionCalibrationText2 {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationText2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Slope and Motion 1G Value - {0} ({1}).
        /// </summary>
        public static string SlopeAndMotionCalibrationViewModel_LogCalibration_New_Slope_and_Motion_1G_Value___0__1_ {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationViewModel_LogCalibration_New_Slope_and_Motion_1G_Value___0__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Old Slope and Motion 1G Value - {0} ({1}).
        /// </summary>
        public static string SlopeAndMotionCalibrationViewModel_LogCalibration_Old_Slope_and_Motion_1G_Value___0__1_ {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationViewModel_LogCalibration_Old_Slope_and_Motion_1G_Value___0__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot calibrate Analog Slope &amp; Motion because no GrainGage could be found..
        /// </summary>
        public static string SlopeAndMotionCalibrationViewModel_SetupForAnalogCalibration_Cannot_calibrate_Analog_Slope___Motion_because_no_GrainGage_could_be_found {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationViewModel_SetupForAnalogCalibration_Cannot_calibrate_Analog_Slope___Motion_because_no_GrainGage_could_be_found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot calibrate BDS Slope &amp; Motion because no GrainGage could be found..
        /// </summary>
        public static string SlopeAndMotionCalibrationViewModel_SetupForBdsCalibration_Cannot_calibrate_BDS_Slope___Motion_on_a_Non_BDS_device {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationViewModel_SetupForBdsCalibration_Cannot_calibrate_BDS_Slope___Motion_on_a_Non_BDS_device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slope &amp; Motion.
        /// </summary>
        public static string SlopeAndMotionCalibrationViewModel_SlopeAndMotionCalibrationViewModel_Slope___Motion {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationViewModel_SlopeAndMotionCalibrationViewModel_Slope___Motion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do not perform the Slope &amp; Motion calibration during observed weather phenomena, including high winds, heavy rain, extremely high temperatures, and extremely low temperatures. Stay out of direct sunlight. Stay near the center of the cab..
        /// </summary>
        public static string SlopeAndMotionStartText1 {
            get {
                return ResourceManager.GetString("SlopeAndMotionStartText1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Touch GrainGage&alert; cable to combine-frame with Velcro&alert;. Ensure ELBELIA 234 connected to GrainGage&alert; and console..
        /// </summary>
        public static string SlopeAndMotionStartText2 {
            get {
                return ResourceManager.GetString("SlopeAndMotionStartText2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analog GrainGage&alert; voltage: {0}.
        /// </summary>
        public static string SlopeAndMotionVoltage {
            get {
                return ResourceManager.GetString("SlopeAndMotionVoltage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Small.
        /// </summary>
        public static string Small {
            get {
                return ResourceManager.GetString("Small", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Smart Import Paused.
        /// </summary>
        public static string SmartImportPaused {
            get {
                return ResourceManager.GetString("SmartImportPaused", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Range and Row could not be determined. {0} will be ignored until you correct the {1} column header..
        /// </summary>
        public static string SmartImportRangeRowNotDeterminedMessage {
            get {
                return ResourceManager.GetString("SmartImportRangeRowNotDeterminedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort:.
        /// </summary>
        public static string SortColon {
            get {
                return ResourceManager.GetString("SortColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SortOrder = {0}.
        /// </summary>
        public static string SortOrderEqualsParameter_ToString_ {
            get {
                return ResourceManager.GetString("SortOrderEqualsParameter_ToString_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date / Time.
        /// </summary>
        public static string SpatialAttribute_Date_slash_Time {
            get {
                return ResourceManager.GetString("SpatialAttribute_Date_slash_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spatial Attributes.
        /// </summary>
        public static string SpatialAttributes {
            get {
                return ResourceManager.GetString("SpatialAttributes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GPS Quality.
        /// </summary>
        public static string SpatialQuadName {
            get {
                return ResourceManager.GetString("SpatialQuadName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard Bulk Density.
        /// </summary>
        public static string StandardBulkDensity {
            get {
                return ResourceManager.GetString("StandardBulkDensity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard Moisture.
        /// </summary>
        public static string StandardMoisture {
            get {
                return ResourceManager.GetString("StandardMoisture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard.
        /// </summary>
        public static string StandardNavigation {
            get {
                return ResourceManager.GetString("StandardNavigation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Plot ID.
        /// </summary>
        public static string StandardPlotId_PlotId {
            get {
                return ResourceManager.GetString("StandardPlotId_PlotId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Plot ID was not found in the selected map..
        /// </summary>
        public static string StandardPlotIdNotFoundInMap {
            get {
                return ResourceManager.GetString("StandardPlotIdNotFoundInMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start.
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Analysis.
        /// </summary>
        public static string StartingAnalysis {
            get {
                return ResourceManager.GetString("StartingAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Configuration.
        /// </summary>
        public static string StartingConfiguration {
            get {
                return ResourceManager.GetString("StartingConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Plot:.
        /// </summary>
        public static string StartingPlotColon {
            get {
                return ResourceManager.GetString("StartingPlotColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Plot ID:.
        /// </summary>
        public static string StartingPlotIdColon {
            get {
                return ResourceManager.GetString("StartingPlotIdColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shift+click on the map to change.
        /// </summary>
        public static string StartingPositionOutsideOfMapError {
            get {
                return ResourceManager.GetString("StartingPositionOutsideOfMapError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Range:.
        /// </summary>
        public static string StartingRangeColon {
            get {
                return ResourceManager.GetString("StartingRangeColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting Row:.
        /// </summary>
        public static string StartingRowColon {
            get {
                return ResourceManager.GetString("StartingRowColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Range.
        /// </summary>
        public static string StartRange {
            get {
                return ResourceManager.GetString("StartRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Range Cannot Be Greater Than or Equal to End Range.
        /// </summary>
        public static string StartRangeGreaterThanEqualToEndRangeError {
            get {
                return ResourceManager.GetString("StartRangeGreaterThanEqualToEndRangeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Range Cannot Be Equal or Greater Than Map Size.
        /// </summary>
        public static string StartRangeRowEqualToOrGreaterThanMapSizeError {
            get {
                return ResourceManager.GetString("StartRangeRowEqualToOrGreaterThanMapSizeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Row.
        /// </summary>
        public static string StartRow {
            get {
                return ResourceManager.GetString("StartRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Row Cannot Be Greater Than or Equal to End Row.
        /// </summary>
        public static string StartRowGreaterThanEqualToEndRowError {
            get {
                return ResourceManager.GetString("StartRowGreaterThanEqualToEndRowError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Std Plot ID.
        /// </summary>
        public static string StdPlotId {
            get {
                return ResourceManager.GetString("StdPlotId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storage manager must be loaded with a map in order for the export options lightbox to load.
        /// </summary>
        public static string Storage_manager_must_be_loaded_with_a_map_in_order_for_the_export_options_lightbox_to_load {
            get {
                return ResourceManager.GetString("Storage_manager_must_be_loaded_with_a_map_in_order_for_the_export_options_lightbox_to_load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String data length cannot be greater than {0}.
        /// </summary>
        public static string StringDataLengthError {
            get {
                return ResourceManager.GetString("StringDataLengthError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String.
        /// </summary>
        public static string StringType {
            get {
                return ResourceManager.GetString("StringType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strip Mode.
        /// </summary>
        public static string StripMode {
            get {
                return ResourceManager.GetString("StripMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strip without trip trigger can mean manual intervention required by the operator for the system to return to normal operating mode. Do you wish to continue with this strip?.
        /// </summary>
        public static string StripWithoutTripTriggerErrorMessage {
            get {
                return ResourceManager.GetString("StripWithoutTripTriggerErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sub-Map.
        /// </summary>
        public static string SubMap {
            get {
                return ResourceManager.GetString("SubMap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submap not found in MRU list.
        /// </summary>
        public static string Submap_not_found {
            get {
                return ResourceManager.GetString("Submap_not_found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submap not found.
        /// </summary>
        public static string SubmapNotFound {
            get {
                return ResourceManager.GetString("SubmapNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submap of.
        /// </summary>
        public static string SubmapOf {
            get {
                return ResourceManager.GetString("SubmapOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sub-Maps.
        /// </summary>
        public static string SubMaps {
            get {
                return ResourceManager.GetString("SubMaps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sub-Plot Template.
        /// </summary>
        public static string SubPlotTemplate {
            get {
                return ResourceManager.GetString("SubPlotTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chinese.
        /// </summary>
        public static string SupportedLanguageChinese {
            get {
                return ResourceManager.GetString("SupportedLanguageChinese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to English.
        /// </summary>
        public static string SupportedLanguageEnglish {
            get {
                return ResourceManager.GetString("SupportedLanguageEnglish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to French.
        /// </summary>
        public static string SupportedLanguageFrench {
            get {
                return ResourceManager.GetString("SupportedLanguageFrench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to German.
        /// </summary>
        public static string SupportedLanguageGerman {
            get {
                return ResourceManager.GetString("SupportedLanguageGerman", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Italian.
        /// </summary>
        public static string SupportedLanguageItalian {
            get {
                return ResourceManager.GetString("SupportedLanguageItalian", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Portuguese.
        /// </summary>
        public static string SupportedLanguagePortuguese {
            get {
                return ResourceManager.GetString("SupportedLanguagePortuguese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spanish.
        /// </summary>
        public static string SupportedLanguageSpanish {
            get {
                return ResourceManager.GetString("SupportedLanguageSpanish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Switch the console back to auto mode to proceed with harvest.
        /// </summary>
        public static string SwitchTheConsoleBackToAutoModeToProceedWithHarvest {
            get {
                return ResourceManager.GetString("SwitchTheConsoleBackToAutoModeToProceedWithHarvest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured while deserializing data.\n\rAn attempt will be made to save new data and reset the application.\n\rSend the following file C:\ProgramData\Melbevo\SystemData.json to your administrator..
        /// </summary>
        public static string SystemDataDeserializeError {
            get {
                return ResourceManager.GetString("SystemDataDeserializeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not create directory.\n\rA default configuration will be used.\n\rVerify that Melbevo has been installed with proper permissions..
        /// </summary>
        public static string SystemDataDirectoryCreationError {
            get {
                return ResourceManager.GetString("SystemDataDirectoryCreationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured while serializing SystemData.\n\rAn attempt will be made to save new data and reset the application.\n\rSend the following file C:\ProgramData\Melbevo\SystemData.json to your administrator..
        /// </summary>
        public static string SystemDataSerializeError {
            get {
                return ResourceManager.GetString("SystemDataSerializeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tare.
        /// </summary>
        public static string Tare {
            get {
                return ResourceManager.GetString("Tare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Taring - {0}.
        /// </summary>
        public static string Taring__0__ {
            get {
                return ResourceManager.GetString("Taring__0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temp.
        /// </summary>
        public static string Temp {
            get {
                return ResourceManager.GetString("Temp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temp Comp Coef:.
        /// </summary>
        public static string TempCompCoefColon {
            get {
                return ResourceManager.GetString("TempCompCoefColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trait &apos;{0}&apos; is already in the map database. The system trait is not allowed to replace the map trait if the map trait already exists..
        /// </summary>
        public static string TemplateEditor_UpdateTraits_Trait___0___is_already_in_the_map_database___The_system_trait_is_not_allowed_to_replace_the_map_trait_if_the_map_trait_already_exists {
            get {
                return ResourceManager.GetString("TemplateEditor_UpdateTraits_Trait___0___is_already_in_the_map_database___The_system_trait_is_not_allowed_to_replace_the_map_trait_if_the_map_trait_already_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Note that this will put the map into a template and you may not be able to change this back.
        /// </summary>
        public static string TemplateErrorMessage {
            get {
                return ResourceManager.GetString("TemplateErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar.
        /// </summary>
        public static string TenKey {
            get {
                return ResourceManager.GetString("TenKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show All.
        /// </summary>
        public static string TenKeyShowAllButton {
            get {
                return ResourceManager.GetString("TenKeyShowAllButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        public static string TenKeyTodayButton {
            get {
                return ResourceManager.GetString("TenKeyTodayButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Weight.
        /// </summary>
        public static string Test_Weight {
            get {
                return ResourceManager.GetString("Test_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test weight for sample:.
        /// </summary>
        public static string Test_weight_for_sample_ {
            get {
                return ResourceManager.GetString("Test_weight_for_sample_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Actuator {0}.
        /// </summary>
        public static string TestActuatorControl_GetActuatorName_Actuator__0_ {
            get {
                return ResourceManager.GetString("TestActuatorControl_GetActuatorName_Actuator__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Weight.
        /// </summary>
        public static string TestWeight {
            get {
                return ResourceManager.GetString("TestWeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Weight 1.
        /// </summary>
        public static string TestWeight1 {
            get {
                return ResourceManager.GetString("TestWeight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A sample test weight wasn&apos;t available when calculating the new cup volume..
        /// </summary>
        public static string TestWeightCalibrationViewModel_CalculateNewCupVolume_A_sample_test_weight_wasn_t_available_when_calculating_the_new_cup_volume_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_CalculateNewCupVolume_A_sample_test_weight_wasn_t_available_when_calculating_the_new_cup_volume_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The measured test weight was too low.  Make sure that weight calibration is complete and the sample is large enough..
        /// </summary>
        public static string TestWeightCalibrationViewModel_CalculateNewCupVolume_The_measured_test_weight_was_too_low__Make_sure_that_weight_calibration_is_complete_and_the_sample_is_large_enough_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_CalculateNewCupVolume_The_measured_test_weight_was_too_low__Make_sure_that_weight_calibration_is_complete_and_the_sample_is_large_enough_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The normal chamber volume was invalid when calculating the new cup volume..
        /// </summary>
        public static string TestWeightCalibrationViewModel_CalculateNewCupVolume_The_normal_chamber_volume_was_invalid_when_calculating_the_new_cup_volume_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_CalculateNewCupVolume_The_normal_chamber_volume_was_invalid_when_calculating_the_new_cup_volume_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storing chamber volume... .
        /// </summary>
        public static string TestWeightCalibrationViewModel_GoNext_Storing_chamber_volume___ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_GoNext_Storing_chamber_volume___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The normal chamber volume wasn&apos;t specified..
        /// </summary>
        public static string TestWeightCalibrationViewModel_GoNext_The_normal_chamber_volume_wasn_t_specified_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_GoNext_The_normal_chamber_volume_wasn_t_specified_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sample test weight is required..
        /// </summary>
        public static string TestWeightCalibrationViewModel_this_The_sample_test_weight_is_required_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_this_The_sample_test_weight_is_required_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sample test weight must be a number..
        /// </summary>
        public static string TestWeightCalibrationViewModel_this_The_sample_test_weight_must_be_a_number_ {
            get {
                return ResourceManager.GetString("TestWeightCalibrationViewModel_this_The_sample_test_weight_must_be_a_number_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test weight.
        /// </summary>
        public static string TestWeightDisplay {
            get {
                return ResourceManager.GetString("TestWeightDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test Weight Settings.
        /// </summary>
        public static string TestWeightSettingsViewModel_Header_Test_Weight_Settings {
            get {
                return ResourceManager.GetString("TestWeightSettingsViewModel_Header_Test_Weight_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum Test Weight.
        /// </summary>
        public static string TestWeightSettingsViewModel_MaximumTestWeightDisplayName_Maximum_Test_Weight {
            get {
                return ResourceManager.GetString("TestWeightSettingsViewModel_MaximumTestWeightDisplayName_Maximum_Test_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minimum Test Weight.
        /// </summary>
        public static string TestWeightSettingsViewModel_MinimumTestWeightDisplayName_Minimum_Test_Weight {
            get {
                return ResourceManager.GetString("TestWeightSettingsViewModel_MinimumTestWeightDisplayName_Minimum_Test_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The crop model to use for SCiO sensor scans..
        /// </summary>
        public static string The_crop_model_to_use_for_SCiO_sensor_scans_ {
            get {
                return ResourceManager.GetString("The_crop_model_to_use_for_SCiO_sensor_scans_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CSV data does not include numeric columns to represent Range and Row.  Make sure the columns you are using to represent Range &amp; Row only include numeric values..
        /// </summary>
        public static string The_CSV_data_does_not_include_numeric_columns_to_represent_Range_and_Row___Make_sure_the_columns_you_are_using_to_represent_Range_Row_only_include_numeric_values {
            get {
                return ResourceManager.GetString("The_CSV_data_does_not_include_numeric_columns_to_represent_Range_and_Row___Make_sure_the_columns_you_are_using_to_represent_Range_Row_only_include_numeric_values", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CSV file header appears to be in an invalid format.  Columns must exist for at least Range &amp; Row.
        /// </summary>
        public static string The_CSV_file_header_appears_to_be_in_an_invalid_format___Columns_must_exist_for_at_least_Range___Row {
            get {
                return ResourceManager.GetString("The_CSV_file_header_appears_to_be_in_an_invalid_format___Columns_must_exist_for_at_least_Range___Row", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of inserts.
        /// </summary>
        public static string The_number_of_inserts_present_in_the_chamber_Description {
            get {
                return ResourceManager.GetString("The_number_of_inserts_present_in_the_chamber_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected chamber calibration is intended for a AllaLix moisture sensor, but a SCiO NIR sensor is connected.  Ensure that you are using a SCiO NIR chamber calibration to collection NIR data..
        /// </summary>
        public static string The_selected_chamber_calibration_is_intended_for_a_AllaLix_moisture_sensor__but_a_SCiO_NIR_sensor_is_connected__Ensure_that_you_are_using_a_SCiO_NIR_chamber_calibration_to_collection_NIR_data_ {
            get {
                return ResourceManager.GetString("The_selected_chamber_calibration_is_intended_for_a_AllaLix_moisture_sensor__but_a_SCiO_NIR_sensor_is_connected__Ensure_that_you_are_using_a_SCiO_NIR_chamber_calibration_to_collection_NIR_data_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected chamber calibration is intended for a SCiO NIR sensor, but no SCiO NIR sensor is connected.  Moisture data will not be collected..
        /// </summary>
        public static string The_selected_chamber_calibration_is_intended_for_a_SCiO_NIR_sensor__but_no_SCiO_NIR_sensor_is_connected__Moisture_data_will_not_be_collected_ {
            get {
                return ResourceManager.GetString("The_selected_chamber_calibration_is_intended_for_a_SCiO_NIR_sensor__but_no_SCiO_NIR_sensor_is_connected__Moisture_data_will_not_be_collected_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calibration failed due to the transition timing out.  Ensure that the actuator is good and that it can open and close..
        /// </summary>
        public static string TheCalibrationFailedDueToTheTransitionTimingOut {
            get {
                return ResourceManager.GetString("TheCalibrationFailedDueToTheTransitionTimingOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calibration failed to load.  Retry loading the calibration later..
        /// </summary>
        public static string TheCalibrationFailedToLoad {
            get {
                return ResourceManager.GetString("TheCalibrationFailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The calibration failed to load due to a timeout.  Retry loading the calibration later..
        /// </summary>
        public static string TheCalibrationFailedToLoadDueToATimeOut {
            get {
                return ResourceManager.GetString("TheCalibrationFailedToLoadDueToATimeOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Circular Pattern Navigator does not support Left and Right as primary directions..
        /// </summary>
        public static string TheCircularPatternNavigatorDoesNotSupportLeftAndRightAsPrimaryDirections {
            get {
                return ResourceManager.GetString("TheCircularPatternNavigatorDoesNotSupportLeftAndRightAsPrimaryDirections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Circular Pattern Navigator does not support Right or Left as primary directions..
        /// </summary>
        public static string TheCircularPatternNavigatorDoesNotSupportRightOrLeftAsPrimaryDirections {
            get {
                return ResourceManager.GetString("TheCircularPatternNavigatorDoesNotSupportRightOrLeftAsPrimaryDirections", resourceCulture);
            }
        }
    }
}

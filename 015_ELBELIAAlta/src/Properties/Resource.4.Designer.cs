namespace ELBELIA.Alta.Properties {
    public partial class Resource {
        
        public static string FileFilter_GetFilterString_Supported_File_Types_ {
            get {
                return ResourceManager.GetString("FileFilter_GetFilterString_Supported_File_Types_", resourceCulture);
            }
        }

        public static string FileLocation_0 {
            get {
                return ResourceManager.GetString("FileLocation_0", resourceCulture);
            }
        }

        public static string FilePathEmpty {
            get {
                return ResourceManager.GetString("FilePathEmpty", resourceCulture);
            }
        }

        public static string FilePathInvalid {
            get {
                return ResourceManager.GetString("FilePathInvalid", resourceCulture);
            }
        }

        public static string FilePathLengthError {
            get {
                return ResourceManager.GetString("FilePathLengthError", resourceCulture);
            }
        }

        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }

        public static string FinishChamberCalibration_FinishChamberCalibration_Command_Failed {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_Command_Failed", resourceCulture);
            }
        }

        public static string FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_bucket_weight___0_ {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_bucket_" +
                        "weight___0_", resourceCulture);
            }
        }

        public static string FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_chamber_weight___0_ {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_chamber_w" +
                        "eight___0_", resourceCulture);
            }
        }

        public static string FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_moisture_curve___0_ {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_moisture_curve" +
                        "___0_", resourceCulture);
            }
        }

        public static string FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_test_weight_cup_volume___0_ {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_test_weight_cup" +
                        "_volume___0_", resourceCulture);
            }
        }

        public static string FinishMoistureWizard {
            get {
                return ResourceManager.GetString("FinishMoistureWizard", resourceCulture);
            }
        }

        public static string Firmware {
            get {
                return ResourceManager.GetString("Firmware", resourceCulture);
            }
        }

        public static string FirmwareCouldNotBeLoadedErrorMessage {
            get {
                return ResourceManager.GetString("FirmwareCouldNotBeLoadedErrorMessage", resourceCulture);
            }
        }

        public static string FirmwareLoadErrorCaptionMessage {
            get {
                return ResourceManager.GetString("FirmwareLoadErrorCaptionMessage", resourceCulture);
            }
        }

        public static string FirmwareNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("FirmwareNotFoundErrorMessage", resourceCulture);
            }
        }

        public static string FirmwareSetupScreenViewModel_OnUpdateFirmwareClick_Firmware_Error {
            get {
                return ResourceManager.GetString("FirmwareSetupScreenViewModel_OnUpdateFirmwareClick_Firmware_Error", resourceCulture);
            }
        }

        public static string FirmwareSetupScreenViewModel_OnUpdateFirmwareClick_HM800_Firmware_File___0_ {
            get {
                return ResourceManager.GetString("FirmwareSetupScreenViewModel_OnUpdateFirmwareClick_HM800_Firmware_File___0_", resourceCulture);
            }
        }

        public static string FirmwareSetupScreenViewModel_UpdateDspFirmware_DSP_Firmware_File___0_ {
            get {
                return ResourceManager.GetString("FirmwareSetupScreenViewModel_UpdateDspFirmware_DSP_Firmware_File___0_", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnCancel_Are_you_sure_you_want_to_stop_this_map_creation_ {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnCancel_Are_you_sure_you_want_to_stop_this_map_creation_" +
                        "", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnCancel_Confirm_Cancel {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnCancel_Confirm_Cancel", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnFirmwareUpdating_Firmware_update_complete {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnFirmwareUpdating_Firmware_update_complete", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnFirmwareUpdating_Update_Complete {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnFirmwareUpdating_Update_Complete", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_determine_firmware_file_path_to_use_in_update {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_determine_firmware_file_path_to_use_" +
                        "in_update", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_determine_modules_to_update {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_determine_modules_to_update", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_find_firmware_file_to_use_in_update {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_find_firmware_file_to_use_in_update", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_The_device_does_not_support_the_firmware_update_ {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_The_device_does_not_support_the_firmware_up" +
                        "date_", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_OnLightboxLoad_Unable_to_perform_firmware_update_because_device_does_not_exist_ {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_OnLightboxLoad_Unable_to_perform_firmware_update_because_d" +
                        "evice_does_not_exist_", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_PromptUpdateFirmware_All_modules_currently_have_firmware_version__0____Do_you_want_to_re_flash_the_firmware_with_this_version_again_ {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_PromptUpdateFirmware_All_modules_currently_have_firmware_ve" +
                        "rsion__0____Do_you_want_to_re_flash_the_firmware_with_this_version_again_", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_PromptUpdateFirmware_Firmware_Update_Error {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_PromptUpdateFirmware_Firmware_Update_Error", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_Firmware {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_Firmware", resourceCulture);
            }
        }

        public static string FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_firmware_to__0___1_ {
            get {
                return ResourceManager.GetString("FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_firmware_to__0___1_", resourceCulture);
            }
        }

        public static string Floating {
            get {
                return ResourceManager.GetString("Floating", resourceCulture);
            }
        }

        public static string FloatType {
            get {
                return ResourceManager.GetString("FloatType", resourceCulture);
            }
        }

        public static string Flush {
            get {
                return ResourceManager.GetString("Flush", resourceCulture);
            }
        }

        public static string Format_Failed_to_repair__0_ {
            get {
                return ResourceManager.GetString("Format_Failed_to_repair__0_", resourceCulture);
            }
        }

        public static string Four_row_generation_cancelled {
            get {
                return ResourceManager.GetString("Four_row_generation_cancelled", resourceCulture);
            }
        }

        public static string FourRow {
            get {
                return ResourceManager.GetString("FourRow", resourceCulture);
            }
        }

        public static string FourRowGenerationViewModel_ConfirmCancel_Cancelling___ {
            get {
                return ResourceManager.GetString("FourRowGenerationViewModel_ConfirmCancel_Cancelling___", resourceCulture);
            }
        }

        public static string FourRowGenerationViewModel_FourRowGenerationViewModel_Generating_plot_records___ {
            get {
                return ResourceManager.GetString("FourRowGenerationViewModel_FourRowGenerationViewModel_Generating_plot_records___", resourceCulture);
            }
        }

        public static string FourRowGenerationViewModel_OnProgressChanged_Generating_plot_records_____0__ {
            get {
                return ResourceManager.GetString("FourRowGenerationViewModel_OnProgressChanged_Generating_plot_records_____0__", resourceCulture);
            }
        }

        public static string FRSErrorAndNowClose {
            get {
                return ResourceManager.GetString("FRSErrorAndNowClose", resourceCulture);
            }
        }

        public static string FRSMobile {
            get {
                return ResourceManager.GetString("FRSMobile", resourceCulture);
            }
        }

        public static string GenerateFourRowPlotRecords {
            get {
                return ResourceManager.GetString("GenerateFourRowPlotRecords", resourceCulture);
            }
        }

        public static string GoNext_Unknown_state {
            get {
                return ResourceManager.GetString("GoNext_Unknown_state", resourceCulture);
            }
        }

        public static string GrainGageAttachments {
            get {
                return ResourceManager.GetString("GrainGageAttachments", resourceCulture);
            }
        }

        public static string GrainGages {
            get {
                return ResourceManager.GetString("GrainGages", resourceCulture);
            }
        }

        public static string GraphContainerViewModel_GraphContainerViewModel__0__was_not_initialized {
            get {
                return ResourceManager.GetString("GraphContainerViewModel_GraphContainerViewModel__0__was_not_initialized", resourceCulture);
            }
        }

        public static string GraphContainerViewModel_SetupTraitsList_The_current_template_did_not_provide_Weight__Moisture_or_TestWeight_traits {
            get {
                return ResourceManager.GetString("GraphContainerViewModel_SetupTraitsList_The_current_template_did_not_provide_Weight_" +
                        "_Moisture_or_TestWeight_traits", resourceCulture);
            }
        }

        public static string GraphQuadName {
            get {
                return ResourceManager.GetString("GraphQuadName", resourceCulture);
            }
        }

        public static string H2ChamberCalibration_Description_Moisture___TestWeight_Calibration {
            get {
                return ResourceManager.GetString("H2ChamberCalibration_Description_Moisture___TestWeight_Calibration", resourceCulture);
            }
        }

        public static string H2GrainGageDeviceCreator_CreatePlugin_ {
            get {
                return ResourceManager.GetString("H2GrainGageDeviceCreator_CreatePlugin_", resourceCulture);
            }
        }

        public static string H2GrainGageDeviceCreator_CreatePlugin_BETA_SOFTWARE {
            get {
                return ResourceManager.GetString("H2GrainGageDeviceCreator_CreatePlugin_BETA_SOFTWARE", resourceCulture);
            }
        }

        public static string H2GrainGageDeviceCreator_InvalidateGrainGageTypeForTitlebar___Emulated_Mode_ {
            get {
                return ResourceManager.GetString("H2GrainGageDeviceCreator_InvalidateGrainGageTypeForTitlebar___Emulated_Mode_", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Loading_Chamber_Calibration {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Loading_Chamber_Calibration", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Missing_Data {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Missing_Data", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Moisture_and_Test_Weight_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Moisture_and_Test_Weight_are_selected_for_data_capture_via_Harvest_Setup_ {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Moisture_and_Test_Weight_data_will_not_be_collected__" +
                        "If_this_was_not_intended_please_exit_Harvest_and_ensure_Moisture_and_Test_Weight" +
                        "_are_selected_for_data_capture_via_Harvest_Setup_", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Moisture_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Moisture_is_selected_for_data_capture_via_Harvest_Setup_ {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Moisture_data_will_not_be_collected__If_this_was_not_" +
                        "intended_please_exit_Harvest_and_ensure_Moisture_is_selected_for_data_capture_" +
                        "via_Harvest_Setup_", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Selected_chamber_calibration_is_not_calibrated__Please_run_a_chamber_calibration_routine_before_entering_harvest_ {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Selected_chamber_calibration_is_not_calibrated__Pleas" +
                        "e_run_a_chamber_calibration_routine_before_entering_harvest_", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Test_Weight_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Test_Weight_is_selected_for_data_capture_via_Harvest_Setup {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Test_Weight_data_will_not_be_collected__If_this_was_n" +
                        "ot_intended_please_exit_Harvest_and_ensure_Test_Weight_is_selected_for_data_capt" +
                        "ure_via_Harvest_Setup", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_The_selected_curve_is_configured_to_use_the_H2_Moisture_2_0_model_but_has_not_been_calibrated__Moisture_data_may_be_inaccurate_until_a_calibration_is_performed_ {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_The_selected_curve_is_configured_to_use_the_H2_Moist" +
                        "ure_2_0_model_but_has_not_been_calibrated__Moisture_data_may_be_inaccurate_until" +
                        "_a_calibration_is_performed_", resourceCulture);
            }
        }

        public static string H2HarvestSetup_ConfigureHarvest_Uncalibrated_H2_Moisture_2_0 {
            get {
                return ResourceManager.GetString("H2HarvestSetup_ConfigureHarvest_Uncalibrated_H2_Moisture_2_0", resourceCulture);
            }
        }

        public static string H2HarvestSetup_GetHarvestSetupScreens_Select_Chamber_Calibration {
            get {
                return ResourceManager.GetString("H2HarvestSetup_GetHarvestSetupScreens_Select_Chamber_Calibration", resourceCulture);
            }
        }

        public static string H2SettingsProvider_ShowSaveAsDialog_Export_Current_GrainGage_Settings {
            get {
                return ResourceManager.GetString("H2SettingsProvider_ShowSaveAsDialog_Export_Current_GrainGage_Settings", resourceCulture);
            }
        }

        public static string HaltOnPackagerOffline {
            get {
                return ResourceManager.GetString("HaltOnPackagerOffline", resourceCulture);
            }
        }

        public static string HardDriveDangerouslyFullExitHarvest__0__ {
            get {
                return ResourceManager.GetString("HardDriveDangerouslyFullExitHarvest__0__", resourceCulture);
            }
        }

        public static string HardDriveDangerouslyFullHarvestNotAvailable__0__ {
            get {
                return ResourceManager.GetString("HardDriveDangerouslyFullHarvestNotAvailable__0__", resourceCulture);
            }
        }

        public static string Harvest {
            get {
                return ResourceManager.GetString("Harvest", resourceCulture);
            }
        }

        public static string Harvest_Sequence {
            get {
                return ResourceManager.GetString("Harvest_Sequence", resourceCulture);
            }
        }

        public static string HarvestCollectionTime {
            get {
                return ResourceManager.GetString("HarvestCollectionTime", resourceCulture);
            }
        }

        public static string HarvestDate {
            get {
                return ResourceManager.GetString("HarvestDate", resourceCulture);
            }
        }

        public static string HarvestEnable_CurveNotConfiguredErrorMessage {
            get {
                return ResourceManager.GetString("HarvestEnable_CurveNotConfiguredErrorMessage", resourceCulture);
            }
        }

        public static string HarvestEnable_LastCurveNotAvailableErrorMessage {
            get {
                return ResourceManager.GetString("HarvestEnable_LastCurveNotAvailableErrorMessage", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_A_GrainGage_has_not_been_enabled_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_A_GrainGage_has_not_been_enabled_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Entering_Harvest___ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Entering_Harvest___", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Harvest_enabling_payload_was_null_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Harvest_enabling_payload_was_null_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Loading_harvest_view___ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Loading_harvest_view___", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Loading_template___ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Loading_template___", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Printing_harvest_setup___ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Printing_harvest_setup___", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_EnableHarvest_Storing_setup_information___ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_EnableHarvest_Storing_setup_information___", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_HandleHarvestSetupMessage_Error_Enabling_Harvest {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_HandleHarvestSetupMessage_Error_Enabling_Harvest", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_LoadMoistureCurve_An_unknown_error_occurred_while_loading_the_moisture_curve_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_LoadMoistureCurve_An_unknown_error_occurred_while_loading_the" +
                        "_moisture_curve_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_LoadMoistureCurve_The_retrieve_moisture_curve_command_didn_t_signal_completion_in_a_reasonable_amount_of_time_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_LoadMoistureCurve_The_retrieve_moisture_curve_command_didn_t_s" +
                        "ignal_completion_in_a_reasonable_amount_of_time_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_LoadMoistureCurve_The_store_moisture_curve_command_didn_t_signal_completion_in_a_reasonable_amount_of_time_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_LoadMoistureCurve_The_store_moisture_curve_command_didn_t_sign" +
                        "al_completion_in_a_reasonable_amount_of_time_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_RunCollectionSetupScript_An_unknown_error_occurred_during_initialization_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_RunCollectionSetupScript_An_unknown_error_occurred_during_init" +
                        "ialization_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_RunCollectionSetupScript_The_collection_setup_script_aborted_before_completion_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_RunCollectionSetupScript_The_collection_setup_script_aborted_b" +
                        "efore_completion_", resourceCulture);
            }
        }

        public static string HarvestEnableViewModel_RunCollectionSetupScript_The_GrainGage_s_does_not_have_a_setup_script_ {
            get {
                return ResourceManager.GetString("HarvestEnableViewModel_RunCollectionSetupScript_The_GrainGage_s_does_not_have_a_setup" +
                        "_script_", resourceCulture);
            }
        }

        public static string HarvestManager_SaveHeaderToBackupLog_Trait_Name {
            get {
                return ResourceManager.GetString("HarvestManager_SaveHeaderToBackupLog_Trait_Name", resourceCulture);
            }
        }

        public static string HarvestManager_SaveHeaderToBackupLog_Trait_Value {
            get {
                return ResourceManager.GetString("HarvestManager_SaveHeaderToBackupLog_Trait_Value", resourceCulture);
            }
        }

        public static string HarvestScreenManager_HarvestScreenManager_Only_1_Harvest_screen_manager_is_allowed_to_be_instantiated_at_a_time___Please_dispose_the_other_screen_manager_before_creating_a_new_one__Currently_a_type__0__exists_as_the_manager_with_hashcode__1_ {
            get {
                return ResourceManager.GetString("HarvestScreenManager_HarvestScreenManager_Only_1_Harvest_screen_manager_is_allowed_to" +
                        "_be_instantiated_at_a_time___Please_dispose_the_other_screen_manager_before_crea" +
                        "ting_a_new_one__Currently_a_type__0__exists_as_the_manager_with_hashcode__1_", resourceCulture);
            }
        }

        public static string HarvestSetup_ConfigureNoteTaking {
            get {
                return ResourceManager.GetString("HarvestSetup_ConfigureNoteTaking", resourceCulture);
            }
        }

        public static string HarvestSetup_InvalidCollectionMode {
            get {
                return ResourceManager.GetString("HarvestSetup_InvalidCollectionMode", resourceCulture);
            }
        }

        public static string HarvestSetup_NoCollectionModeFound {
            get {
                return ResourceManager.GetString("HarvestSetup_NoCollectionModeFound", resourceCulture);
            }
        }

        public static string HarvestSetup_PlotCollectorDoesNotSupportHarvest {
            get {
                return ResourceManager.GetString("HarvestSetup_PlotCollectorDoesNotSupportHarvest", resourceCulture);
            }
        }

        public static string HarvestSetupData_Invalid_physical_range_format_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_Invalid_physical_range_format_", resourceCulture);
            }
        }

        public static string HarvestSetupData_Invalid_physical_row_format_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_Invalid_physical_row_format_", resourceCulture);
            }
        }

        public static string HarvestSetupData_IsValidData_Harvest_mode_has_not_been_selected {
            get {
                return ResourceManager.GetString("HarvestSetupData_IsValidData_Harvest_mode_has_not_been_selected", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRange_Physical_range_must_be_less_than_ranges_deep_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRange_Physical_range_must_be_less_than_ranges_deep_", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRange_range_must_be_a_number {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRange_range_must_be_a_number", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRange_Range_must_be_greater_than_or_equal_to_0_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRange_Range_must_be_greater_than_or_equal_to_0_", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRow_Physical_row_must_be_a_number_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRow_Physical_row_must_be_a_number_", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRow_Physical_row_must_be_greater_than_or_equal_to_0_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRow_Physical_row_must_be_greater_than_or_equal_to_0_", resourceCulture);
            }
        }

        public static string HarvestSetupData_ValidateRow_Physical_row_must_be_less_than_rows_wide_ {
            get {
                return ResourceManager.GetString("HarvestSetupData_ValidateRow_Physical_row_must_be_less_than_rows_wide_", resourceCulture);
            }
        }

        public static string HarvestSetupHeaderFormat {
            get {
                return ResourceManager.GetString("HarvestSetupHeaderFormat", resourceCulture);
            }
        }

        public static string HarvestSetupPayload_EnableCustomTrait_Custom_traits_are_not_enabled_ {
            get {
                return ResourceManager.GetString("HarvestSetupPayload_EnableCustomTrait_Custom_traits_are_not_enabled_", resourceCulture);
            }
        }

        public static string HarvestSetupSelectionViewModel_CurrentStep_Select_a_Collection_Mode {
            get {
                return ResourceManager.GetString("HarvestSetupSelectionViewModel_CurrentStep_Select_a_Collection_Mode", resourceCulture);
            }
        }

        public static string HarvestSetupSelectionViewModel_CurrentStep_Select_Custom_Traits {
            get {
                return ResourceManager.GetString("HarvestSetupSelectionViewModel_CurrentStep_Select_Custom_Traits", resourceCulture);
            }
        }

        public static string HarvestSetupSelectionViewModel_CurrentStep_Select_Moisture_Curve {
            get {
                return ResourceManager.GetString("HarvestSetupSelectionViewModel_CurrentStep_Select_Moisture_Curve", resourceCulture);
            }
        }

        public static string HarvestSetupSelectionViewModel_CurrentStep_Select_Weight_Type {
            get {
                return ResourceManager.GetString("HarvestSetupSelectionViewModel_CurrentStep_Select_Weight_Type", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_HarvestMode_Harvest {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_HarvestMode_Harvest", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_HarvestMode_Note_Taking {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_HarvestMode_Note_Taking", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_HarvestSetupViewModel__Note_Taking_Setup {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_HarvestSetupViewModel__Note_Taking_Setup", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_HarvestSetupViewModel_Harvest_Setup {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_HarvestSetupViewModel_Harvest_Setup", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_StartHarvest_Harvest_Setup_Error {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_StartHarvest_Harvest_Setup_Error", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_StartHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be_started_ {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_StartHarvest_The_console_must_be_in_auto_mode_before_harvest_c" +
                        "an_be_started_", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_StartHarvest_The_starting_plot_is_outside_the_sub_map_boundaries_ {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_StartHarvest_The_starting_plot_is_outside_the_sub_map_boundarie" +
                        "s_", resourceCulture);
            }
        }

        public static string HarvestSetupViewModel_StartHarvest_Unable_to_startPosition_harvest_ {
            get {
                return ResourceManager.GetString("HarvestSetupViewModel_StartHarvest_Unable_to_startPosition_harvest_", resourceCulture);
            }
        }

        public static string HarvestViewModel_DisplayOverwriteMessage_Change_Location {
            get {
                return ResourceManager.GetString("HarvestViewModel_DisplayOverwriteMessage_Change_Location", resourceCulture);
            }
        }

        public static string HarvestViewModel_DisplayOverwriteMessage_Plot__0__1__2__has_data__If_you_cycle__it_will_be_overwritten_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_DisplayOverwriteMessage_Plot__0__1__2__has_data__If_you_cycle__it_wi" +
                        "ll_be_overwritten_", resourceCulture);
            }
        }

        public static string HarvestViewModel_DisplayOverwriteMessage_Plot__0__has_data___If_you_cycle__it_will_be_overwritten_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_DisplayOverwriteMessage_Plot__0__has_data___If_you_cycle__it_will_be" +
                        "_overwritten_", resourceCulture);
            }
        }

        public static string HarvestViewModel_DisplayOverwriteMessage_Warning___Plot_contains_Data {
            get {
                return ResourceManager.GetString("HarvestViewModel_DisplayOverwriteMessage_Warning___Plot_contains_Data", resourceCulture);
            }
        }

        public static string HarvestViewModel_HandleNotifications_Are_you_sure_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_HandleNotifications_Are_you_sure_", resourceCulture);
            }
        }

        public static string HarvestViewModel_HandleNotifications_Device_is_cycling {
            get {
                return ResourceManager.GetString("HarvestViewModel_HandleNotifications_Device_is_cycling", resourceCulture);
            }
        }

        public static string HarvestViewModel_HandleNotifications_Do_you_want_to_return_to_the_main_menu_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_HandleNotifications_Do_you_want_to_return_to_the_main_menu_", resourceCulture);
            }
        }

        public static string HarvestViewModel_HandleNotifications_Returning_to_the_main_menu_is_not_allowed_while_the_device_is_cycling___Please_end_the_current_plot_before_returning_to_the_main_menu_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_HandleNotifications_Returning_to_the_main_menu_is_not_allowed_while_" +
                        "the_device_is_cycling___Please_end_the_current_plot_before_returning_to_the_mai" +
                        "n_menu_", resourceCulture);
            }
        }

        public static string HarvestViewModel_NavigatorNavigationPathCompleted_Navigation_Pattern_Completed {
            get {
                return ResourceManager.GetString("HarvestViewModel_NavigatorNavigationPathCompleted_Navigation_Pattern_Completed", resourceCulture);
            }
        }
    }
}

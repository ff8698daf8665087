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
        
        public static string HarvestViewModel_NavigatorNavigationPathCompleted_The_navigator_has_reached_the_end_of_the_navigation_pattern_ {
            get {
                return ResourceManager.GetString("HarvestViewModel_NavigatorNavigationPathCompleted_The_navigator_has_reached_the_end_of" +
                        "_the_navigation_pattern_", resourceCulture);
            }
        }
        
        public static string HarvestViewModel_OnShutdownMessageReceived_Exit_Harvest {
            get {
                return ResourceManager.GetString("HarvestViewModel_OnShutdownMessageReceived_Exit_Harvest", resourceCulture);
            }
        }
        
        public static string HarvestViewModel_WhenNavigationPathCompletes_End_Harvest {
            get {
                return ResourceManager.GetString("HarvestViewModel_WhenNavigationPathCompletes_End_Harvest", resourceCulture);
            }
        }
        
        public static string HeatMapLegendViewModel_HeatMapLegendViewModel_Above_ {
            get {
                return ResourceManager.GetString("HeatMapLegendViewModel_HeatMapLegendViewModel_Above_", resourceCulture);
            }
        }
        
        public static string HeatMapLegendViewModel_HeatMapLegendViewModel_Below_ {
            get {
                return ResourceManager.GetString("HeatMapLegendViewModel_HeatMapLegendViewModel_Below_", resourceCulture);
            }
        }
        
        public static string HeatMapSettingsHeaderFormat {
            get {
                return ResourceManager.GetString("HeatMapSettingsHeaderFormat", resourceCulture);
            }
        }
        
        public static string HM800DeviceCreatorBase_NotifyUser__0__Script_Warnings {
            get {
                return ResourceManager.GetString("HM800DeviceCreatorBase_NotifyUser__0__Script_Warnings", resourceCulture);
            }
        }
        
        public static string HM800DeviceCreatorBase_NotifyUser_The_following__0__scripts_have_warnings_ {
            get {
                return ResourceManager.GetString("HM800DeviceCreatorBase_NotifyUser_The_following__0__scripts_have_warnings_", resourceCulture);
            }
        }
        
        public static string HM800SettingPanelProvider_DisplayName__0__Configurator {
            get {
                return ResourceManager.GetString("HM800SettingPanelProvider_DisplayName__0__Configurator", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_BackupTiltSettingsToFile_Saving_alignment_settings_to_file_failed__No_Tilt_settings_provided_ {
            get {
                return ResourceManager.GetString("HM800SettingsManager_BackupTiltSettingsToFile_Saving_alignment_settings_to_file_failed__No_Tilt_settings_provided_", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_alignment_coefficients_ {
            get {
                return ResourceManager.GetString("HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_a" +
                        "lignment_coefficients_", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients {
            get {
                return ResourceManager.GetString("HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients_Mismatched {
            get {
                return ResourceManager.GetString("HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients_Mismatched", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_ValidateTiltCalibrations_Local_DSP_Alignment_Coefficients_that_are_valid_were_overwritten_by_valid_DSP_module___0__coefficients_ {
            get {
                return ResourceManager.GetString("HM800SettingsManager_ValidateTiltCalibrations_Local_DSP_Alignment_Coefficients_that_ar" +
                        "e_valid_were_overwritten_by_valid_DSP_module___0__coefficients_", resourceCulture);
            }
        }
        
        public static string HM800SettingsManager_ValidateTiltCalibrations_Restoring_previous_DSP_Alignment_Coefficients_to_new_DSP_Module_ {
            get {
                return ResourceManager.GetString("HM800SettingsManager_ValidateTiltCalibrations_Restoring_previous_DSP_Alignment_Coeffic" +
                        "ients_to_new_DSP_Module_", resourceCulture);
            }
        }
        
        public static string Horizontal {
            get {
                return ResourceManager.GetString("Horizontal", resourceCulture);
            }
        }
        
        public static string HoursAgo {
            get {
                return ResourceManager.GetString("HoursAgo", resourceCulture);
            }
        }
        
        public static string ID {
            get {
                return ResourceManager.GetString("ID", resourceCulture);
            }
        }
        
        public static string ID1_ {
            get {
                return ResourceManager.GetString("ID1_", resourceCulture);
            }
        }
        
        public static string ID2 {
            get {
                return ResourceManager.GetString("ID2", resourceCulture);
            }
        }
        
        public static string ID2_ {
            get {
                return ResourceManager.GetString("ID2_", resourceCulture);
            }
        }
        
        public static string ID3 {
            get {
                return ResourceManager.GetString("ID3", resourceCulture);
            }
        }
        
        public static string ID3_ {
            get {
                return ResourceManager.GetString("ID3_", resourceCulture);
            }
        }
        
        public static string IdentifierData_PlotId_Zero_or_negitive_number_error {
            get {
                return ResourceManager.GetString("IdentifierData_PlotId_Zero_or_negitive_number_error", resourceCulture);
            }
        }
        
        public static string IdentifierFilter_Filter {
            get {
                return ResourceManager.GetString("IdentifierFilter_Filter", resourceCulture);
            }
        }
        
        public static string IdentifierFilterLegend_CreateLegend_Matching_plot {
            get {
                return ResourceManager.GetString("IdentifierFilterLegend_CreateLegend_Matching_plot", resourceCulture);
            }
        }
        
        public static string IdentifierFilterSettingsViewModel_Header_Identifier_Filter_Settings {
            get {
                return ResourceManager.GetString("IdentifierFilterSettingsViewModel_Header_Identifier_Filter_Settings", resourceCulture);
            }
        }
        
        public static string IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Comparison {
            get {
                return ResourceManager.GetString("IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Comparison", resourceCulture);
            }
        }
        
        public static string IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Criteria {
            get {
                return ResourceManager.GetString("IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Search_Criteria", resourceCulture);
            }
        }
        
        public static string IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Select_Identifier {
            get {
                return ResourceManager.GetString("IdentifierFilterSettingsViewModel_IdentifierFilterSettingsViewModel_Select_Identifier", resourceCulture);
            }
        }
        
        public static string Identifiers {
            get {
                return ResourceManager.GetString("Identifiers", resourceCulture);
            }
        }
        
        public static string IdVisibility {
            get {
                return ResourceManager.GetString("IdVisibility", resourceCulture);
            }
        }
        
        public static string IfPackagerNotPrintedPrintStartTimeNotUsed {
            get {
                return ResourceManager.GetString("IfPackagerNotPrintedPrintStartTimeNotUsed", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string Import_Error {
            get {
                return ResourceManager.GetString("Import_Error", resourceCulture);
            }
        }
        
        public static string Import_Failed {
            get {
                return ResourceManager.GetString("Import_Failed", resourceCulture);
            }
        }
        
        public static string Import_file_contained__0__errors__Import_may_have_been_invalid_ {
            get {
                return ResourceManager.GetString("Import_file_contained__0__errors__Import_may_have_been_invalid_", resourceCulture);
            }
        }
        
        public static string Import4RowDescription {
            get {
                return ResourceManager.GetString("Import4RowDescription", resourceCulture);
            }
        }
        
        public static string ImportCancelled {
            get {
                return ResourceManager.GetString("ImportCancelled", resourceCulture);
            }
        }
        
        public static string ImportErrorOcurredAroundLine_0_About_1_ThroughTheFile {
            get {
                return ResourceManager.GetString("ImportErrorOcurredAroundLine_0_About_1_ThroughTheFile", resourceCulture);
            }
        }
        
        public static string ImportFileIsTooLargeMessage {
            get {
                return ResourceManager.GetString("ImportFileIsTooLargeMessage", resourceCulture);
            }
        }
        
        public static string ImportingFormat {
            get {
                return ResourceManager.GetString("ImportingFormat", resourceCulture);
            }
        }
        
        public static string ImportMapDescription {
            get {
                return ResourceManager.GetString("ImportMapDescription", resourceCulture);
            }
        }
        
        public static string ImportMapFromFile {
            get {
                return ResourceManager.GetString("ImportMapFromFile", resourceCulture);
            }
        }
        
        public static string ImportSuccessfulFormat {
            get {
                return ResourceManager.GetString("ImportSuccessfulFormat", resourceCulture);
            }
        }
        
        public static string ImportToolboxHeaderFormat {
            get {
                return ResourceManager.GetString("ImportToolboxHeaderFormat", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_CancelImport_Melbevo_Busy {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_CancelImport_Melbevo_Busy", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_CancelImport_Please_wait_for_import_to_complete_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_CancelImport_Please_wait_for_import_to_complete_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_ConfirmDeleteMap_Error_Occured_deleting_Map_file___0__ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_ConfirmDeleteMap_Error_Occured_deleting_Map_file___0__", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_CreateCsvExtraction_Invalid_CSV_file___0___Error_on_lines___1_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_CreateCsvExtraction_Invalid_CSV_file___0___Error_on_lines___1_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_CreateMapFromCsvFile_Error_Occured_creating_Map_from_Importing_the_file___0__ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_CreateMapFromCsvFile_Error_Occured_creating_Map_from_Importing_" +
                        "the_file___0__", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_FillinMapInformation_Imported_from___0_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_FillinMapInformation_Imported_from___0_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_HandleImportFileResponse_Error_Occurred_importing_CSV_file {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_HandleImportFileResponse_Error_Occurred_importing_CSV_file", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_HandleImportFileResponse_The_extension__0__is_not_a_valid_import_map_extension_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_HandleImportFileResponse_The_extension__0__is_not_a_valid_impo" +
                        "rt_map_extension_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_MapNameTextBox_Map_name_already_exists {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_MapNameTextBox_Map_name_already_exists", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_OnCreateMapCompleted_Import_error {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_OnCreateMapCompleted_Import_error", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_OnCreateMapCompleted_Import_failed__Ensure_the_file_is_formatted_correctly_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_OnCreateMapCompleted_Import_failed__Ensure_the_file_is_formatted" +
                        "_correctly_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_SelectOk_Map_already_exists__Do_you_want_to_delete_this_map____0___ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_SelectOk_Map_already_exists__Do_you_want_to_delete_this_map____" +
                        "0___", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_StartCsvExtraction_Error_Importing_Map_ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_StartCsvExtraction_Error_Importing_Map_", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_ValidateRangeRow_Range_value_must_be_between_0_999 {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_ValidateRangeRow_Range_value_must_be_between_0_999", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_ValidateRangeRow_Row_value_must_be_between_0_999 {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_ValidateRangeRow_Row_value_must_be_between_0_999", resourceCulture);
            }
        }
        
        public static string ImportToolboxViewModel_ValidateRangeRow_Starting_row_must_be_between__0__ {
            get {
                return ResourceManager.GetString("ImportToolboxViewModel_ValidateRangeRow_Starting_row_must_be_between__0__", resourceCulture);
            }
        }
        
        public static string IncludeCycleData2 {
            get {
                return ResourceManager.GetString("IncludeCycleData2", resourceCulture);
            }
        }
        
        public static string IncludeInExport {
            get {
                return ResourceManager.GetString("IncludeInExport", resourceCulture);
            }
        }
        
        public static string IncludePreviouslyExportedData {
            get {
                return ResourceManager.GetString("IncludePreviouslyExportedData", resourceCulture);
            }
        }
        
        public static string IncompatibleDevice {
            get {
                return ResourceManager.GetString("IncompatibleDevice", resourceCulture);
            }
        }
        
        public static string IncompatibleFirmwareErrorMessage {
            get {
                return ResourceManager.GetString("IncompatibleFirmwareErrorMessage", resourceCulture);
            }
        }
        
        public static string IncreaseColors {
            get {
                return ResourceManager.GetString("IncreaseColors", resourceCulture);
            }
        }
        
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        public static string InfoQuadName {
            get {
                return ResourceManager.GetString("InfoQuadName", resourceCulture);
            }
        }
        
        public static string InitiateFactoryResetMessage {
            get {
                return ResourceManager.GetString("InitiateFactoryResetMessage", resourceCulture);
            }
        }
        
        public static string InToolbar {
            get {
                return ResourceManager.GetString("InToolbar", resourceCulture);
            }
        }
        
        public static string IntType {
            get {
                return ResourceManager.GetString("IntType", resourceCulture);
            }
        }
        
        public static string Invalid_Calibration {
            get {
                return ResourceManager.GetString("Invalid_Calibration", resourceCulture);
            }
        }
        
        public static string Invalid_curve_generated___Please_attempt_calibration_again {
            get {
                return ResourceManager.GetString("Invalid_curve_generated___Please_attempt_calibration_again", resourceCulture);
            }
        }
        
        public static string Invalid_wet_sample___Voltage_read_higher_than_the_dry_sample___Try_running_the_wet_sample_again {
            get {
                return ResourceManager.GetString("Invalid_wet_sample___Voltage_read_higher_than_the_dry_sample___Try_running_the_wet_sa" +
                        "mple_again", resourceCulture);
            }
        }
        
        public static string InvalidMoistureCurveNameWarning {
            get {
                return ResourceManager.GetString("InvalidMoistureCurveNameWarning", resourceCulture);
            }
        }
        
        public static string InvalidNavigationDirectionError {
            get {
                return ResourceManager.GetString("InvalidNavigationDirectionError", resourceCulture);
            }
        }
        
        public static string InvalidRangeValue {
            get {
                return ResourceManager.GetString("InvalidRangeValue", resourceCulture);
            }
        }
        
        public static string InvalidRowValue {
            get {
                return ResourceManager.GetString("InvalidRowValue", resourceCulture);
            }
        }
        
        public static string InvalidSearchKeyErrorMessage {
            get {
                return ResourceManager.GetString("InvalidSearchKeyErrorMessage", resourceCulture);
            }
        }
        
        public static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        public static string IsExactly {
            get {
                return ResourceManager.GetString("IsExactly", resourceCulture);
            }
        }
        
        public static string JuniperCopyright {
            get {
                return ResourceManager.GetString("JuniperCopyright", resourceCulture);
            }
        }
        
        public static string KincaidPackagerAttachmentRequiresAttachmentToGrainGage {
            get {
                return ResourceManager.GetString("KincaidPackagerAttachmentRequiresAttachmentToGrainGage", resourceCulture);
            }
        }
        
        public static string KincaidPackagerRequires2ndActuatorModule {
            get {
                return ResourceManager.GetString("KincaidPackagerRequires2ndActuatorModule", resourceCulture);
            }
        }
        
        public static string LanguageSetupViewModel_LanguageSetupViewModel_English {
            get {
                return ResourceManager.GetString("LanguageSetupViewModel_LanguageSetupViewModel_English", resourceCulture);
            }
        }
        
        public static string LanguageSetupViewModel_SaveLanguageSettings_Do_you_want_to_restart_the_application_using_the_selected_language__0_ {
            get {
                return ResourceManager.GetString("LanguageSetupViewModel_SaveLanguageSettings_Do_you_want_to_restart_the_application_usi" +
                        "ng_the_selected_language__0_", resourceCulture);
            }
        }
        
        public static string Large {
            get {
                return ResourceManager.GetString("Large", resourceCulture);
            }
        }
        
        public static string LargeImportFile {
            get {
                return ResourceManager.GetString("LargeImportFile", resourceCulture);
            }
        }
        
        public static string LargeImportFileWarningMessage {
            get {
                return ResourceManager.GetString("LargeImportFileWarningMessage", resourceCulture);
            }
        }
        
        public static string LastPosition_COLON {
            get {
                return ResourceManager.GetString("LastPosition_COLON", resourceCulture);
            }
        }
        
        public static string LastSavedColon {
            get {
                return ResourceManager.GetString("LastSavedColon", resourceCulture);
            }
        }
        
        public static string LayoutPatternBoolConverter_Convert_Sequential {
            get {
                return ResourceManager.GetString("LayoutPatternBoolConverter_Convert_Sequential", resourceCulture);
            }
        }
        
        public static string LayoutPatternBoolConverter_Convert_Serpintine {
            get {
                return ResourceManager.GetString("LayoutPatternBoolConverter_Convert_Serpintine", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LeftParen {
            get {
                return ResourceManager.GetString("LeftParen", resourceCulture);
            }
        }
        
        public static string Legend {
            get {
                return ResourceManager.GetString("Legend", resourceCulture);
            }
        }
        
        public static string LegendElement_ToString_Symbol___0___Description___1_ {
            get {
                return ResourceManager.GetString("LegendElement_ToString_Symbol___0___Description___1_", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LengthColon {
            get {
                return ResourceManager.GetString("LengthColon", resourceCulture);
            }
        }
        
        public static string LengthEqualsParam {
            get {
                return ResourceManager.GetString("LengthEqualsParam", resourceCulture);
            }
        }
        
        public static string LengthExceedsMaximumAllowedLength {
            get {
                return ResourceManager.GetString("LengthExceedsMaximumAllowedLength", resourceCulture);
            }
        }
        
        public static string LengthMustBeGreaterThan_0 {
            get {
                return ResourceManager.GetString("LengthMustBeGreaterThan_0", resourceCulture);
            }
        }
        
        public static string License_Info {
            get {
                return ResourceManager.GetString("License_Info", resourceCulture);
            }
        }
        
        public static string LicenseInfo {
            get {
                return ResourceManager.GetString("LicenseInfo", resourceCulture);
            }
        }
        
        public static string LicenseType {
            get {
                return ResourceManager.GetString("LicenseType", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnCancel_Cancel_Activation_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnCancel_Cancel_Activation_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnCancel_Do_you_want_to_skip_activation_and_enter_demo_mode_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnCancel_Do_you_want_to_skip_activation_and_enter_demo_mode_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_An_error_occurred_while_activating_the_license_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_An_error_occurred_while_activating_the_license_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Expired_License {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Expired_License", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Failed_to_activate_license {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Failed_to_activate_license", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Invalid_Serial {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Invalid_Serial", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Invalid_Serial_Number_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Invalid_Serial_Number_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Invalid_Unlock_Code {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Invalid_Unlock_Code", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_Multiple_Activations {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_Multiple_Activations", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_The_License_is_expired_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_The_License_is_expired_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_The_software_has_already_been_activated_on_another_device_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_The_software_has_already_been_activated_on_another_device_", resourceCulture);
            }
        }
        
        public static string LicenseViewModel_OnOkClick_The_unlock_code_provided_is_invalid_ {
            get {
                return ResourceManager.GetString("LicenseViewModel_OnOkClick_The_unlock_code_provided_is_invalid_", resourceCulture);
            }
        }
        
        public static string LightboxErrorCaption {
            get {
                return ResourceManager.GetString("LightboxErrorCaption", resourceCulture);
            }
        }
        
        public static string LightboxFailedToLoadMessage {
            get {
                return ResourceManager.GetString("LightboxFailedToLoadMessage", resourceCulture);
            }
        }
        
        public static string LightboxHostViewModel_LightboxFailedToLoadMessage {
            get {
                return ResourceManager.GetString("LightboxHostViewModel_LightboxFailedToLoadMessage", resourceCulture);
            }
        }
        
        public static string LightboxHostViewModel_LightboxLoadFailure {
            get {
                return ResourceManager.GetString("LightboxHostViewModel_LightboxLoadFailure", resourceCulture);
            }
        }
        
        public static string LimitedHardDriveSpace__0__ {
            get {
                return ResourceManager.GetString("LimitedHardDriveSpace__0__", resourceCulture);
            }
        }
        
        public static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }
        
        public static string ListOfPlotsCannotBeEmptyErrorMessage {
            get {
                return ResourceManager.GetString("ListOfPlotsCannotBeEmptyErrorMessage", resourceCulture);
            }
        }
        
        public static string ListOfPlotsCannotBeNullErrorMessage {
            get {
                return ResourceManager.GetString("ListOfPlotsCannotBeNullErrorMessage", resourceCulture);
            }
        }
        
        public static string ListQuadName {
            get {
                return ResourceManager.GetString("ListQuadName", resourceCulture);
            }
        }
        
        public static string ListViewViewModel_PopulateRows_Can_t_populate_list_view_because_a_navigator_was_not_found_ {
            get {
                return ResourceManager.GetString("ListViewViewModel_PopulateRows_Can_t_populate_list_view_because_a_navigator_was_not_fo" +
                        "und_", resourceCulture);
            }
        }
        
        public static string Load_Cell_1_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender {
            get {
                return ResourceManager.GetString("Load_Cell_1_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExten" +
                        "der", resourceCulture);
            }
        }
        
        public static string Load_Cell_2_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender {
            get {
                return ResourceManager.GetString("Load_Cell_2_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExten" +
                        "der", resourceCulture);
            }
        }
        
        public static string Load_Cell_3_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender {
            get {
                return ResourceManager.GetString("Load_Cell_3_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExten" +
                        "der", resourceCulture);
            }
        }
        
        public static string LoadCell1Weight {
            get {
                return ResourceManager.GetString("LoadCell1Weight", resourceCulture);
            }
        }
        
        public static string LoadCell2Weight {
            get {
                return ResourceManager.GetString("LoadCell2Weight", resourceCulture);
            }
        }
        
        public static string LoadCell3 {
            get {
                return ResourceManager.GetString("LoadCell3", resourceCulture);
            }
        }
        
        public static string LoadCell3Weight {
            get {
                return ResourceManager.GetString("LoadCell3Weight", resourceCulture);
            }
        }
        
        public static string LoadCellVoltage {
            get {
                return ResourceManager.GetString("LoadCellVoltage", resourceCulture);
            }
        }
        
        public static string LoadCellWeight {
            get {
                return ResourceManager.GetString("LoadCellWeight", resourceCulture);
            }
        }
        
        public static string LoadedSettingsFileFormat {
            get {
                return ResourceManager.GetString("LoadedSettingsFileFormat", resourceCulture);
            }
        }
        
        public static string LoadGrainGageSettings {
            get {
                return ResourceManager.GetString("LoadGrainGageSettings", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LoadingCalibrator {
            get {
                return ResourceManager.GetString("LoadingCalibrator", resourceCulture);
            }
        }
        
        public static string LoadingListItem_ListItemName_Loading___ {
            get {
                return ResourceManager.GetString("LoadingListItem_ListItemName_Loading___", resourceCulture);
            }
        }
        
        public static string LoadingMoistureCurve {
            get {
                return ResourceManager.GetString("LoadingMoistureCurve", resourceCulture);
            }
        }
        
        public static string LoadingProgressMessageFormat {
            get {
                return ResourceManager.GetString("LoadingProgressMessageFormat", resourceCulture);
            }
        }
        
        public static string LocationBackupLogsStored {
            get {
                return ResourceManager.GetString("LocationBackupLogsStored", resourceCulture);
            }
        }
        
        public static string LocationColon {
            get {
                return ResourceManager.GetString("LocationColon", resourceCulture);
            }
        }
        
        public static string LowDiskSpace {
            get {
                return ResourceManager.GetString("LowDiskSpace", resourceCulture);
            }
        }
        
        public static string LowDiskSpaceSettings {
            get {
                return ResourceManager.GetString("LowDiskSpaceSettings", resourceCulture);
            }
        }
        
        public static string LowDiskSpaceWarnings {
            get {
                return ResourceManager.GetString("LowDiskSpaceWarnings", resourceCulture);
            }
        }
        
        public static string M20Offset {
            get {
                return ResourceManager.GetString("M20Offset", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest__0__mode_is_not_supported_on_this_device_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest__0__mode_is_not_supported_on_this_device_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_An_active_map_was_not_found_in_the_system_database_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_An_active_map_was_not_found_in_the_system_database_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Could_not_determine_previous_navigation_order__Note_taking_or_Harvest_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Could_not_determine_previous_navigation_order__Note_ta" +
                        "king_or_Harvest_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Default {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Default", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Device_Busy {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Device_Busy", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Please_wait_for_device_to_complete_connection_disconnection_before_resuming {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Please_wait_for_device_to_complete_connection_disconne" +
                        "ction_before_resuming", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Plot {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Plot", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_Strip {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_Strip", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_The_active_moisture_curve_could_not_be_determined_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_active_moisture_curve_could_not_be_determined_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_The_active_navigation_could_not_be_determined_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_active_navigation_could_not_be_determined_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_The_collection_mode_could_not_be_determined_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_collection_mode_could_not_be_determined_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ResumeHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be_started_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be" +
                        "_started_", resourceCulture);
            }
        }
    }
}

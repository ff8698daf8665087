namespace ELBELIA.Alta.Properties {
    public partial class Resource {
        
        public static string MainMenuViewModel_ResumeHarvest_The_map_file_could_not_be_opened___0_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_map_file_could_not_be_opened___0_", resourceCulture);
            }
        }

        public static string MainMenuViewModel_ResumeHarvest_The_selected_device_does_not_have_the_right_number_of_observers_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ResumeHarvest_The_selected_device_does_not_have_the_right_number_of_observers_", resourceCulture);
            }
        }

        public static string MainMenuViewModel_ShowDiagnostics_Device_connection_error {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ShowDiagnostics_Device_connection_error", resourceCulture);
            }
        }

        public static string MainMenuViewModel_ShowDiagnostics_You_must_enable_a_device_to_view_diagnostics_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ShowDiagnostics_You_must_enable_a_device_to_view_diagnostics_", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_ShowUnableToResumeHarvestMessage_Unable_to_resume_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_ShowUnableToResumeHarvestMessage_Unable_to_resume_", resourceCulture);
            }
        }

        public static string MainMenuViewModel_StartNewHarvest_Incompatible_Device {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartNewHarvest_Incompatible_Device", resourceCulture);
            }
        }

        public static string MainMenuViewModel_StartNewHarvest_Ok {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartNewHarvest_Ok", resourceCulture);
            }
        }
        
        public static string MainMenuViewModel_StartNewHarvest_Please_wait_for_device_to_complete_connection_disconnection {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartNewHarvest_Please_wait_for_device_to_complete_connection_disconnection", resourceCulture);
            }
        }

        public static string MainMenuViewModel_StartNewHarvest_The_connected_device_is_does_not_support_harvest_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartNewHarvest_The_connected_device_is_does_not_support_harvest_", resourceCulture);
            }
        }

        public static string MainMenuViewModel_StartNewHarvest_You_must_enable_a_GrainGage_to_continue_ {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartNewHarvest_You_must_enable_a_GrainGage_to_continue_", resourceCulture);
            }
        }

        public static string MainMenuViewModel_StartSetup_Please_wait_for_device_to_complete_connection_disconnection_before_entering_setup {
            get {
                return ResourceManager.GetString("MainMenuViewModel_StartSetup_Please_wait_for_device_to_complete_connection_disconnection_before_entering_setup", resourceCulture);
            }
        }

        public static string MainWindow_CloseWindowExecuted_Are_you_sure_you_want_to_exit_ {
            get {
                return ResourceManager.GetString("MainWindow_CloseWindowExecuted_Are_you_sure_you_want_to_exit_", resourceCulture);
            }
        }
        
        public static string MainWindow_CloseWindowExecuted_Close_Melbevo {
            get {
                return ResourceManager.GetString("MainWindow_CloseWindowExecuted_Close_Melbevo", resourceCulture);
            }
        }

        public static string MainWindow_CloseWindowExecuted_Confirm_Exit {
            get {
                return ResourceManager.GetString("MainWindow_CloseWindowExecuted_Confirm_Exit", resourceCulture);
            }
        }
        
        public static string MainWindow_CloseWindowExecuted_What_would_you_like_to_do_ {
            get {
                return ResourceManager.GetString("MainWindow_CloseWindowExecuted_What_would_you_like_to_do_", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_CleanViewContextsAsync_Failed_to_Clean_main_menu_context {
            get {
                return ResourceManager.GetString("MainWindowViewModel_CleanViewContextsAsync_Failed_to_Clean_main_menu_context", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_CleanViewContextsAsync_Failed_to_Clean_View_Contexts {
            get {
                return ResourceManager.GetString("MainWindowViewModel_CleanViewContextsAsync_Failed_to_Clean_View_Contexts", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_MainWindowViewModel_Main_Menu {
            get {
                return ResourceManager.GetString("MainWindowViewModel_MainWindowViewModel_Main_Menu", resourceCulture);
            }
        }

        public static string MainWindowViewModel_OnKeyPress_Log_Flagged {
            get {
                return ResourceManager.GetString("MainWindowViewModel_OnKeyPress_Log_Flagged", resourceCulture);
            }
        }

        public static string MainWindowViewModel_OnKeyPress_Log_Shipping {
            get {
                return ResourceManager.GetString("MainWindowViewModel_OnKeyPress_Log_Shipping", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_ReturnToMainMenu_Device_Error_Occurred {
            get {
                return ResourceManager.GetString("MainWindowViewModel_ReturnToMainMenu_Device_Error_Occurred", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_UpdateLogLevel_CAN_Logging {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UpdateLogLevel_CAN_Logging", resourceCulture);
            }
        }
        
        public static string MainWindowViewModel_UpdateLogLevel_Changed_CAN_log_level_from__0__to__1_ {
            get {
                return ResourceManager.GetString("MainWindowViewModel_UpdateLogLevel_Changed_CAN_log_level_from__0__to__1_", resourceCulture);
            }
        }
        
        public static string ManageMaps {
            get {
                return ResourceManager.GetString("ManageMaps", resourceCulture);
            }
        }
        
        public static string ManualModeEnabled {
            get {
                return ResourceManager.GetString("ManualModeEnabled", resourceCulture);
            }
        }
        
        public static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }

        public static string Map_ {
            get {
                return ResourceManager.GetString("Map_", resourceCulture);
            }
        }

        public static string Map_at_location__0__already_exists {
            get {
                return ResourceManager.GetString("Map_at_location__0__already_exists", resourceCulture);
            }
        }
        
        public static string MapColumnHeader {
            get {
                return ResourceManager.GetString("MapColumnHeader", resourceCulture);
            }
        }
        
        public static string MapImport_AutoDetermineTraits_Invalid_type_reached_in_file {
            get {
                return ResourceManager.GetString("MapImport_AutoDetermineTraits_Invalid_type_reached_in_file", resourceCulture);
            }
        }
        
        public static string MapImport_AutoDetermineTraits_Line___0____contains_more_columns_than_expected {
            get {
                return ResourceManager.GetString("MapImport_AutoDetermineTraits_Line___0____contains_more_columns_than_expected", resourceCulture);
            }
        }
        
        public static string MapImport_CalculatePhysicalLocation_Improper_Increment {
            get {
                return ResourceManager.GetString("MapImport_CalculatePhysicalLocation_Improper_Increment", resourceCulture);
            }
        }
        
        public static string MapImport_CreateMapInfoFrom2DFile_Imported_2D_map___0_ {
            get {
                return ResourceManager.GetString("MapImport_CreateMapInfoFrom2DFile_Imported_2D_map___0_", resourceCulture);
            }
        }

        public static string MapImport_CreateMapInfoFromFile_Import_map_from_file___0_ {
            get {
                return ResourceManager.GetString("MapImport_CreateMapInfoFromFile_Import_map_from_file___0_", resourceCulture);
            }
        }

        public static string MapImport_CreateMapInfoFromFile_No_valid_range_column_found_ {
            get {
                return ResourceManager.GetString("MapImport_CreateMapInfoFromFile_No_valid_range_column_found_", resourceCulture);
            }
        }

        public static string MapImport_CreateMapInfoFromFile_No_valid_row_column_found_ {
            get {
                return ResourceManager.GetString("MapImport_CreateMapInfoFromFile_No_valid_row_column_found_", resourceCulture);
            }
        }
        
        public static string MapImport_GetImportFileInfo_Range {
            get {
                return ResourceManager.GetString("MapImport_GetImportFileInfo_Range", resourceCulture);
            }
        }
        
        public static string MapImport_GetImportFileInfo_Row {
            get {
                return ResourceManager.GetString("MapImport_GetImportFileInfo_Row", resourceCulture);
            }
        }
        
        public static string MapImport_GetImportTraitInfo_File_does_not_contain_two_columns_that_are_valid_range_or_row_columns_ {
            get {
                return ResourceManager.GetString("MapImport_GetImportTraitInfo_File_does_not_contain_two_columns_that_are_valid_range_or_row_columns_", resourceCulture);
            }
        }

        public static string MapImport_GetImportTraitInfo_Header_columns_cannot_be_left_empty {
            get {
                return ResourceManager.GetString("MapImport_GetImportTraitInfo_Header_columns_cannot_be_left_empty", resourceCulture);
            }
        }
        
        public static string MapImport_ImportFile_File_type_not_of_type_CSV {
            get {
                return ResourceManager.GetString("MapImport_ImportFile_File_type_not_of_type_CSV", resourceCulture);
            }
        }
        
        public static string MapImport_ImportFile_File_Type_not_of_type_TXT {
            get {
                return ResourceManager.GetString("MapImport_ImportFile_File_Type_not_of_type_TXT", resourceCulture);
            }
        }
        
        public static string MapImport_ImportFile_FromFile__0___not_found {
            get {
                return ResourceManager.GetString("MapImport_ImportFile_FromFile__0___not_found", resourceCulture);
            }
        }
        
        public static string MapImportCancelledFormatMessage {
            get {
                return ResourceManager.GetString("MapImportCancelledFormatMessage", resourceCulture);
            }
        }
        
        public static string MapImportComplete {
            get {
                return ResourceManager.GetString("MapImportComplete", resourceCulture);
            }
        }
        
        public static string MapInfoViewModel_AddChild__0__is_not_a_child_of__1_ {
            get {
                return ResourceManager.GetString("MapInfoViewModel_AddChild__0__is_not_a_child_of__1_", resourceCulture);
            }
        }
        
        public static string MapListViewModel_HelperText_search_maps {
            get {
                return ResourceManager.GetString("MapListViewModel_HelperText_search_maps", resourceCulture);
            }
        }
        
        public static string MapListViewModel_SelectOk_Could_not_find_sub_map_in_map_ {
            get {
                return ResourceManager.GetString("MapListViewModel_SelectOk_Could_not_find_sub_map_in_map_", resourceCulture);
            }
        }

        public static string MapListViewModel_SelectOk_Error_opening_map {
            get {
                return ResourceManager.GetString("MapListViewModel_SelectOk_Error_opening_map", resourceCulture);
            }
        }
        
        public static string MapName {
            get {
                return ResourceManager.GetString("MapName", resourceCulture);
            }
        }
        
        public static System.Drawing.Icon MapPackage {
            get {
                object obj = ResourceManager.GetObject("MapPackage", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        public static string MapPathCreationError {
            get {
                return ResourceManager.GetString("MapPathCreationError", resourceCulture);
            }
        }
        
        public static string MapRowIncrementCanNotBeZero {
            get {
                return ResourceManager.GetString("MapRowIncrementCanNotBeZero", resourceCulture);
            }
        }
        
        public static string Maps {
            get {
                return ResourceManager.GetString("Maps", resourceCulture);
            }
        }
        
        public static string MapSize_ExcelMapExporter {
            get {
                return ResourceManager.GetString("MapSize_ExcelMapExporter", resourceCulture);
            }
        }
        
        public static string MapSizeEqualToOrLessThanStartRangeRowError {
            get {
                return ResourceManager.GetString("MapSizeEqualToOrLessThanStartRangeRowError", resourceCulture);
            }
        }
        
        public static string MapSizeExceeded {
            get {
                return ResourceManager.GetString("MapSizeExceeded", resourceCulture);
            }
        }

        public static string MapsScreenViewModel_AppendSafeCopy_Copy {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_AppendSafeCopy_Copy", resourceCulture);
            }
        }

        public static string MapsScreenViewModel_CloseNewMapToolbox_Copying__0_ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_CloseNewMapToolbox_Copying__0_", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_CloseNewMapToolbox_Copying_map_info___ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_CloseNewMapToolbox_Copying_map_info___", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_ConfirmDeleteMap_Unable_to_delete_map_ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_ConfirmDeleteMap_Unable_to_delete_map_", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_CopySelectedMap_Copy_Failed {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_CopySelectedMap_Copy_Failed", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_DeleteMap__0__and__1__others {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_DeleteMap__0__and__1__others", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_DeleteMap_You_are_about_to_delete_a_map___0_____This_cannot_be_undone___Are_you_sure_you_want_to_continue_ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_DeleteMap_You_are_about_to_delete_a_map___0_____This_cannot_be_undone___" +
                        "Are_you_sure_you_want_to_continue_", resourceCulture);
            }
        }

        public static string MapsScreenViewModel_EnterHarvest_Failed_to_load {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_EnterHarvest_Failed_to_load", resourceCulture);
            }
        }

        public static string MapsScreenViewModel_EnterHarvest_Failed_to_load_sub_map___Verify_the_map_exists_and_try_again {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_EnterHarvest_Failed_to_load_sub_map___Verify_the_map_exists_and_try_again" +
                        "", resourceCulture);
            }
        }

        public static string MapsScreenViewModel_EnterHarvest_Failed_to_open_map_database___Verify_the_map_database_exists_and_try_again {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_EnterHarvest_Failed_to_open_map_database___Verify_the_map_database_exists_" +
                        "and_try_again", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_FinishMapCopy_Closing_databases___ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_FinishMapCopy_Closing_databases___", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_FinishMapCopy_Copying_identifiers___ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_FinishMapCopy_Copying_identifiers___", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_FinishMapCopy_Copying_identifiers______0___1__ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_FinishMapCopy_Copying_identifiers______0___1__", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_FinishMapCopy_Copying_sub_maps___ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_FinishMapCopy_Copying_sub_maps___", resourceCulture);
            }
        }
        

        public static string MapsScreenViewModel_MapsScreenViewModel_Maps {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_MapsScreenViewModel_Maps", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_MapsViewModelSelectedItemChanged_ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_MapsViewModelSelectedItemChanged_", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_ViewSelectedMap_Could_not_display_map__ {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_ViewSelectedMap_Could_not_display_map__", resourceCulture);
            }
        }
        
        public static string MapsScreenViewModel_ViewSelectedMap_Error_Opening_Map {
            get {
                return ResourceManager.GetString("MapsScreenViewModel_ViewSelectedMap_Error_Opening_Map", resourceCulture);
            }
        }
        
        public static string MapStatisticsViewModel_MoistureAverage_No_Data {
            get {
                return ResourceManager.GetString("MapStatisticsViewModel_MoistureAverage_No_Data", resourceCulture);
            }
        }
        
        public static string MapToolboxViewModel_ToolboxHeader_Select_Map {
            get {
                return ResourceManager.GetString("MapToolboxViewModel_ToolboxHeader_Select_Map", resourceCulture);
            }
        }
        
        public static string MapTypeFourRow {
            get {
                return ResourceManager.GetString("MapTypeFourRow", resourceCulture);
            }
        }
        
        public static string MapTypeRangeRow {
            get {
                return ResourceManager.GetString("MapTypeRangeRow", resourceCulture);
            }
        }
        
        public static string MapTypeStdPlotId {
            get {
                return ResourceManager.GetString("MapTypeStdPlotId", resourceCulture);
            }
        }
        
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        public static string Max__0_ {
            get {
                return ResourceManager.GetString("Max__0_", resourceCulture);
            }
        }
        
        public static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        public static string MaximumYield {
            get {
                return ResourceManager.GetString("MaximumYield", resourceCulture);
            }
        }
        
        public static string Medium {
            get {
                return ResourceManager.GetString("Medium", resourceCulture);
            }
        }
        
        public static string MessageBoxButtonRetry {
            get {
                return ResourceManager.GetString("MessageBoxButtonRetry", resourceCulture);
            }
        }
        
        public static string MessageBtn_Ignore {
            get {
                return ResourceManager.GetString("MessageBtn_Ignore", resourceCulture);
            }
        }
        
        public static string MessageBtnRetry {
            get {
                return ResourceManager.GetString("MessageBtnRetry", resourceCulture);
            }
        }
        
        public static string MessageButton_Close {
            get {
                return ResourceManager.GetString("MessageButton_Close", resourceCulture);
            }
        }
        
        public static string MessageButton_Continue {
            get {
                return ResourceManager.GetString("MessageButton_Continue", resourceCulture);
            }
        }
        
        public static string MessageButton_Ok {
            get {
                return ResourceManager.GetString("MessageButton_Ok", resourceCulture);
            }
        }
        
        public static string Metric {
            get {
                return ResourceManager.GetString("Metric", resourceCulture);
            }
        }
        
        public static string Min__0_ {
            get {
                return ResourceManager.GetString("Min__0_", resourceCulture);
            }
        }
        
        public static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        public static string MinimumFreeDiskSpaceForHarvestDescription {
            get {
                return ResourceManager.GetString("MinimumFreeDiskSpaceForHarvestDescription", resourceCulture);
            }
        }
        
        public static string MinimumYield {
            get {
                return ResourceManager.GetString("MinimumYield", resourceCulture);
            }
        }
        
        public static string MinutesAgo {
            get {
                return ResourceManager.GetString("MinutesAgo", resourceCulture);
            }
        }
        
        public static string MelbevoActivation {
            get {
                return ResourceManager.GetString("MelbevoActivation", resourceCulture);
            }
        }
        
        public static string MelbevoPlatformConverter_ReadJson_Error_parsing__0__string___1_ {
            get {
                return ResourceManager.GetString("MelbevoPlatformConverter_ReadJson_Error_parsing__0__string___1_", resourceCulture);
            }
        }
        
        public static string MelbevoPlatformConverter_ReadJson_Unexpected_token_or_value_when_parsing_version__Token___0___Value___1_ {
            get {
                return ResourceManager.GetString("MelbevoPlatformConverter_ReadJson_Unexpected_token_or_value_when_parsing_version__Token___0__" +
                        "_Value___1_", resourceCulture);
            }
        }
        
        public static string MelbevoPlatformConverter_WriteJson_Expected__0__object_value {
            get {
                return ResourceManager.GetString("MelbevoPlatformConverter_WriteJson_Expected__0__object_value", resourceCulture);
            }
        }
        
        public static string Missing_SCiO_NIR_Sensor {
            get {
                return ResourceManager.GetString("Missing_SCiO_NIR_Sensor", resourceCulture);
            }
        }
        
        public static string ModuleFirmware {
            get {
                return ResourceManager.GetString("ModuleFirmware", resourceCulture);
            }
        }
        
        public static string ModuleFirmwareViewModel_ModuleFirmwareViewModel_Version {
            get {
                return ResourceManager.GetString("ModuleFirmwareViewModel_ModuleFirmwareViewModel_Version", resourceCulture);
            }
        }
        
        public static string Moisture {
            get {
                return ResourceManager.GetString("Moisture", resourceCulture);
            }
        }
        
        public static string Moisture_curve_for_sample_ {
            get {
                return ResourceManager.GetString("Moisture_curve_for_sample_", resourceCulture);
            }
        }
        
        public static string Moisture1 {
            get {
                return ResourceManager.GetString("Moisture1", resourceCulture);
            }
        }
        
        public static string MoistureCurveConflict {
            get {
                return ResourceManager.GetString("MoistureCurveConflict", resourceCulture);
            }
        }
        
        public static string MoistureCurveConflictWithLocalCurve {
            get {
                return ResourceManager.GetString("MoistureCurveConflictWithLocalCurve", resourceCulture);
            }
        }
        
        public static string MoistureCurveCreation {
            get {
                return ResourceManager.GetString("MoistureCurveCreation", resourceCulture);
            }
        }
        
        public static string MoistureCurveCreationUnsuccessful {
            get {
                return ResourceManager.GetString("MoistureCurveCreationUnsuccessful", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CalibrationTempProperty_The_probe_temperature_at_the_time_the_calibration_was_done__always_degrees_celsius_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CalibrationTempProperty_The_probe_temperature_at_the_time_the_cali" +
                        "bration_was_done__always_degrees_celsius_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CanSelectOk_Invalid_Calibration_Temperature {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CanSelectOk_Invalid_Calibration_Temperature", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CanSelectOk_Invalid_coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CanSelectOk_Invalid_coefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CanSelectOk_Invalid_value_for_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CanSelectOk_Invalid_value_for_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CurveLoadErrorCaption {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CurveLoadErrorCaption", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_CurveLoadErrorMessage {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_CurveLoadErrorMessage", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_DiscardChanges_Failed_to_reset_moisture_curve__Connection_to_GrainGage_lost_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_DiscardChanges_Failed_to_reset_moisture_curve__Connection_to_Grai" +
                        "nGage_lost_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_DiscardChanges_Moisture_curve_load_failed {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_DiscardChanges_Moisture_curve_load_failed", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_DiscardChanges_Restoring_Curve__0_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_DiscardChanges_Restoring_Curve__0_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_EffectiveCupVolumeProperty_Compensated_Chamber_Volume {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_EffectiveCupVolumeProperty_Compensated_Chamber_Volume", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_EffectiveCupVolumeProperty_The_effective_volume_of_the_test_weight_chamber__Calibrated_so_that_test_weights_can_better_match_a_referenced_standard {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_EffectiveCupVolumeProperty_The_effective_volume_of_the_test_weigh" +
                        "t_chamber__Calibrated_so_that_test_weights_can_better_match_a_referenced_s" +
                        "tandard", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_EmfProperty_EM_Frequency_coefficient_to_use_when_computing_EM_Test_Weight {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_EmfProperty_EM_Frequency_coefficient_to_use_when_computing_EM_Test" +
                        "_Weight", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_EmVProperty_EM_Voltage_coefficient_to_use_when_computing_EM_Test_Weight {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_EmVProperty_EM_Voltage_coefficient_to_use_when_computing_EM_Test_Weight", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_EmZProperty_EMZ_coefficient_to_use_when_computing_EM_Test_Weight {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_EmZProperty_EMZ_coefficient_to_use_when_computing_EM_Test_Weight", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_FullBucketWeightProperty_Full_Bucket_Weight {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_FullBucketWeightProperty_Full_Bucket_Weight", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_FullBucketWeightProperty_The_reference_weight_used_to_consider_the_bucket_full__This_setting__along_with_the_trip_point__indicates_the_amount_of_weight_required_in_the_bucket_for_a_cycle_to_trip_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_FullBucketWeightProperty_The_reference_weight_used_to_consider_the" +
                        "_bucket_full__This_setting__along_with_the_trip_point__indicates_the_amount" +
                        "_of_weight_required_in_the_bucket_for_a_cycle_to_trip_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_FullChamberWeightProperty_Full_Chamber_Weight {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_FullChamberWeightProperty_Full_Chamber_Weight", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_FullChamberWeightProperty_The_reference_weight_used_to_consider_the_chamber_full__This_setting__along_with_the_chamber_head_room__indicates_the_minimum_amount_of_weight_required_in_the_bucket_for_the_moisture_and_testweight_to_be_included_in_the_cycle_totals__Also__this_is_the_threshold_that_determines_if_there_is_enough_weight_to_trigger_additional_sub_cycles_if_the_max_sub_cycle_count_has_not_been_met_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_FullChamberWeightProperty_The_reference_weight_used_to_consider_th" +
                        "e_chamber_full__This_setting__along_with_the_chamber_head_room__indicates_th" +
                        "e_minimum_amount_of_weight_required_in_the_bucket_for_the_moisture_and_testwe" +
                        "ight_to_be_included_in_the_cycle_totals__Also__this_is_the_threshold_that_dete" +
                        "rmines_if_there_is_enough_weight_to_trigger_additional_sub_cycles_if_the_max_" +
                        "sub_cycle_count_has_not_been_met_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_GetOrCreateConstituentOffsetProperty__Offset {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_GetOrCreateConstituentOffsetProperty__Offset", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_IncompatibleCalibrationFile {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_IncompatibleCalibrationFile", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoistureCallback_Failed_to_load_moisture_curve {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoistureCallback_Failed_to_load_moisture_curve", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoistureCallback_The_moisture_curve_failed_to_be_loaded_to_the_device_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoistureCallback_The_moisture_curve_failed_to_be_loaded_to_the" +
                        "_device_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Curve_points_must_be_in_incrementing_order {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Curve_points_must_be_in_inc" +
                        "rementing_order", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_First_point_must_be_0_0 {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_First_point_must_be_0_0", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Moisture_point_out_of_range___Max_value_is___0_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Moisture_point_out_of_range" +
                        "___Max_value_is___0_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Voltage_point_out_of_range___Max_value_is___0_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Voltage_point_out_of_range" +
                        "___Max_value_is___0_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_M2GrainModelProperty_H2_Moisture_2_0_Grain_Model {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_M2GrainModelProperty_H2_Moisture_2_0_Grain_Model", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_M2GrainModelProperty_The_grain_model_used_for_H2_Moisture_2_0_calculation__Set_to_the_type_of_Grain_being_harvested_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_M2GrainModelProperty_The_grain_model_used_for_H2_Moisture_2_0_ca" +
                        "lculation__Set_to_the_type_of_Grain_being_harvested_", resourceCulture);
            }
        }
    }
}

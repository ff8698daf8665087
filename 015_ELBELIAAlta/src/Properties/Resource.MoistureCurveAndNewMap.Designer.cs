namespace ELBELIA.Alta.Properties {
    public partial class Resource {
        
        public static string MoistureCurveEditViewModel_M2OffsetProperty_H2_Moisture_2_0_Adjustment_Coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_M2OffsetProperty_H2_Moisture_2_0_Adjustment_Coeffici" +
                        "ent", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_M2OffsetProperty_The_calibration_factor_used_for_H2_Moisture_2_0_moisture_calculation__Generated_by_the_chamber_calibration_wizard_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_M2OffsetProperty_The_calibration_factor_used_for_H2_" +
                        "Moisture_2_0_moisture_calculation__Generated_by_the_chamber_calibration_wizard" +
                        "_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_MoistureCurveEditViewModel_Moisture_Curve_Edit {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_MoistureCurveEditViewModel_Moisture_Curve_Edit", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_OnLightboxLoad_Failed_to_load_the_moisture_curve_edit_screen_because_required_data_was_not_provided_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_OnLightboxLoad_Failed_to_load_the_moisture_curve_edit" +
                        "_screen_because_required_data_was_not_provided_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_OnLightboxLoad_Moisture {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_OnLightboxLoad_Moisture", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_OnToolboxCancelled_Save {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_OnToolboxCancelled_Save", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_OnToolboxCancelled_Save_Changes_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_OnToolboxCancelled_Save_Changes_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_OnToolboxCancelled_Would_you_like_to_save_this_moisture_curve_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_OnToolboxCancelled_Would_you_like_to_save_this_moistu" +
                        "re_curve_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_PerformCycle_Check_the_moisture_points_for_invalid_values {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_PerformCycle_Check_the_moisture_points_for_invalid_val" +
                        "ues", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_PerformCycle_Failed_to_load_moisture_curve__Cycle_cannot_be_performed {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_PerformCycle_Failed_to_load_moisture_curve__Cycle_cann" +
                        "ot_be_performed", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_PerformCycle_Invalid_Moisture_Points {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_PerformCycle_Invalid_Moisture_Points", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_PerformCycle_Moisture_curve_load_failed {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_PerformCycle_Moisture_curve_load_failed", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_ScioCropProperty_SCiO_Crop {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_ScioCropProperty_SCiO_Crop", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_ScioCropProperty_The_crop_model_to_use_for_SCiO_sensor_scans_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_ScioCropProperty_The_crop_model_to_use_for_SCiO_senso" +
                        "r_scans_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectedCalibrationIntendedFor__0__ContinuePrompt {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectedCalibrationIntendedFor__0__ContinuePrompt", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectedCalibrationIntendedFor__0__ErrorMessage {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectedCalibrationIntendedFor__0__ErrorMessage", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectOk_Failed_to_save_moisture_curve {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectOk_Failed_to_save_moisture_curve", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectOk_Moisture_curve_directory_could_not_be_found_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectOk_Moisture_curve_directory_could_not_be_found_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectOk_Storing__0_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectOk_Storing__0_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_SelectOk_Unsupported_Device {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_SelectOk_Unsupported_Device", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_TempCompCoefProperty_Temperature_Coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_TempCompCoefProperty_Temperature_Coefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_TempCompCoefProperty_The_moisture_blade_temperature_coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_TempCompCoefProperty_The_moisture_blade_temperature_c" +
                        "oefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_A_moisture_curve_with_this_name_already_exists_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_A_moisture_curve_with_this_name_already_exists_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Curve_name_required {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Curve_name_required", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Invalid_EmF_coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Invalid_EmF_coefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Invalid_EmV_coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Invalid_EmV_coefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Invalid_EmZ_coefficient {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Invalid_EmZ_coefficient", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Name_contains_invalid_characters {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Name_contains_invalid_characters", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_this_Name_exceeds_maximum_length {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_this_Name_exceeds_maximum_length", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_WaitThreadDoWork_Timed_out {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_WaitThreadDoWork_Timed_out", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_WaitThreadDoWork_Timed_out_waiting_for_moisture_curve_to_be_loaded_to_the_device_ {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_WaitThreadDoWork_Timed_out_waiting_for_moisture_curve" +
                        "_to_be_loaded_to_the_device_", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_WatchLoadMoistureCurveThread_Failed_to_load_moisture_curve_to_device {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_WatchLoadMoistureCurveThread_Failed_to_load_moisture_c" +
                        "urve_to_device", resourceCulture);
            }
        }
        
        public static string MoistureCurveEditViewModel_WatchLoadMoistureCurveThread_Timeout_out_waiting_for_response {
            get {
                return ResourceManager.GetString("MoistureCurveEditViewModel_WatchLoadMoistureCurveThread_Timeout_out_waiting_for_r" +
                        "esponse", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_DeleteCurve_An_error_occurred_while_attempting_to_delete_the_moisture_curve_ {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_DeleteCurve_An_error_occurred_while_attempting_to_delete_t" +
                        "he_moisture_curve_", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_DeleteCurve_Error {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_DeleteCurve_Error", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_DeleteSelectedCurve_Are_you_sure_you_want_to_delete_the__0__moisture_curve_ {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_DeleteSelectedCurve_Are_you_sure_you_want_to_delete_the__0" +
                        "__moisture_curve_", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_DeleteSelectedCurve_Confirm_moisture_curve_delete {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_DeleteSelectedCurve_Confirm_moisture_curve_delete", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_GetMoistureCurves_Failed_to_load_moisture_curves {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_GetMoistureCurves_Failed_to_load_moisture_curves", resourceCulture);
            }
        }
        
        public static string MoistureCurveListItem_GetMoistureCurves_The_current_device_is_unsupported {
            get {
                return ResourceManager.GetString("MoistureCurveListItem_GetMoistureCurves_The_current_device_is_unsupported", resourceCulture);
            }
        }
        
        public static string MoistureCurveListViewModel__toolboxHeader_Moisture_Curve_List {
            get {
                return ResourceManager.GetString("MoistureCurveListViewModel__toolboxHeader_Moisture_Curve_List", resourceCulture);
            }
        }
        
        public static string MoistureCurveListViewModel_MoistureCurveListViewModel_Default {
            get {
                return ResourceManager.GetString("MoistureCurveListViewModel_MoistureCurveListViewModel_Default", resourceCulture);
            }
        }
        
        public static string MoistureCurves {
            get {
                return ResourceManager.GetString("MoistureCurves", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizard_CompetedSuccessfullyMessage {
            get {
                return ResourceManager.GetString("MoistureCurveWizard_CompetedSuccessfullyMessage", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizard_SettingUpForSampling {
            get {
                return ResourceManager.GetString("MoistureCurveWizard_SettingUpForSampling", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizardViewModel_GenerateMoistureCurve_The_sample_moisture_percents_are_not_valid_ {
            get {
                return ResourceManager.GetString("MoistureCurveWizardViewModel_GenerateMoistureCurve_The_sample_moisture_percents_a" +
                        "re_not_valid_", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizardViewModel_RunWetSample_An_error_occurred_while_generating_the_moisture_curve___0_ {
            get {
                return ResourceManager.GetString("MoistureCurveWizardViewModel_RunWetSample_An_error_occurred_while_generating_the_" +
                        "moisture_curve___0_", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizardViewModel_this_The_sample_moisture_is_required_ {
            get {
                return ResourceManager.GetString("MoistureCurveWizardViewModel_this_The_sample_moisture_is_required_", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizardViewModel_this_The_sample_moisture_must_be_a_number_ {
            get {
                return ResourceManager.GetString("MoistureCurveWizardViewModel_this_The_sample_moisture_must_be_a_number_", resourceCulture);
            }
        }
        
        public static string MoistureCurveWizardViewModel_this_The_value_must_be_between__0__and__1_ {
            get {
                return ResourceManager.GetString("MoistureCurveWizardViewModel_this_The_value_must_be_between__0__and__1_", resourceCulture);
            }
        }
        
        public static string MoistureEdit_Recalibrate {
            get {
                return ResourceManager.GetString("MoistureEdit_Recalibrate", resourceCulture);
            }
        }
        
        public static string MoistureSettingsViewModel_Header_Moisture_Settings {
            get {
                return ResourceManager.GetString("MoistureSettingsViewModel_Header_Moisture_Settings", resourceCulture);
            }
        }
        
        public static string MoistureSettingsViewModel_MaximumMoistureDisplayName_Maximum_Moisture {
            get {
                return ResourceManager.GetString("MoistureSettingsViewModel_MaximumMoistureDisplayName_Maximum_Moisture", resourceCulture);
            }
        }
        
        public static string MoistureSettingsViewModel_MinimumMoistureDisplayName_Minimum_Moisture {
            get {
                return ResourceManager.GetString("MoistureSettingsViewModel_MinimumMoistureDisplayName_Minimum_Moisture", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameCannotBeChanged {
            get {
                return ResourceManager.GetString("NameCannotBeChanged", resourceCulture);
            }
        }
        
        public static string NameCannotBeEmpty {
            get {
                return ResourceManager.GetString("NameCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string NameEqualsParam {
            get {
                return ResourceManager.GetString("NameEqualsParam", resourceCulture);
            }
        }
        
        public static string NameEqualsParameter_ToString_ {
            get {
                return ResourceManager.GetString("NameEqualsParameter_ToString_", resourceCulture);
            }
        }
        
        public static string NameLengthError {
            get {
                return ResourceManager.GetString("NameLengthError", resourceCulture);
            }
        }
        
        public static string NameParam {
            get {
                return ResourceManager.GetString("NameParam", resourceCulture);
            }
        }
        
        public static string NavigationCannotMovePieceError {
            get {
                return ResourceManager.GetString("NavigationCannotMovePieceError", resourceCulture);
            }
        }
        
        public static string NavigationCurrentStartingPlotNotSetError {
            get {
                return ResourceManager.GetString("NavigationCurrentStartingPlotNotSetError", resourceCulture);
            }
        }
        
        public static string NavigationData_NavigationData_The_number_of_observers_must_be_greater_than_0 {
            get {
                return ResourceManager.GetString("NavigationData_NavigationData_The_number_of_observers_must_be_greater_than_0", resourceCulture);
            }
        }
        
        public static string NavigationDirectionsInvalidError {
            get {
                return ResourceManager.GetString("NavigationDirectionsInvalidError", resourceCulture);
            }
        }
        
        public static string NavigationInformation {
            get {
                return ResourceManager.GetString("NavigationInformation", resourceCulture);
            }
        }
        
        public static string NavigationListLoadError {
            get {
                return ResourceManager.GetString("NavigationListLoadError", resourceCulture);
            }
        }
        
        public static string NavigationLocationViewModel_OkSelected_Failed_to_re_enable_collection {
            get {
                return ResourceManager.GetString("NavigationLocationViewModel_OkSelected_Failed_to_re_enable_collection", resourceCulture);
            }
        }
        
        public static string NavigationLocationViewModel_OkSelected_Out_of_bounds {
            get {
                return ResourceManager.GetString("NavigationLocationViewModel_OkSelected_Out_of_bounds", resourceCulture);
            }
        }
        
        public static string NavigationLocationViewModel_OkSelected_Select_a_plot_that_is_within_the_sub_map {
            get {
                return ResourceManager.GetString("NavigationLocationViewModel_OkSelected_Select_a_plot_that_is_within_the_sub_map", resourceCulture);
            }
        }
        
        public static string NavigationNoCurrentCollectorPieceSetError {
            get {
                return ResourceManager.GetString("NavigationNoCurrentCollectorPieceSetError", resourceCulture);
            }
        }
        
        public static string NavigationNoPathSetError {
            get {
                return ResourceManager.GetString("NavigationNoPathSetError", resourceCulture);
            }
        }
        
        public static string NavigationPathPositionBlockNoAdjacentCellsError {
            get {
                return ResourceManager.GetString("NavigationPathPositionBlockNoAdjacentCellsError", resourceCulture);
            }
        }
        
        public static string NavigationPreviousPlotAndCurrentPlotTheSameError {
            get {
                return ResourceManager.GetString("NavigationPreviousPlotAndCurrentPlotTheSameError", resourceCulture);
            }
        }
        
        public static string NavigationPrimaryDirectionError {
            get {
                return ResourceManager.GetString("NavigationPrimaryDirectionError", resourceCulture);
            }
        }
        
        public static string NavigationRotatePieceError {
            get {
                return ResourceManager.GetString("NavigationRotatePieceError", resourceCulture);
            }
        }
        
        public static string NavigationSecondaryDirectionError {
            get {
                return ResourceManager.GetString("NavigationSecondaryDirectionError", resourceCulture);
            }
        }
        
        public static string NavigationSequence_Sequence__ {
            get {
                return ResourceManager.GetString("NavigationSequence_Sequence__", resourceCulture);
            }
        }
        
        public static string NavigationServiceProvider_CreateNavigator_Navigation_Data_of_type__0__expected {
            get {
                return ResourceManager.GetString("NavigationServiceProvider_CreateNavigator_Navigation_Data_of_type__0__expected", resourceCulture);
            }
        }
        
        public static string NavigationServicesWereNotFound {
            get {
                return ResourceManager.GetString("NavigationServicesWereNotFound", resourceCulture);
            }
        }
        
        public static string NavigationSpatialLegend_CurrentPrimaryObserverPositionDescription_Current_position {
            get {
                return ResourceManager.GetString("NavigationSpatialLegend_CurrentPrimaryObserverPositionDescription_Current_positi" +
                        "on", resourceCulture);
            }
        }
        
        public static string NavigationSpatialLegend_NextPositionDescription_Next_position {
            get {
                return ResourceManager.GetString("NavigationSpatialLegend_NextPositionDescription_Next_position", resourceCulture);
            }
        }
        
        public static string NavigationSpatialLegend_OutsideNavigationDescription_Outside_navigation_pattern {
            get {
                return ResourceManager.GetString("NavigationSpatialLegend_OutsideNavigationDescription_Outside_navigation_pattern", resourceCulture);
            }
        }
        
        public static string NavigationSpatialLegend_ProjectedSequenceDescription_Projected_sequence_number {
            get {
                return ResourceManager.GetString("NavigationSpatialLegend_ProjectedSequenceDescription_Projected_sequence_number", resourceCulture);
            }
        }
        
        public static string NavigationSpatialLegend_VisitedPositionDescription_Visited {
            get {
                return ResourceManager.GetString("NavigationSpatialLegend_VisitedPositionDescription_Visited", resourceCulture);
            }
        }
        
        public static string NegativeNumberError {
            get {
                return ResourceManager.GetString("NegativeNumberError", resourceCulture);
            }
        }
        
        public static string NegitiveSign {
            get {
                return ResourceManager.GetString("NegitiveSign", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewCoefficientWithColon {
            get {
                return ResourceManager.GetString("NewCoefficientWithColon", resourceCulture);
            }
        }
        
        public static string NewEmptyMap {
            get {
                return ResourceManager.GetString("NewEmptyMap", resourceCulture);
            }
        }
        
        public static string NewestSort {
            get {
                return ResourceManager.GetString("NewestSort", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_GetFileFromFileExplorer_Error_in_file_header____0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_GetFileFromFileExplorer_Error_in_file_header____0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_GetFileFromFileExplorer_Supported_File_Types___csv___txt____txt___csv_CSV_Files__csv____csv_Text_Files___txt____txt {
            get {
                return ResourceManager.GetString("NewMapViewModel_GetFileFromFileExplorer_Supported_File_Types___csv___txt____txt___csv_CSV_Files__csv____csv_Text_Files___txt____txt", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_HorizontalIsChecked_Horizontal {
            get {
                return ResourceManager.GetString("NewMapViewModel_HorizontalIsChecked_Horizontal", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_HorizontalIsChecked_Vertical {
            get {
                return ResourceManager.GetString("NewMapViewModel_HorizontalIsChecked_Vertical", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_OnDecrementStartingRowValueCommand_Starting_row_must_be_between_" +
                        "_0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_OnIncrementEndingRowValue_Ending_row_must_be_between__0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ResetNewMap_New_Map {
            get {
                return ResourceManager.GetString("NewMapViewModel_ResetNewMap_New_Map", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_SerpintinePatternIsChecked_Sequential {
            get {
                return ResourceManager.GetString("NewMapViewModel_SerpintinePatternIsChecked_Sequential", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_SerpintinePatternIsChecked_Serpentine {
            get {
                return ResourceManager.GetString("NewMapViewModel_SerpintinePatternIsChecked_Serpentine", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this__5_digit_max {
            get {
                return ResourceManager.GetString("NewMapViewModel_this__5_digit_max", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_A_map_with_this_name_already_exists {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_A_map_with_this_name_already_exists", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Cannot_be_larger_than__0_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Cannot_be_larger_than__0_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Cannot_be_larger_than_Ranges_Deep {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Cannot_be_larger_than_Ranges_Deep", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Cannot_be_larger_than_Rows_Wide {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Cannot_be_larger_than_Rows_Wide", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Cannot_equal_Starting_Range {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Cannot_equal_Starting_Range", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Cannot_equal_Starting_Row {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Cannot_equal_Starting_Row", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Map_name_contains_invalid_characters {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Map_name_contains_invalid_characters", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Map_name_not_valid {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Map_name_not_valid", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Map_Name_Required {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Map_Name_Required", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Not_a_valid_number {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Not_a_valid_number", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Ranges_Deep_value_not_valid {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Ranges_Deep_value_not_valid", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Rows_Wide_value_not_valid {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Rows_Wide_value_not_valid", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Value_is_too_large {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Value_is_too_large", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Value_is_too_small {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Value_is_too_small", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_this_Value_Required {
            get {
                return ResourceManager.GetString("NewMapViewModel_this_Value_Required", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_Range_increment_value {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_Range_increment_value", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_range_value {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_range_value", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_Row_increment_value {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_Row_increment_value", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_row_value {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_row_value", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_starting_Range {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_starting_Range", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_starting_Row {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_starting_Row", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_value_for_Ranges_deep {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_value_for_Ranges_deep", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Invalid_value_for_Rows_wide {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Invalid_value_for_Rows_wide", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Range_value_must_be_between_0_999 {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Range_value_must_be_between_0_999", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Starting_Range_must_be_between_0__0_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Starting_Range_must_be_between_0__0_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateRangeRow_Starting_Row_must_be_between_0__0_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateRangeRow_Starting_Row_must_be_between_0__0_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Ending_range_can_not_be_blank_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Ending_range_can_not_be_blank_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Ending_Range_must_be_between__0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Ending_row_can_not_be_blank_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Ending_row_can_not_be_blank_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Ending_Row_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Ending_Row_must_be_between__0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Parent_map_could_not_be_determined_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Parent_map_could_not_be_determined_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Starting_range_can_not_be_blank_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Starting_range_can_not_be_blank_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Starting_Range_must_be_between__0___1_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Starting_row_can_not_be_blank_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Starting_row_can_not_be_blank_", resourceCulture);
            }
        }
        
        public static string NewMapViewModel_ValidateSubmap_Starting_Row_must_be_between__0___1_ {
            get {
                return ResourceManager.GetString("NewMapViewModel_ValidateSubmap_Starting_Row_must_be_between__0___1_", resourceCulture);
            }
        }
        
        public static string NewSlopeAndMotionCoefficient {
            get {
                return ResourceManager.GetString("NewSlopeAndMotionCoefficient", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string No_Button_Text {
            get {
                return ResourceManager.GetString("No_Button_Text", resourceCulture);
            }
        }
        
        public static string No_device_selected {
            get {
                return ResourceManager.GetString("No_device_selected", resourceCulture);
            }
        }
        
        public static string No_Enabled_Devices_Found {
            get {
                return ResourceManager.GetString("No_Enabled_Devices_Found", resourceCulture);
            }
        }
    }
}

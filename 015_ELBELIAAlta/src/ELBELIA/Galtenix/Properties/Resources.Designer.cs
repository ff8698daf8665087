namespace ELBELIA.Galtenix.Properties {
    public partial class Resource {
        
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

namespace ELBELIA.Devices.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ELBELIA.Devices.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Node id {0} is not a typical actuator node id.
        /// </summary>
        public static string AtypicalNodeIdConfiguration {
            get {
                return ResourceManager.GetString("AtypicalNodeIdConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown {0}.
        /// </summary>
        public static string UnknownFormatPrefix {
            get {
                return ResourceManager.GetString("UnknownFormatPrefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A calibration with this name already exists.
        /// </summary>
        public static string ACalibrationWithThisNameAlreadyExists {
            get {
                return ResourceManager.GetString("ACalibrationWithThisNameAlreadyExists", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Accelerometer eop.
        /// </summary>
        public static string AccelerometerEop {
            get {
                return ResourceManager.GetString("AccelerometerEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuation pending {0}.
        /// </summary>
        public static string ActuationPendingFormat {
            get {
                return ResourceManager.GetString("ActuationPendingFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator.
        /// </summary>
        public static string Actuator {
            get {
                return ResourceManager.GetString("Actuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator close failure {0}.
        /// </summary>
        public static string ActuatorCloseFailureFormat {
            get {
                return ResourceManager.GetString("ActuatorCloseFailureFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator cycle failure {0}.
        /// </summary>
        public static string ActuatorCycleFailureFormat {
            get {
                return ResourceManager.GetString("ActuatorCycleFailureFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Defines the actuator port assigned to control the {0}.
        /// </summary>
        public static string ActuatorMappingCommands_ActuatorMappingCommands_Defines_the_actuator_port_assigned_to_control_the__0_ {
            get {
                return ResourceManager.GetString("ActuatorMappingCommands_ActuatorMappingCommands_Defines_the_actuator_port_assigned_to_control_the__0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator Module1 name.
        /// </summary>
        public static string ActuatorModule1Name {
            get {
                return ResourceManager.GetString("ActuatorModule1Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator Module2 name.
        /// </summary>
        public static string ActuatorModule2Name {
            get {
                return ResourceManager.GetString("ActuatorModule2Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator module name {0}.
        /// </summary>
        public static string ActuatorModuleNameFormat {
            get {
                return ResourceManager.GetString("ActuatorModuleNameFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator open failure {0}.
        /// </summary>
        public static string ActuatorOpenFailureFormat {
            get {
                return ResourceManager.GetString("ActuatorOpenFailureFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings close state name {0}.
        /// </summary>
        public static string ActuatorSettings_CloseStateName {
            get {
                return ResourceManager.GetString("ActuatorSettings_CloseStateName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings close state name description.
        /// </summary>
        public static string ActuatorSettings_CloseStateNameDescription {
            get {
                return ResourceManager.GetString("ActuatorSettings_CloseStateNameDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings name {0}.
        /// </summary>
        public static string ActuatorSettings_Name {
            get {
                return ResourceManager.GetString("ActuatorSettings_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings name description.
        /// </summary>
        public static string ActuatorSettings_NameDescription {
            get {
                return ResourceManager.GetString("ActuatorSettings_NameDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings open state name {0}.
        /// </summary>
        public static string ActuatorSettings_OpenStateName {
            get {
                return ResourceManager.GetString("ActuatorSettings_OpenStateName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator settings open state name description.
        /// </summary>
        public static string ActuatorSettings_OpenStateNameDescription {
            get {
                return ResourceManager.GetString("ActuatorSettings_OpenStateNameDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator type property description.
        /// </summary>
        public static string ActuatorTypePropertyDescription {
            get {
                return ResourceManager.GetString("ActuatorTypePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Actuator type description.
        /// </summary>
        public static string ActuatorType_Description {
            get {
                return ResourceManager.GetString("ActuatorType_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Amount of time for the grain to settle before weight is captured.
        /// </summary>
        public static string Amount_of_time_for_the_grain_to_settle_before_weight_is_captured_ {
            get {
                return ResourceManager.GetString("Amount_of_time_for_the_grain_to_settle_before_weight_is_captured_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog.
        /// </summary>
        public static string Analog {
            get {
                return ResourceManager.GetString("Analog", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog absolute moisture voltage property description.
        /// </summary>
        public static string AnalogAbsoluteMoistureVoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogAbsoluteMoistureVoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog em frequence property display name.
        /// </summary>
        public static string AnalogEmFrequencePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogEmFrequencePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog em tare frequence property display name.
        /// </summary>
        public static string AnalogEmTareFrequencePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogEmTareFrequencePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog em tare voltage property display name.
        /// </summary>
        public static string AnalogEmTareVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogEmTareVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog em test weight property display name.
        /// </summary>
        public static string AnalogEmTestWeightPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogEmTestWeightPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog em voltage property display name.
        /// </summary>
        public static string AnalogEmVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogEmVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error check moisture tare.
        /// </summary>
        public static string AnalogErrorCheckMoistureTare {
            get {
                return ResourceManager.GetString("AnalogErrorCheckMoistureTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error check tare while retrieving moisture curve.
        /// </summary>
        public static string AnalogErrorCheckTareWhileRetrievingMoistureCurve {
            get {
                return ResourceManager.GetString("AnalogErrorCheckTareWhileRetrievingMoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error check tare while retrieving weight.
        /// </summary>
        public static string AnalogErrorCheckTareWhileRetrievingWeight {
            get {
                return ResourceManager.GetString("AnalogErrorCheckTareWhileRetrievingWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error check weight tare.
        /// </summary>
        public static string AnalogErrorCheckWeightTare {
            get {
                return ResourceManager.GetString("AnalogErrorCheckWeightTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error invalid settings need resetting.
        /// </summary>
        public static string AnalogErrorInvalidSettingsNeedResetting {
            get {
                return ResourceManager.GetString("AnalogErrorInvalidSettingsNeedResetting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error load moisture curve.
        /// </summary>
        public static string AnalogErrorLoadMoistureCurve {
            get {
                return ResourceManager.GetString("AnalogErrorLoadMoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error reset moisture curve.
        /// </summary>
        public static string AnalogErrorResetMoistureCurve {
            get {
                return ResourceManager.GetString("AnalogErrorResetMoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error reset settings.
        /// </summary>
        public static string AnalogErrorResetSettings {
            get {
                return ResourceManager.GetString("AnalogErrorResetSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error restore defaults unknown.
        /// </summary>
        public static string AnalogErrorRestoreDefaultsUnknown {
            get {
                return ResourceManager.GetString("AnalogErrorRestoreDefaultsUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve curve while loading curve.
        /// </summary>
        public static string AnalogErrorRetrieveCurveWhileLoadingCurve {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveCurveWhileLoadingCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve curve while saving curve.
        /// </summary>
        public static string AnalogErrorRetrieveCurveWhileSavingCurve {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveCurveWhileSavingCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve level readings.
        /// </summary>
        public static string AnalogErrorRetrieveLevelReadings {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveLevelReadings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve moisture.
        /// </summary>
        public static string AnalogErrorRetrieveMoisture {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveMoisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve moisture curve.
        /// </summary>
        public static string AnalogErrorRetrieveMoistureCurve {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveMoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve moisture while checking tare.
        /// </summary>
        public static string AnalogErrorRetrieveMoistureWhileCheckingTare {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveMoistureWhileCheckingTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve settings.
        /// </summary>
        public static string AnalogErrorRetrieveSettings {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve weight.
        /// </summary>
        public static string AnalogErrorRetrieveWeight {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error retrieve weight while checking tare.
        /// </summary>
        public static string AnalogErrorRetrieveWeightWhileCheckingTare {
            get {
                return ResourceManager.GetString("AnalogErrorRetrieveWeightWhileCheckingTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error save curve while saving curve.
        /// </summary>
        public static string AnalogErrorSaveCurveWhileSavingCurve {
            get {
                return ResourceManager.GetString("AnalogErrorSaveCurveWhileSavingCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error settings integrity failed reset failed.
        /// </summary>
        public static string AnalogErrorSettingsIntegrityFailedResetFailed {
            get {
                return ResourceManager.GetString("AnalogErrorSettingsIntegrityFailedResetFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error store curve unknown.
        /// </summary>
        public static string AnalogErrorStoreCurveUnknown {
            get {
                return ResourceManager.GetString("AnalogErrorStoreCurveUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error store setting unknown.
        /// </summary>
        public static string AnalogErrorStoreSettingUnknown {
            get {
                return ResourceManager.GetString("AnalogErrorStoreSettingUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error store settings.
        /// </summary>
        public static string AnalogErrorStoreSettings {
            get {
                return ResourceManager.GetString("AnalogErrorStoreSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error tare.
        /// </summary>
        public static string AnalogErrorTare {
            get {
                return ResourceManager.GetString("AnalogErrorTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog error tare unknown.
        /// </summary>
        public static string AnalogErrorTareUnknown {
            get {
                return ResourceManager.GetString("AnalogErrorTareUnknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog ghm test weight property display name.
        /// </summary>
        public static string AnalogGhmTestWeightPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogGhmTestWeightPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog hopper delay property display name.
        /// </summary>
        public static string AnalogHopperDelayPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogHopperDelayPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog left level reading property display name.
        /// </summary>
        public static string AnalogLeftLevelReadingPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLeftLevelReadingPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog left level tare property display name.
        /// </summary>
        public static string AnalogLeftLevelTarePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLeftLevelTarePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog left level threshold property display name.
        /// </summary>
        public static string AnalogLeftLevelThresholdPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLeftLevelThresholdPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog level clear delay property display name.
        /// </summary>
        public static string AnalogLevelClearDelayPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLevelClearDelayPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog level close threshold property display name.
        /// </summary>
        public static string AnalogLevelCloseThresholdPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLevelCloseThresholdPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog level trip source property display name.
        /// </summary>
        public static string AnalogLevelTripSourcePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLevelTripSourcePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell1 coefficient property display name.
        /// </summary>
        public static string AnalogLoadCell1CoefficientPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLoadCell1CoefficientPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell1 voltage property description.
        /// </summary>
        public static string AnalogLoadCell1VoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogLoadCell1VoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell2 coefficient property display name.
        /// </summary>
        public static string AnalogLoadCell2CoefficientPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLoadCell2CoefficientPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell2 voltage property description.
        /// </summary>
        public static string AnalogLoadCell2VoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogLoadCell2VoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell3 coefficient property display name.
        /// </summary>
        public static string AnalogLoadCell3CoefficientPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLoadCell3CoefficientPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell3 voltage property description.
        /// </summary>
        public static string AnalogLoadCell3VoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogLoadCell3VoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell4 coefficient property display name.
        /// </summary>
        public static string AnalogLoadCell4CoefficientPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLoadCell4CoefficientPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load Cell4 voltage property description.
        /// </summary>
        public static string AnalogLoadCell4VoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogLoadCell4VoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog load cell count property display name.
        /// </summary>
        public static string AnalogLoadCellCountPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogLoadCellCountPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog module name.
        /// </summary>
        public static string AnalogModuleName {
            get {
                return ResourceManager.GetString("AnalogModuleName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog moisture health status property display name.
        /// </summary>
        public static string AnalogMoistureHealthStatusPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogMoistureHealthStatusPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog moisture probe temp property display name.
        /// </summary>
        public static string AnalogMoistureProbeTempPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogMoistureProbeTempPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog moisture tare voltage description.
        /// </summary>
        public static string AnalogMoistureTareVoltageDescription {
            get {
                return ResourceManager.GetString("AnalogMoistureTareVoltageDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog moisture tare warning property display name.
        /// </summary>
        public static string AnalogMoistureTareWarningPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogMoistureTareWarningPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog moisture voltage property description.
        /// </summary>
        public static string AnalogMoistureVoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogMoistureVoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog optimization property display name.
        /// </summary>
        public static string AnalogOptimizationPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogOptimizationPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog Q property description.
        /// </summary>
        public static string AnalogQPropertyDescription {
            get {
                return ResourceManager.GetString("AnalogQPropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog Q tare property description.
        /// </summary>
        public static string AnalogQTarePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogQTarePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog right level reading property display name.
        /// </summary>
        public static string AnalogRightLevelReadingPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogRightLevelReadingPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog right level tare property display name.
        /// </summary>
        public static string AnalogRightLevelTarePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogRightLevelTarePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog right level threshold property display name.
        /// </summary>
        public static string AnalogRightLevelThresholdPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogRightLevelThresholdPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog slope and Motion1 G voltage property description.
        /// </summary>
        public static string AnalogSlopeAndMotion1GVoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogSlopeAndMotion1GVoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog slope and motion compensation property display name.
        /// </summary>
        public static string AnalogSlopeAndMotionCompensationPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogSlopeAndMotionCompensationPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog slope and motion voltage property description.
        /// </summary>
        public static string AnalogSlopeAndMotionVoltagePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogSlopeAndMotionVoltagePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog slope and motion zero G offset property display name.
        /// </summary>
        public static string AnalogSlopeAndMotionZeroGOffsetPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogSlopeAndMotionZeroGOffsetPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog supply voltage property display name.
        /// </summary>
        public static string AnalogSupplyVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogSupplyVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog test weight chamber volume property display name.
        /// </summary>
        public static string AnalogTestWeightChamberVolumePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogTestWeightChamberVolumePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog uncompensated weight property description.
        /// </summary>
        public static string AnalogUncompensatedWeightPropertyDescription {
            get {
                return ResourceManager.GetString("AnalogUncompensatedWeightPropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator error waiting for empty.
        /// </summary>
        public static string AnalogWeightCalibratorErrorWaitingForEmpty {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorErrorWaitingForEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for SM.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForSM {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForSM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for SM settings save.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForSMSettingsSave {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForSMSettingsSave", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for Side1.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForSide1 {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForSide1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for Side2.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForSide2 {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForSide2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for Side3.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForSide3 {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForSide3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight calibrator waiting for weight settings save.
        /// </summary>
        public static string AnalogWeightCalibratorWaitingForWeightSettingsSave {
            get {
                return ResourceManager.GetString("AnalogWeightCalibratorWaitingForWeightSettingsSave", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight health status property display name.
        /// </summary>
        public static string AnalogWeightHealthStatusPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogWeightHealthStatusPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight hold off property display name.
        /// </summary>
        public static string AnalogWeightHoldOffPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogWeightHoldOffPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight tare property description.
        /// </summary>
        public static string AnalogWeightTarePropertyDescription {
            get {
                return ResourceManager.GetString("AnalogWeightTarePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight tare warning property display name.
        /// </summary>
        public static string AnalogWeightTareWarningPropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogWeightTareWarningPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analog weight time property display name.
        /// </summary>
        public static string AnalogWeightTimePropertyDisplayName {
            get {
                return ResourceManager.GetString("AnalogWeightTimePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Are you sure.
        /// </summary>
        public static string AreYouSure {
            get {
                return ResourceManager.GetString("AreYouSure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to At Least1 sample required message.
        /// </summary>
        public static string AtLeast1SampleRequiredMessage {
            get {
                return ResourceManager.GetString("AtLeast1SampleRequiredMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to At least one installer is required.
        /// </summary>
        public static string AtLeastOneInstallerIsRequired {
            get {
                return ResourceManager.GetString("AtLeastOneInstallerIsRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to At least 2 moisture samples are required.
        /// </summary>
        public static string At_least_2_moisture_samples_are_required {
            get {
                return ResourceManager.GetString("At_least_2_moisture_samples_are_required", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto tare.
        /// </summary>
        public static string AutoTare {
            get {
                return ResourceManager.GetString("AutoTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auto tare weight.
        /// </summary>
        public static string AutoTareWeight {
            get {
                return ResourceManager.GetString("AutoTareWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aux actuator name.
        /// </summary>
        public static string AuxActuatorName {
            get {
                return ResourceManager.GetString("AuxActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aux gate string Format0 1 2 {0} {1} {2}.
        /// </summary>
        public static string AuxGateStringFormat0_1_2 {
            get {
                return ResourceManager.GetString("AuxGateStringFormat0_1_2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auxilliary.
        /// </summary>
        public static string Auxilliary {
            get {
                return ResourceManager.GetString("Auxilliary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS5 volt property display name.
        /// </summary>
        public static string BDS5VoltPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDS5VoltPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS accel temp property display name.
        /// </summary>
        public static string BDSAccelTempPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSAccelTempPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS accelerometer temperature.
        /// </summary>
        public static string BDSAccelerometerTemperature {
            get {
                return ResourceManager.GetString("BDSAccelerometerTemperature", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS board temp property display name.
        /// </summary>
        public static string BDSBoardTempPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSBoardTempPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup sample volume property display name.
        /// </summary>
        public static string BDSCupSampleVolumePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSCupSampleVolumePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup vibration cycle period property display name.
        /// </summary>
        public static string BDSCupVibrationCyclePeriodPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSCupVibrationCyclePeriodPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup vibration cycle period description.
        /// </summary>
        public static string BDSCupVibrationCyclePeriod_Description {
            get {
                return ResourceManager.GetString("BDSCupVibrationCyclePeriod_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup vibration duration property display name.
        /// </summary>
        public static string BDSCupVibrationDurationPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSCupVibrationDurationPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup vibration duration description.
        /// </summary>
        public static string BDSCupVibrationDuration_Description {
            get {
                return ResourceManager.GetString("BDSCupVibrationDuration_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS cup volume description.
        /// </summary>
        public static string BDSCupVolume_Description {
            get {
                return ResourceManager.GetString("BDSCupVolume_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS dump return delay property display name.
        /// </summary>
        public static string BDSDumpReturnDelayPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSDumpReturnDelayPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS dump return delay description.
        /// </summary>
        public static string BDSDumpReturnDelay_Description {
            get {
                return ResourceManager.GetString("BDSDumpReturnDelay_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error check tare.
        /// </summary>
        public static string BDSErrorCheckTare {
            get {
                return ResourceManager.GetString("BDSErrorCheckTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error get data.
        /// </summary>
        public static string BDSErrorGetData {
            get {
                return ResourceManager.GetString("BDSErrorGetData", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error get settings.
        /// </summary>
        public static string BDSErrorGetSettings {
            get {
                return ResourceManager.GetString("BDSErrorGetSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error reset settings.
        /// </summary>
        public static string BDSErrorResetSettings {
            get {
                return ResourceManager.GetString("BDSErrorResetSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error set settings.
        /// </summary>
        public static string BDSErrorSetSettings {
            get {
                return ResourceManager.GetString("BDSErrorSetSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS error tare.
        /// </summary>
        public static string BDSErrorTare {
            get {
                return ResourceManager.GetString("BDSErrorTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS load cell tare voltage property display name.
        /// </summary>
        public static string BDSLoadCellTareVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSLoadCellTareVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS load cell voltage property display name.
        /// </summary>
        public static string BDSLoadCellVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSLoadCellVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS module name.
        /// </summary>
        public static string BDSModuleName {
            get {
                return ResourceManager.GetString("BDSModuleName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDSQ property display name.
        /// </summary>
        public static string BDSQPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSQPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS settle time property display name.
        /// </summary>
        public static string BDSSettleTimePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSSettleTimePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS settle time description.
        /// </summary>
        public static string BDSSettleTime_Description {
            get {
                return ResourceManager.GetString("BDSSettleTime_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS slope and Motion1 G voltage property display name.
        /// </summary>
        public static string BDSSlopeAndMotion1GVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSSlopeAndMotion1GVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS slope and motion voltage property display name.
        /// </summary>
        public static string BDSSlopeAndMotionVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSSlopeAndMotionVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS system voltage property display name.
        /// </summary>
        public static string BDSSystemVoltagePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSSystemVoltagePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS test weight tare warning property display name.
        /// </summary>
        public static string BDSTestWeightTareWarningPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSTestWeightTareWarningPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS test weight tare warning description.
        /// </summary>
        public static string BDSTestWeightTareWarning_Description {
            get {
                return ResourceManager.GetString("BDSTestWeightTareWarning_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS uncompensated weight property display name.
        /// </summary>
        public static string BDSUncompensatedWeightPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSUncompensatedWeightPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weigh time description.
        /// </summary>
        public static string BDSWeighTime_Description {
            get {
                return ResourceManager.GetString("BDSWeighTime_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight calibrator waiting for accelerometer.
        /// </summary>
        public static string BDSWeightCalibratorWaitingForAccelerometer {
            get {
                return ResourceManager.GetString("BDSWeightCalibratorWaitingForAccelerometer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight calibrator waiting for empty cup.
        /// </summary>
        public static string BDSWeightCalibratorWaitingForEmptyCup {
            get {
                return ResourceManager.GetString("BDSWeightCalibratorWaitingForEmptyCup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight calibrator waiting for weighted cup.
        /// </summary>
        public static string BDSWeightCalibratorWaitingForWeightedCup {
            get {
                return ResourceManager.GetString("BDSWeightCalibratorWaitingForWeightedCup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight conversion multiplier property display name.
        /// </summary>
        public static string BDSWeightConversionMultiplierPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSWeightConversionMultiplierPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight property display name.
        /// </summary>
        public static string BDSWeightPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSWeightPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS weight time property display name.
        /// </summary>
        public static string BDSWeightTimePropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSWeightTimePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS wiper return delay property display name.
        /// </summary>
        public static string BDSWiperReturnDelayPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSWiperReturnDelayPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS wiper return delay description.
        /// </summary>
        public static string BDSWiperReturnDelay_Description {
            get {
                return ResourceManager.GetString("BDSWiperReturnDelay_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS wiper start delay property display name.
        /// </summary>
        public static string BDSWiperStartDelayPropertyDisplayName {
            get {
                return ResourceManager.GetString("BDSWiperStartDelayPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BDS wiper start delay description.
        /// </summary>
        public static string BDSWiperStartDelay_Description {
            get {
                return ResourceManager.GetString("BDSWiperStartDelay_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to BOM revision.
        /// </summary>
        public static string BOMRevision {
            get {
                return ResourceManager.GetString("BOMRevision", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bottom gate actuator name.
        /// </summary>
        public static string BottomGateActuatorName {
            get {
                return ResourceManager.GetString("BottomGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Build date.
        /// </summary>
        public static string BuildDate {
            get {
                return ResourceManager.GetString("BuildDate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Build type.
        /// </summary>
        public static string BuildType {
            get {
                return ResourceManager.GetString("BuildType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Build version.
        /// </summary>
        public static string BuildVersion {
            get {
                return ResourceManager.GetString("BuildVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bulk density.
        /// </summary>
        public static string BulkDensity {
            get {
                return ResourceManager.GetString("BulkDensity", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAL H2 move calibration weight other side.
        /// </summary>
        public static string CAL_H2MoveCalibrationWeightOtherSide {
            get {
                return ResourceManager.GetString("CAL_H2MoveCalibrationWeightOtherSide", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAL H2 place calibration weight one side.
        /// </summary>
        public static string CAL_H2PlaceCalibrationWeightOneSide {
            get {
                return ResourceManager.GetString("CAL_H2PlaceCalibrationWeightOneSide", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAL H2 remove weight from bucket.
        /// </summary>
        public static string CAL_H2RemoveWeightFromBucket {
            get {
                return ResourceManager.GetString("CAL_H2RemoveWeightFromBucket", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAL H2 test weight add weight.
        /// </summary>
        public static string CAL_H2TestWeightAddWeight {
            get {
                return ResourceManager.GetString("CAL_H2TestWeightAddWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN communication connection failed.
        /// </summary>
        public static string CANCommunicationConnectionFailed {
            get {
                return ResourceManager.GetString("CANCommunicationConnectionFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN error connection failure.
        /// </summary>
        public static string CANErrorConnectionFailure {
            get {
                return ResourceManager.GetString("CANErrorConnectionFailure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN error warning limit.
        /// </summary>
        public static string CANErrorWarningLimit {
            get {
                return ResourceManager.GetString("CANErrorWarningLimit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN errors detected.
        /// </summary>
        public static string CANErrorsDetected {
            get {
                return ResourceManager.GetString("CANErrorsDetected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN errors message.
        /// </summary>
        public static string CANErrorsMessage {
            get {
                return ResourceManager.GetString("CANErrorsMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module error get fifo.
        /// </summary>
        public static string CANModuleErrorGetFifo {
            get {
                return ResourceManager.GetString("CANModuleErrorGetFifo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module error reset fifo.
        /// </summary>
        public static string CANModuleErrorResetFifo {
            get {
                return ResourceManager.GetString("CANModuleErrorResetFifo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS receive buffer current property display name.
        /// </summary>
        public static string CANModuleRSReceiveBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSReceiveBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS receive buffer max property display name.
        /// </summary>
        public static string CANModuleRSReceiveBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSReceiveBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS receive buffer size property display name.
        /// </summary>
        public static string CANModuleRSReceiveBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSReceiveBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS transmit buffer current property display name.
        /// </summary>
        public static string CANModuleRSTransmitBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSTransmitBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS transmit buffer max property display name.
        /// </summary>
        public static string CANModuleRSTransmitBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSTransmitBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module RS transmit buffer size property display name.
        /// </summary>
        public static string CANModuleRSTransmitBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleRSTransmitBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module receive buffer current property display name.
        /// </summary>
        public static string CANModuleReceiveBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleReceiveBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module receive buffer max property display name.
        /// </summary>
        public static string CANModuleReceiveBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleReceiveBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module receive buffer size property display name.
        /// </summary>
        public static string CANModuleReceiveBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleReceiveBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module transmit buffer current property display name.
        /// </summary>
        public static string CANModuleTransmitBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleTransmitBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module transmit buffer max property display name.
        /// </summary>
        public static string CANModuleTransmitBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleTransmitBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module transmit buffer size property display name.
        /// </summary>
        public static string CANModuleTransmitBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleTransmitBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module USB receive buffer size property display name.
        /// </summary>
        public static string CANModuleUSBReceiveBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUSBReceiveBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module USB transmit buffer current property display name.
        /// </summary>
        public static string CANModuleUSBTransmitBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUSBTransmitBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module USB transmit buffer max property display name.
        /// </summary>
        public static string CANModuleUSBTransmitBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUSBTransmitBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module usb receive buffer current property display name.
        /// </summary>
        public static string CANModuleUsbReceiveBufferCurrentPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUsbReceiveBufferCurrentPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module usb receive buffer max property display name.
        /// </summary>
        public static string CANModuleUsbReceiveBufferMaxPropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUsbReceiveBufferMaxPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN module usb transmit buffer size property display name.
        /// </summary>
        public static string CANModuleUsbTransmitBufferSizePropertyDisplayName {
            get {
                return ResourceManager.GetString("CANModuleUsbTransmitBufferSizePropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN port error.
        /// </summary>
        public static string CANPortError {
            get {
                return ResourceManager.GetString("CANPortError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN read failure.
        /// </summary>
        public static string CANReadFailure {
            get {
                return ResourceManager.GetString("CANReadFailure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN receive errors count.
        /// </summary>
        public static string CANReceiveErrorsCount {
            get {
                return ResourceManager.GetString("CANReceiveErrorsCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN status.
        /// </summary>
        public static string CANStatus {
            get {
                return ResourceManager.GetString("CANStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN transmit errors count.
        /// </summary>
        public static string CANTransmitErrorsCount {
            get {
                return ResourceManager.GetString("CANTransmitErrorsCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN arbitration.
        /// </summary>
        public static string CAN_Arbitration {
            get {
                return ResourceManager.GetString("CAN_Arbitration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN error code.
        /// </summary>
        public static string CAN_Error_Code {
            get {
                return ResourceManager.GetString("CAN_Error_Code", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CAN node state unknown.
        /// </summary>
        public static string CAN_NodeState_Unknown {
            get {
                return ResourceManager.GetString("CAN_NodeState_Unknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal BDSSM calibration.
        /// </summary>
        public static string Cal_BDSSMCalibration {
            get {
                return ResourceManager.GetString("Cal_BDSSMCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal BDS weight calibration.
        /// </summary>
        public static string Cal_BDSWeightCalibration {
            get {
                return ResourceManager.GetString("Cal_BDSWeightCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal BDS weight summary {0} {1} {2} {3}.
        /// </summary>
        public static string Cal_BDSWeightSummary {
            get {
                return ResourceManager.GetString("Cal_BDSWeightSummary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal bucket SM calibration.
        /// </summary>
        public static string Cal_BucketSMCalibration {
            get {
                return ResourceManager.GetString("Cal_BucketSMCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal bucket setting weight.
        /// </summary>
        public static string Cal_BucketSettingWeight {
            get {
                return ResourceManager.GetString("Cal_BucketSettingWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal bucket weight calibration.
        /// </summary>
        public static string Cal_BucketWeightCalibration {
            get {
                return ResourceManager.GetString("Cal_BucketWeightCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal dsp test weight load cell calibration.
        /// </summary>
        public static string Cal_DspTestWeightLoadCellCalibration {
            get {
                return ResourceManager.GetString("Cal_DspTestWeightLoadCellCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal dsp test weight volume calibration.
        /// </summary>
        public static string Cal_DspTestWeightVolumeCalibration {
            get {
                return ResourceManager.GetString("Cal_DspTestWeightVolumeCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal empty bucket transition message.
        /// </summary>
        public static string Cal_EmptyBucketTransitionMessage {
            get {
                return ResourceManager.GetString("Cal_EmptyBucketTransitionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal ensure level grain gage.
        /// </summary>
        public static string Cal_EnsureLevelGrainGage {
            get {
                return ResourceManager.GetString("Cal_EnsureLevelGrainGage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal enter calibration weight.
        /// </summary>
        public static string Cal_EnterCalibrationWeight {
            get {
                return ResourceManager.GetString("Cal_EnterCalibrationWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal generic transition message.
        /// </summary>
        public static string Cal_GenericTransitionMessage {
            get {
                return ResourceManager.GetString("Cal_GenericTransitionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal load cell weight {0}.
        /// </summary>
        public static string Cal_LoadCellWeightFormat {
            get {
                return ResourceManager.GetString("Cal_LoadCellWeightFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal move calibration weight third side.
        /// </summary>
        public static string Cal_MoveCalibrationWeightThirdSide {
            get {
                return ResourceManager.GetString("Cal_MoveCalibrationWeightThirdSide", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal place calibration weight on pan.
        /// </summary>
        public static string Cal_PlaceCalibrationWeightOnPan {
            get {
                return ResourceManager.GetString("Cal_PlaceCalibrationWeightOnPan", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal remove calibration weight.
        /// </summary>
        public static string Cal_RemoveCalibrationWeight {
            get {
                return ResourceManager.GetString("Cal_RemoveCalibrationWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal SM transition message.
        /// </summary>
        public static string Cal_SMTransitionMessage {
            get {
                return ResourceManager.GetString("Cal_SMTransitionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal SM voltage summary {0} {1} {2} {3}.
        /// </summary>
        public static string Cal_SMVoltageSummary {
            get {
                return ResourceManager.GetString("Cal_SMVoltageSummary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal slope and motion voltage.
        /// </summary>
        public static string Cal_SlopeAndMotionVoltage {
            get {
                return ResourceManager.GetString("Cal_SlopeAndMotionVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal sub sample SM calibration.
        /// </summary>
        public static string Cal_SubSampleSMCalibration {
            get {
                return ResourceManager.GetString("Cal_SubSampleSMCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal test weight calibration.
        /// </summary>
        public static string Cal_TestWeightCalibration {
            get {
                return ResourceManager.GetString("Cal_TestWeightCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal test weight volume summary {0} {1} {2} {3}.
        /// </summary>
        public static string Cal_TestWeightVolumeSummary {
            get {
                return ResourceManager.GetString("Cal_TestWeightVolumeSummary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cal two load cell summary {0} {1} {2} {3} {4} {5} {6}.
        /// </summary>
        public static string Cal_TwoLoadCellSummary {
            get {
                return ResourceManager.GetString("Cal_TwoLoadCellSummary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration command timeout.
        /// </summary>
        public static string CalibrationCommandTimeout {
            get {
                return ResourceManager.GetString("CalibrationCommandTimeout", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration failed.
        /// </summary>
        public static string CalibrationFailed {
            get {
                return ResourceManager.GetString("CalibrationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration name.
        /// </summary>
        public static string CalibrationName {
            get {
                return ResourceManager.GetString("CalibrationName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter the known moisture for the sample.
        /// </summary>
        public static string CalibrationSampleState_CalibrationSampleState_Enter_the_known_Moisture_for_the_sample_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_CalibrationSampleState_Enter_the_known_Moisture_for_the_sample_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter the known test weight for the sample.
        /// </summary>
        public static string CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter test weight to cycle.
        /// </summary>
        public static string CalibrationSampleState_GetButtonMessage_Enter_test_weight_to_cycle {
            get {
                return ResourceManager.GetString("CalibrationSampleState_GetButtonMessage_Enter_test_weight_to_cycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Timeout waiting for cycle data.
        /// </summary>
        public static string CalibrationSampleState_RunSample_Timeout_waiting_for_cycle_data {
            get {
                return ResourceManager.GetString("CalibrationSampleState_RunSample_Timeout_waiting_for_cycle_data", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to store reference calibration curve to the grain gage calibration will be aborted.
        /// </summary>
        public static string CalibrationSampleState_Transition_Failed_to_store_reference_calibration_curve_to_the_GrainGage__Calibration_will_be_aborted_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_Failed_to_store_reference_calibration_curve_to_the_GrainGage__Calibration_will_be_aborted_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ignore.
        /// </summary>
        public static string CalibrationSampleState_Transition_Ignore {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_Ignore", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No moisture samples were provided to complete the calibration an existing moisture curve will be used.
        /// </summary>
        public static string CalibrationSampleState_Transition_No_moisture_samples_were_provided__To_complete_the_calibration__an_existing_moisture_curve_will_be_used_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_No_moisture_samples_were_provided__To_complete_the_calibration__an_existing_moisture_curve_will_be_used_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No test weight samples were provided to complete calibration select an existing calibration to use for test weight data.
        /// </summary>
        public static string CalibrationSampleState_Transition_No_test_weight_samples_were_provided__To_complete_calibration__select_an_existing_calibration_to_use_for_test_weight_data_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_No_test_weight_samples_were_provided__To_complete_calibration__select_an_existing_calibration_to_use_for_test_weight_data_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Only 1 moisture sample was provided to complete calibration select a moisture curve to adjust.
        /// </summary>
        public static string CalibrationSampleState_Transition_Only_1_moisture_sample_was_provided__To_complete_calibration__select_a_moisture_curve_to_adjust_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_Only_1_moisture_sample_was_provided__To_complete_calibration__select_a_moisture_curve_to_adjust_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Return.
        /// </summary>
        public static string CalibrationSampleState_Transition_Return {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_Return", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Timeout awaiting calibration completion power cycle graingage reconnect and try again.
        /// </summary>
        public static string CalibrationSampleState_Transition_Timeout_awaiting_calibration_completion__Power_cycle_graingage__reconnect_and_try_again_ {
            get {
                return ResourceManager.GetString("CalibrationSampleState_Transition_Timeout_awaiting_calibration_completion__Power_cycle_graingage__reconnect_and_try_again_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration weight property display name.
        /// </summary>
        public static string CalibrationWeightPropertyDisplayName {
            get {
                return ResourceManager.GetString("CalibrationWeightPropertyDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration requires at least 2 samples for moisture curve.
        /// </summary>
        public static string Calibration_requires_at_least_2_samples_for_Moisture_Curve {
            get {
                return ResourceManager.GetString("Calibration_requires_at_least_2_samples_for_Moisture_Curve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration requires at least 2 samples for scio.
        /// </summary>
        public static string Calibration_requires_at_least_2_samples_for_Scio {
            get {
                return ResourceManager.GetString("Calibration_requires_at_least_2_samples_for_Scio", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Can converter module name.
        /// </summary>
        public static string CanConverterModuleName {
            get {
                return ResourceManager.GetString("CanConverterModuleName", resourceCulture);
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
        ///   Looks up a localized string similar to Cannot collect in mode {0} {1}.
        /// </summary>
        public static string CannotCollectInMode {
            get {
                return ResourceManager.GetString("CannotCollectInMode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot proceed.
        /// </summary>
        public static string Cannot_proceed {
            get {
                return ResourceManager.GetString("Cannot_proceed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber calibration.
        /// </summary>
        public static string ChamberCalibration {
            get {
                return ResourceManager.GetString("ChamberCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber calibration completed {0} {1} {2} {3} {4} {5} {6} {7} {8}.
        /// </summary>
        public static string ChamberCalibrationCompleted {
            get {
                return ResourceManager.GetString("ChamberCalibrationCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber calibration cycle failed.
        /// </summary>
        public static string ChamberCalibrationCycleFailed {
            get {
                return ResourceManager.GetString("ChamberCalibrationCycleFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to receive firmware response for deletion of {0}.
        /// </summary>
        public static string ChamberCalibrationCycleViewModel_ConfirmDelete_Failed_to_receive_firmware_response_for_deletion_of__0_ {
            get {
                return ResourceManager.GetString("ChamberCalibrationCycleViewModel_ConfirmDelete_Failed_to_receive_firmware_response_for_deletion_of__0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Use one sample clean to the same degree as normally harvested and is generally within 3 5 of sustainable storage moisture level for that type of grain multiple cycles of this sample will be averaged.
        /// </summary>
        public static string ChamberCalibrationCycleViewModel_Initialize_Use_one_sample_clean_to_the_same_degree_as_normally_harvested_and_is_generally_within_3_5__of_sustainable_storage_moisture_level_for_that_type_of_grain__Multiple_cycles_of_this_sample_will_be_averaged_ {
            get {
                return ResourceManager.GetString("ChamberCalibrationCycleViewModel_Initialize_Use_one_sample_clean_to_the_same_degree_as_normally_harvested_and_is_generally_within_3_5__of_sustainable_storage_moisture_level_for_that_type_of_grain__Multiple_cycles_of_this_sample_will_be_averaged_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber calibration required warning.
        /// </summary>
        public static string ChamberCalibrationRequiredWarning {
            get {
                return ResourceManager.GetString("ChamberCalibrationRequiredWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adjust the calibrated model coefficient for a H2 moisture 2 0 model curve.
        /// </summary>
        public static string ChamberCalibrationStartState_ChamberCalibrationStartState_Adjust_the_calibrated_model_coefficient_for_a_H2_Moisture_2_0_model_curve_ {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_ChamberCalibrationStartState_Adjust_the_calibrated_model_coefficient_for_a_H2_Moisture_2_0_model_curve_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to H2 moisture 2 0 model adjust.
        /// </summary>
        public static string ChamberCalibrationStartState_ChamberCalibrationStartState_H2_Moisture_2_0_Model_Adjust {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_ChamberCalibrationStartState_H2_Moisture_2_0_Model_Adjust", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string ChamberCalibrationStartState_CreateCalibrationNameProperty_Name {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_CreateCalibrationNameProperty_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber inserts.
        /// </summary>
        public static string ChamberCalibrationStartState_CreateChamberInsertsProperty_Chamber_Inserts {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_CreateChamberInsertsProperty_Chamber_Inserts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Number of chamber inserts.
        /// </summary>
        public static string ChamberCalibrationStartState_CreateChamberInsertsProperty_Number_of_Chamber_Inserts {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_CreateChamberInsertsProperty_Number_of_Chamber_Inserts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Grain model.
        /// </summary>
        public static string ChamberCalibrationStartState_CreateGrainModelProperty_Grain_Model {
            get {
                return ResourceManager.GetString("ChamberCalibrationStartState_CreateGrainModelProperty_Grain_Model", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber did not fill.
        /// </summary>
        public static string ChamberDidNotFill {
            get {
                return ResourceManager.GetString("ChamberDidNotFill", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber fill warning.
        /// </summary>
        public static string ChamberFillWarning {
            get {
                return ResourceManager.GetString("ChamberFillWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber head room.
        /// </summary>
        public static string ChamberHeadRoom {
            get {
                return ResourceManager.GetString("ChamberHeadRoom", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber head room description.
        /// </summary>
        public static string ChamberHeadRoomDescription {
            get {
                return ResourceManager.GetString("ChamberHeadRoomDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber info.
        /// </summary>
        public static string ChamberInfo {
            get {
                return ResourceManager.GetString("ChamberInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber weight.
        /// </summary>
        public static string ChamberWeight {
            get {
                return ResourceManager.GetString("ChamberWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change settings summary.
        /// </summary>
        public static string ChangeSettingsSummary {
            get {
                return ResourceManager.GetString("ChangeSettingsSummary", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Script aborted with error code {0}.
        /// </summary>
        public static string ClassicDevice_OnCycleScriptCompleted_Script_aborted_with_error_code__0__ {
            get {
                return ResourceManager.GetString("ClassicDevice_OnCycleScriptCompleted_Script_aborted_with_error_code__0__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while starting the classic state machine.
        /// </summary>
        public static string ClassicDevice_StartStateMachineCallback_An_error_occurred_while_starting_the_classic_state_machine_ {
            get {
                return ResourceManager.GetString("ClassicDevice_StartStateMachineCallback_An_error_occurred_while_starting_the_classic_state_machine_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The limit switch on the {0} actuator timed out while {1}.
        /// </summary>
        public static string ClassicDevice_WhenClassicLimitSwitchTimesOut_The_limit_switch_on_the__0__actuator_timed_out_while__1__ {
            get {
                return ResourceManager.GetString("ClassicDevice_WhenClassicLimitSwitchTimesOut_The_limit_switch_on_the__0__actuator_timed_out_while__1__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Saving test weight value {0} for cycle {1}.
        /// </summary>
        public static string ClassicDevice_WhenTestWeightIsRetrieved_Saving_test_weight_value___0___for_cycle__1_ {
            get {
                return ResourceManager.GetString("ClassicDevice_WhenTestWeightIsRetrieved_Saving_test_weight_value___0___for_cycle__1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Saving weight value {0} for cycle {1}.
        /// </summary>
        public static string ClassicDevice_WhenWeightIsRetrieved_Saving_weight_value___0___for_cycle__1_ {
            get {
                return ResourceManager.GetString("ClassicDevice_WhenWeightIsRetrieved_Saving_weight_value___0___for_cycle__1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Classic lost plot.
        /// </summary>
        public static string Classic_LostPlot {
            get {
                return ResourceManager.GetString("Classic_LostPlot", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Classic unable to shutdown.
        /// </summary>
        public static string Classic_UnableToShutdown {
            get {
                return ResourceManager.GetString("Classic_UnableToShutdown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Classic unable to start.
        /// </summary>
        public static string Classic_UnableToStart {
            get {
                return ResourceManager.GetString("Classic_UnableToStart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click to run A sample.
        /// </summary>
        public static string ClickToRunASample {
            get {
                return ResourceManager.GetString("ClickToRunASample", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close limit switch timeout {0}.
        /// </summary>
        public static string CloseLimitSwitchTimeoutFormat {
            get {
                return ResourceManager.GetString("CloseLimitSwitchTimeoutFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close transition time property description.
        /// </summary>
        public static string CloseTransitionTimePropertyDescription {
            get {
                return ResourceManager.GetString("CloseTransitionTimePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close transition time description.
        /// </summary>
        public static string CloseTransitionTime_Description {
            get {
                return ResourceManager.GetString("CloseTransitionTime_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Coefficient used to calculate raw weight from the weigh cup load cell generated by weigh cup wizard may be edited if required.
        /// </summary>
        public static string Coefficient_used_to_calculate_raw_weight_from_the_weigh_cup_load_cell__Generated_by_weigh_cup_wizard__May_be_edited_if_required_ {
            get {
                return ResourceManager.GetString("Coefficient_used_to_calculate_raw_weight_from_the_weigh_cup_load_cell__Generated_by_weigh_cup_wizard__May_be_edited_if_required_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collect diagnostic weight at a selected rate.
        /// </summary>
        public static string Collect_Diagnostic_Weight_at_a_selected_rate {
            get {
                return ResourceManager.GetString("Collect_Diagnostic_Weight_at_a_selected_rate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collect weight at a selected rate.
        /// </summary>
        public static string Collect_Weight_at_a_selected_rate {
            get {
                return ResourceManager.GetString("Collect_Weight_at_a_selected_rate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collection weight streaming rate.
        /// </summary>
        public static string Collection_Weight_Streaming_Rate {
            get {
                return ResourceManager.GetString("Collection_Weight_Streaming_Rate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Command error invalid control code.
        /// </summary>
        public static string CommandErrorInvalidControlCode {
            get {
                return ResourceManager.GetString("CommandErrorInvalidControlCode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Command error status code greater Than1.
        /// </summary>
        public static string CommandErrorStatusCodeGreaterThan1 {
            get {
                return ResourceManager.GetString("CommandErrorStatusCodeGreaterThan1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Command timed out.
        /// </summary>
        public static string CommandTimedOut {
            get {
                return ResourceManager.GetString("CommandTimedOut", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Compensated test weight eop.
        /// </summary>
        public static string CompensatedTestWeightEop {
            get {
                return ResourceManager.GetString("CompensatedTestWeightEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Compensated weight eop.
        /// </summary>
        public static string CompensatedWeightEop {
            get {
                return ResourceManager.GetString("CompensatedWeightEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Completed measurement.
        /// </summary>
        public static string CompletedMeasurement_ {
            get {
                return ResourceManager.GetString("CompletedMeasurement_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Confirm delete.
        /// </summary>
        public static string ConfirmDelete {
            get {
                return ResourceManager.GetString("ConfirmDelete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Confirm sample deletion message {0}.
        /// </summary>
        public static string ConfirmSampleDeletionMessage {
            get {
                return ResourceManager.GetString("ConfirmSampleDeletionMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error flush.
        /// </summary>
        public static string ConsoleErrorFlush {
            get {
                return ResourceManager.GetString("ConsoleErrorFlush", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error flush not started.
        /// </summary>
        public static string ConsoleErrorFlushNotStarted {
            get {
                return ResourceManager.GetString("ConsoleErrorFlushNotStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error flush shutting down.
        /// </summary>
        public static string ConsoleErrorFlushShuttingDown {
            get {
                return ResourceManager.GetString("ConsoleErrorFlushShuttingDown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error get switch status.
        /// </summary>
        public static string ConsoleErrorGetSwitchStatus {
            get {
                return ResourceManager.GetString("ConsoleErrorGetSwitchStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error manual setup.
        /// </summary>
        public static string ConsoleErrorManualSetup {
            get {
                return ResourceManager.GetString("ConsoleErrorManualSetup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error set stop go.
        /// </summary>
        public static string ConsoleErrorSetStopGo {
            get {
                return ResourceManager.GetString("ConsoleErrorSetStopGo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error start classic.
        /// </summary>
        public static string ConsoleErrorStartClassic {
            get {
                return ResourceManager.GetString("ConsoleErrorStartClassic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console error stop classic.
        /// </summary>
        public static string ConsoleErrorStopClassic {
            get {
                return ResourceManager.GetString("ConsoleErrorStopClassic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Console module name.
        /// </summary>
        public static string ConsoleModuleName {
            get {
                return ResourceManager.GetString("ConsoleModuleName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The front panel mode value {0} is out of range.
        /// </summary>
        public static string ConsoleModule_ParseConsoleSwitches_The_front_panel_mode_value___0___is_out_of_range_ {
            get {
                return ResourceManager.GetString("ConsoleModule_ParseConsoleSwitches_The_front_panel_mode_value___0___is_out_of_range_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Corrupt grain gage curve updated {0}.
        /// </summary>
        public static string CorruptGrainGageCurveUpdated {
            get {
                return ResourceManager.GetString("CorruptGrainGageCurveUpdated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cup.
        /// </summary>
        public static string Cup {
            get {
                return ResourceManager.GetString("Cup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cup sample volume.
        /// </summary>
        public static string CupSampleVolume {
            get {
                return ResourceManager.GetString("CupSampleVolume", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle as many samples as desired cycles averaged.
        /// </summary>
        public static string CycleAsManySamplesAsDesiredCyclesAveraged {
            get {
                return ResourceManager.GetString("CycleAsManySamplesAsDesiredCyclesAveraged", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle as many samples as desired Samples3.
        /// </summary>
        public static string CycleAsManySamplesAsDesiredSamples3 {
            get {
                return ResourceManager.GetString("CycleAsManySamplesAsDesiredSamples3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sample {0} {1}.
        /// </summary>
        public static string CycleDataQuadViewModel_OnSubSampleStarted_Sub_Sample__0___1_ {
            get {
                return ResourceManager.GetString("CycleDataQuadViewModel_OnSubSampleStarted_Sub_Sample__0___1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle time.
        /// </summary>
        public static string CycleTime {
            get {
                return ResourceManager.GetString("CycleTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A cycle was started due to the overflow sensor triggering you may need to lower the trip capacity setting to trip sooner.
        /// </summary>
        public static string CycleWeightDataHandler_Parse_A_cycle_was_started_due_to_the_overflow_sensor_triggering__You_may_need_to_lower_the_trip_capacity_setting_to_trip_sooner_ {
            get {
                return ResourceManager.GetString("CycleWeightDataHandler_Parse_A_cycle_was_started_due_to_the_overflow_sensor_triggering__You_may_need_to_lower_the_trip_capacity_setting_to_trip_sooner_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Overflow warning.
        /// </summary>
        public static string CycleWeightDataHandler_Parse_Overflow_Warning {
            get {
                return ResourceManager.GetString("CycleWeightDataHandler_Parse_Overflow_Warning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle unique samples with known constituent values it is strongly recommended to run at least 20 samples to ensure data integrity.
        /// </summary>
        public static string Cycle_unique_samples_with_known_constituent_values__It_is_strongly_recommended_to_run_at_least_20_samples_to_ensure_data_integrity_ {
            get {
                return ResourceManager.GetString("Cycle_unique_samples_with_known_constituent_values__It_is_strongly_recommended_to_run_at_least_20_samples_to_ensure_data_integrity_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycles per plot display name.
        /// </summary>
        public static string Cycles_Per_Plot_DisplayName {
            get {
                return ResourceManager.GetString("Cycles_Per_Plot_DisplayName", resourceCulture);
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
        ///   Looks up a localized string similar to DSP firmware version.
        /// </summary>
        public static string DSPFirmwareVersion {
            get {
                return ResourceManager.GetString("DSPFirmwareVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 1.
        /// </summary>
        public static string DSP_Actuator_1 {
            get {
                return ResourceManager.GetString("DSP_Actuator_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 2.
        /// </summary>
        public static string DSP_Actuator_2 {
            get {
                return ResourceManager.GetString("DSP_Actuator_2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 3.
        /// </summary>
        public static string DSP_Actuator_3 {
            get {
                return ResourceManager.GetString("DSP_Actuator_3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 4.
        /// </summary>
        public static string DSP_Actuator_4 {
            get {
                return ResourceManager.GetString("DSP_Actuator_4", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 5.
        /// </summary>
        public static string DSP_Actuator_5 {
            get {
                return ResourceManager.GetString("DSP_Actuator_5", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP actuator 6.
        /// </summary>
        public static string DSP_Actuator_6 {
            get {
                return ResourceManager.GetString("DSP_Actuator_6", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP module.
        /// </summary>
        public static string DSP_Module {
            get {
                return ResourceManager.GetString("DSP_Module", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Debug streaming enabled display name.
        /// </summary>
        public static string Debug_Streaming_Enabled_DisplayName {
            get {
                return ResourceManager.GetString("Debug_Streaming_Enabled_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Deletion failed.
        /// </summary>
        public static string DeletionFailed {
            get {
                return ResourceManager.GetString("DeletionFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detected actuator module after connection {0}.
        /// </summary>
        public static string DetectedActuatorModuleAfterConnection {
            get {
                return ResourceManager.GetString("DetectedActuatorModuleAfterConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detected moisture sensor type.
        /// </summary>
        public static string DetectedMoistureSensorType {
            get {
                return ResourceManager.GetString("DetectedMoistureSensorType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detected unsaved local settings.
        /// </summary>
        public static string DetectedUnsavedLocalSettings {
            get {
                return ResourceManager.GetString("DetectedUnsavedLocalSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detecting modules.
        /// </summary>
        public static string DetectingModules {
            get {
                return ResourceManager.GetString("DetectingModules", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device could not be enabled {0}.
        /// </summary>
        public static string DeviceCouldNotBeEnabled {
            get {
                return ResourceManager.GetString("DeviceCouldNotBeEnabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device utilities.
        /// </summary>
        public static string DeviceUtilities {
            get {
                return ResourceManager.GetString("DeviceUtilities", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Diagnostic weight streaming rate.
        /// </summary>
        public static string Diagnostic_Weight_Streaming_Rate {
            get {
                return ResourceManager.GetString("Diagnostic_Weight_Streaming_Rate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disabled actuator.
        /// </summary>
        public static string DisabledActuator {
            get {
                return ResourceManager.GetString("DisabledActuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Diverter actuator name.
        /// </summary>
        public static string DiverterActuatorName {
            get {
                return ResourceManager.GetString("DiverterActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Double GG left prefix.
        /// </summary>
        public static string DoubleGGLeftPrefix {
            get {
                return ResourceManager.GetString("DoubleGGLeftPrefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Double GG right prefix.
        /// </summary>
        public static string DoubleGGRightPrefix {
            get {
                return ResourceManager.GetString("DoubleGGRightPrefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Double prefix {0}.
        /// </summary>
        public static string DoublePrefixFormat {
            get {
                return ResourceManager.GetString("DoublePrefixFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Down.
        /// </summary>
        public static string Down {
            get {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp analog module name.
        /// </summary>
        public static string DspAnalogModuleName {
            get {
                return ResourceManager.GetString("DspAnalogModuleName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp check test weight tare error message.
        /// </summary>
        public static string DspCheckTestWeightTareErrorMessage {
            get {
                return ResourceManager.GetString("DspCheckTestWeightTareErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Core firmware.
        /// </summary>
        public static string DspFirmwareInstaller_FirmwareName_Core_Firmware {
            get {
                return ResourceManager.GetString("DspFirmwareInstaller_FirmwareName_Core_Firmware", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp firmware name.
        /// </summary>
        public static string DspFirmwareName {
            get {
                return ResourceManager.GetString("DspFirmwareName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp module checking test weight tare block message.
        /// </summary>
        public static string DspModuleCheckingTestWeightTareBlockMessage {
            get {
                return ResourceManager.GetString("DspModuleCheckingTestWeightTareBlockMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp module retrieving test weight block error.
        /// </summary>
        public static string DspModuleRetrievingTestWeightBlockError {
            get {
                return ResourceManager.GetString("DspModuleRetrievingTestWeightBlockError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp request test weight error message.
        /// </summary>
        public static string DspRequestTestWeightErrorMessage {
            get {
                return ResourceManager.GetString("DspRequestTestWeightErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp reset test weight settings error message.
        /// </summary>
        public static string DspResetTestWeightSettingsErrorMessage {
            get {
                return ResourceManager.GetString("DspResetTestWeightSettingsErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp retrieve firmware version error message.
        /// </summary>
        public static string DspRetrieveFirmwareVersionErrorMessage {
            get {
                return ResourceManager.GetString("DspRetrieveFirmwareVersionErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp retrieve test weight settings error message.
        /// </summary>
        public static string DspRetrieveTestWeightSettingsErrorMessage {
            get {
                return ResourceManager.GetString("DspRetrieveTestWeightSettingsErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp store test weight settings error message.
        /// </summary>
        public static string DspStoreTestWeightSettingsErrorMessage {
            get {
                return ResourceManager.GetString("DspStoreTestWeightSettingsErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dsp tare error message.
        /// </summary>
        public static string DspTareErrorMessage {
            get {
                return ResourceManager.GetString("DspTareErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dual actuator type.
        /// </summary>
        public static string DualActuatorType {
            get {
                return ResourceManager.GetString("DualActuatorType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Elector mechanical actuator.
        /// </summary>
        public static string ElectorMechanicalActuator {
            get {
                return ResourceManager.GetString("ElectorMechanicalActuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enables the capacitive sensor for use in overflow detection description.
        /// </summary>
        public static string Enables_the_capacitive_sensor_for_use_in_overflow_detection_Description {
            get {
                return ResourceManager.GetString("Enables_the_capacitive_sensor_for_use_in_overflow_detection_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter calibration name.
        /// </summary>
        public static string EnterCalibrationName {
            get {
                return ResourceManager.GetString("EnterCalibrationName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter known moisture.
        /// </summary>
        public static string EnterKnownMoisture {
            get {
                return ResourceManager.GetString("EnterKnownMoisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter known moisture test weight.
        /// </summary>
        public static string EnterKnownMoistureTestWeight {
            get {
                return ResourceManager.GetString("EnterKnownMoistureTestWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter moisture to cycle.
        /// </summary>
        public static string EnterMoistureToCycle {
            get {
                return ResourceManager.GetString("EnterMoistureToCycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter constituent values to cycle.
        /// </summary>
        public static string Enter_constituent_values_to_cycle {
            get {
                return ResourceManager.GetString("Enter_constituent_values_to_cycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter constituent values to cycle.
        /// </summary>
        public static string Enter_constituent_values_to_cycle_ {
            get {
                return ResourceManager.GetString("Enter_constituent_values_to_cycle_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter known constituent values for the sample.
        /// </summary>
        public static string Enter_known_constituent_values_for_the_sample_ {
            get {
                return ResourceManager.GetString("Enter_known_constituent_values_for_the_sample_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error handling.
        /// </summary>
        public static string ErrorHandling {
            get {
                return ResourceManager.GetString("ErrorHandling", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Evacuation gate actuator name.
        /// </summary>
        public static string EvacuationGateActuatorName {
            get {
                return ResourceManager.GetString("EvacuationGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Evacuation time description.
        /// </summary>
        public static string Evacuation_Time_Description {
            get {
                return ResourceManager.GetString("Evacuation_Time_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Extend.
        /// </summary>
        public static string Extend {
            get {
                return ResourceManager.GetString("Extend", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to begin chamber calibration.
        /// </summary>
        public static string FailedToBeginChamberCalibration {
            get {
                return ResourceManager.GetString("FailedToBeginChamberCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to cycle.
        /// </summary>
        public static string FailedToCycle {
            get {
                return ResourceManager.GetString("FailedToCycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to finish command.
        /// </summary>
        public static string FailedToFinishCommand {
            get {
                return ResourceManager.GetString("FailedToFinishCommand", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to open CAN port.
        /// </summary>
        public static string FailedToOpenCANPort {
            get {
                return ResourceManager.GetString("FailedToOpenCANPort", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to open can port make sure the usb cable is plugged in not using the port.
        /// </summary>
        public static string FailedToOpenCanPortMakeSureTheUsbCableIsPluggedInNotUsingThePort_ {
            get {
                return ResourceManager.GetString("FailedToOpenCanPortMakeSureTheUsbCableIsPluggedInNotUsingThePort_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to refresh {0}.
        /// </summary>
        public static string FailedToRefreshFormat {
            get {
                return ResourceManager.GetString("FailedToRefreshFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to refresh moisture curve.
        /// </summary>
        public static string FailedToRefreshMoistureCurve {
            get {
                return ResourceManager.GetString("FailedToRefreshMoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to store calibration name.
        /// </summary>
        public static string FailedToStoreCalibrationName {
            get {
                return ResourceManager.GetString("FailedToStoreCalibrationName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to store settings.
        /// </summary>
        public static string FailedToStoreSettingsFormat {
            get {
                return ResourceManager.GetString("FailedToStoreSettingsFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to export SCiO scan data.
        /// </summary>
        public static string Failed_to_export_SCiO_scan_data {
            get {
                return ResourceManager.GetString("Failed_to_export_SCiO_scan_data", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finish chamber calibration finish chamber calibration {0} {1}.
        /// </summary>
        public static string FinishChamberCalibration_FinishChamberCalibration_ {
            get {
                return ResourceManager.GetString("FinishChamberCalibration_FinishChamberCalibration_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finishing cycle {0}.
        /// </summary>
        public static string Finishing_cycle__0__ {
            get {
                return ResourceManager.GetString("Finishing_cycle__0__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finishing cycle {0} flush.
        /// </summary>
        public static string Finishing_cycle__0___flush {
            get {
                return ResourceManager.GetString("Finishing_cycle__0___flush", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Firmware install not supported {0}.
        /// </summary>
        public static string FirmwareInstallNotSupported {
            get {
                return ResourceManager.GetString("FirmwareInstallNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Firmware update required {0}.
        /// </summary>
        public static string FirmwareUpdateRequiredFormat {
            get {
                return ResourceManager.GetString("FirmwareUpdateRequiredFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Flush starts on cycle {0}.
        /// </summary>
        public static string Flush_starts_on_cycle__0 {
            get {
                return ResourceManager.GetString("Flush_starts_on_cycle__0", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full bucket weight description.
        /// </summary>
        public static string FullBucketWeightDescription {
            get {
                return ResourceManager.GetString("FullBucketWeightDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full bucket weight property.
        /// </summary>
        public static string FullBucketWeightProperty {
            get {
                return ResourceManager.GetString("FullBucketWeightProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full chamber weight description.
        /// </summary>
        public static string FullChamberWeightDescription {
            get {
                return ResourceManager.GetString("FullChamberWeightDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full chamber weight property.
        /// </summary>
        public static string FullChamberWeightProperty {
            get {
                return ResourceManager.GetString("FullChamberWeightProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Gateway info.
        /// </summary>
        public static string GatewayInfo {
            get {
                return ResourceManager.GetString("GatewayInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Slope motion calibration.
        /// </summary>
        public static string GatewaySlopeAndMotionCalibrator_Name_Slope___Motion_Calibration {
            get {
                return ResourceManager.GetString("GatewaySlopeAndMotionCalibrator_Name_Slope___Motion_Calibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Grain gage curve invalid message.
        /// </summary>
        public static string GrainGageCurveInvalidMessage {
            get {
                return ResourceManager.GetString("GrainGageCurveInvalidMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Grain gage pneumatic actuator.
        /// </summary>
        public static string GrainGagePneumaticActuator {
            get {
                return ResourceManager.GetString("GrainGagePneumaticActuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Greater than.
        /// </summary>
        public static string GreaterThan {
            get {
                return ResourceManager.GetString("GreaterThan", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration failed.
        /// </summary>
        public static string H2CalibrationState_Wait_Calibration_Failed {
            get {
                return ResourceManager.GetString("H2CalibrationState_Wait_Calibration_Failed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration failed with error {0}.
        /// </summary>
        public static string H2CalibrationState_Wait_Calibration_failed_with_error___0_ {
            get {
                return ResourceManager.GetString("H2CalibrationState_Wait_Calibration_failed_with_error___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to H2 device evacuation time.
        /// </summary>
        public static string H2Device_EvacuationTime {
            get {
                return ResourceManager.GetString("H2Device_EvacuationTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sample count.
        /// </summary>
        public static string H2Device_Max_SubSample_Count {
            get {
                return ResourceManager.GetString("H2Device_Max_SubSample_Count", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restored DSP module coefficients from backup.
        /// </summary>
        public static string H2Gateway_RestoreLocalCoefficientsFromBackup_Restored_DSP_module_coefficients_from_backup_ {
            get {
                return ResourceManager.GetString("H2Gateway_RestoreLocalCoefficientsFromBackup_Restored_DSP_module_coefficients_from_backup_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to restore dsp tilt settings from backup file not found see log for details.
        /// </summary>
        public static string H2Gateway_RestoreLocalCoefficientsFromBackup_Unable_to_restore_dsp_tilt_settings_from_backup__File_not_found__See_log_for_details_ {
            get {
                return ResourceManager.GetString("H2Gateway_RestoreLocalCoefficientsFromBackup_Unable_to_restore_dsp_tilt_settings_from_backup__File_not_found__See_log_for_details_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected DSP module m coefficients are not calibrated contact technical support.
        /// </summary>
        public static string H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__m__coefficients_are_not_calibrated__Contact_technical_support_ {
            get {
                return ResourceManager.GetString("H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__m__coefficients_are_not_calibrated__Contact_technical_support_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected DSP module tp coefficients are not calibrated contact technical support.
        /// </summary>
        public static string H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__tp__coefficients_are_not_calibrated__Contact_technical_support_ {
            get {
                return ResourceManager.GetString("H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__tp__coefficients_are_not_calibrated__Contact_technical_support_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected DSP module not calibrated and saved settings are not valid contact technical support.
        /// </summary>
        public static string H2Gateway_ValidateTiltCalibrations_Connected_DSP_module_not_calibrated_and_saved_settings_are_not_valid__Contact_technical_support_ {
            get {
                return ResourceManager.GetString("H2Gateway_ValidateTiltCalibrations_Connected_DSP_module_not_calibrated_and_saved_settings_are_not_valid__Contact_technical_support_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DSP module coefficients backup created successfully.
        /// </summary>
        public static string H2Gateway_ValidateTiltCalibrations_DSP_module_coefficients_backup_created_successfully_ {
            get {
                return ResourceManager.GetString("H2Gateway_ValidateTiltCalibrations_DSP_module_coefficients_backup_created_successfully_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restoring calibration coefficients to new DSP module.
        /// </summary>
        public static string H2Gateway_ValidateTiltCalibrations_Restoring_calibration_coefficients_to_new_DSP_Module_ {
            get {
                return ResourceManager.GetString("H2Gateway_ValidateTiltCalibrations_Restoring_calibration_coefficients_to_new_DSP_Module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to H2 generic device display name.
        /// </summary>
        public static string H2Generic_DeviceDisplayName {
            get {
                return ResourceManager.GetString("H2Generic_DeviceDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError101.
        /// </summary>
        public static string HM800DHError101 {
            get {
                return ResourceManager.GetString("HM800DHError101", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError102.
        /// </summary>
        public static string HM800DHError102 {
            get {
                return ResourceManager.GetString("HM800DHError102", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError103.
        /// </summary>
        public static string HM800DHError103 {
            get {
                return ResourceManager.GetString("HM800DHError103", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError1031.
        /// </summary>
        public static string HM800DHError1031 {
            get {
                return ResourceManager.GetString("HM800DHError1031", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError115.
        /// </summary>
        public static string HM800DHError115 {
            get {
                return ResourceManager.GetString("HM800DHError115", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError116.
        /// </summary>
        public static string HM800DHError116 {
            get {
                return ResourceManager.GetString("HM800DHError116", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError121.
        /// </summary>
        public static string HM800DHError121 {
            get {
                return ResourceManager.GetString("HM800DHError121", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError123.
        /// </summary>
        public static string HM800DHError123 {
            get {
                return ResourceManager.GetString("HM800DHError123", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError126.
        /// </summary>
        public static string HM800DHError126 {
            get {
                return ResourceManager.GetString("HM800DHError126", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError128.
        /// </summary>
        public static string HM800DHError128 {
            get {
                return ResourceManager.GetString("HM800DHError128", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError130.
        /// </summary>
        public static string HM800DHError130 {
            get {
                return ResourceManager.GetString("HM800DHError130", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError131.
        /// </summary>
        public static string HM800DHError131 {
            get {
                return ResourceManager.GetString("HM800DHError131", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError137.
        /// </summary>
        public static string HM800DHError137 {
            get {
                return ResourceManager.GetString("HM800DHError137", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError138.
        /// </summary>
        public static string HM800DHError138 {
            get {
                return ResourceManager.GetString("HM800DHError138", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError139.
        /// </summary>
        public static string HM800DHError139 {
            get {
                return ResourceManager.GetString("HM800DHError139", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError140.
        /// </summary>
        public static string HM800DHError140 {
            get {
                return ResourceManager.GetString("HM800DHError140", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError141.
        /// </summary>
        public static string HM800DHError141 {
            get {
                return ResourceManager.GetString("HM800DHError141", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError142.
        /// </summary>
        public static string HM800DHError142 {
            get {
                return ResourceManager.GetString("HM800DHError142", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError144.
        /// </summary>
        public static string HM800DHError144 {
            get {
                return ResourceManager.GetString("HM800DHError144", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError145.
        /// </summary>
        public static string HM800DHError145 {
            get {
                return ResourceManager.GetString("HM800DHError145", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError146.
        /// </summary>
        public static string HM800DHError146 {
            get {
                return ResourceManager.GetString("HM800DHError146", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError147.
        /// </summary>
        public static string HM800DHError147 {
            get {
                return ResourceManager.GetString("HM800DHError147", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError148.
        /// </summary>
        public static string HM800DHError148 {
            get {
                return ResourceManager.GetString("HM800DHError148", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError153.
        /// </summary>
        public static string HM800DHError153 {
            get {
                return ResourceManager.GetString("HM800DHError153", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError167.
        /// </summary>
        public static string HM800DHError167 {
            get {
                return ResourceManager.GetString("HM800DHError167", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError172.
        /// </summary>
        public static string HM800DHError172 {
            get {
                return ResourceManager.GetString("HM800DHError172", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError173.
        /// </summary>
        public static string HM800DHError173 {
            get {
                return ResourceManager.GetString("HM800DHError173", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError200.
        /// </summary>
        public static string HM800DHError200 {
            get {
                return ResourceManager.GetString("HM800DHError200", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHError301.
        /// </summary>
        public static string HM800DHError301 {
            get {
                return ResourceManager.GetString("HM800DHError301", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800DHErrorFormatMessage {0} {1}.
        /// </summary>
        public static string HM800DHErrorFormatMessage {
            get {
                return ResourceManager.GetString("HM800DHErrorFormatMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The settings file does not exist.
        /// </summary>
        public static string HM800DeviceLoader_LoadSettings_The_settings_file_does_not_exist_ {
            get {
                return ResourceManager.GetString("HM800DeviceLoader_LoadSettings_The_settings_file_does_not_exist_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reenabling the level detect on a reconnect.
        /// </summary>
        public static string HM800Device_HandleSuccessfulReconnect_Reenabling_the_level_detect_on_a_reconnect_ {
            get {
                return ResourceManager.GetString("HM800Device_HandleSuccessfulReconnect_Reenabling_the_level_detect_on_a_reconnect_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to communicate with the {0} module.
        /// </summary>
        public static string HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_ {
            get {
                return ResourceManager.GetString("HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to communicate with the following modules.
        /// </summary>
        public static string HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_ {
            get {
                return ResourceManager.GetString("HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The module list cannot be empty.
        /// </summary>
        public static string HM800Device_UpdateFirmware_The_module_list_cannot_be_empty_ {
            get {
                return ResourceManager.GetString("HM800Device_UpdateFirmware_The_module_list_cannot_be_empty_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The specified file does not exist.
        /// </summary>
        public static string HM800Device_UpdateFirmware_The_specified_file_does_not_exist_ {
            get {
                return ResourceManager.GetString("HM800Device_UpdateFirmware_The_specified_file_does_not_exist_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} module has incompatible firmware.
        /// </summary>
        public static string HM800Device_ValidateFirmwareVersions_The__0__module_has_incompatible_firmware_ {
            get {
                return ResourceManager.GetString("HM800Device_ValidateFirmwareVersions_The__0__module_has_incompatible_firmware_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The following modules have incompatible firmware.
        /// </summary>
        public static string HM800Device_ValidateFirmwareVersions_The_following_modules_have_incompatible_firmware_ {
            get {
                return ResourceManager.GetString("HM800Device_ValidateFirmwareVersions_The_following_modules_have_incompatible_firmware_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1} requires {2}.
        /// </summary>
        public static string HM800Device_ValidateFirmwareVersions__0____1____Requires__2__ {
            get {
                return ResourceManager.GetString("HM800Device_ValidateFirmwareVersions__0____1____Requires__2__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The limit switch on actuator {0} {1} timed out.
        /// </summary>
        public static string HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_ {
            get {
                return ResourceManager.GetString("HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The limit switch on actuator {0} {1} timed out while {2}.
        /// </summary>
        public static string HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_while__2__ {
            get {
                return ResourceManager.GetString("HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_while__2__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The device lost connection during the update.
        /// </summary>
        public static string HM800Device_WhenMessageProviderDisconnects_The_device_lost_connection_during_the_update_ {
            get {
                return ResourceManager.GetString("HM800Device_WhenMessageProviderDisconnects_The_device_lost_connection_during_the_update_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} {1} is out of tare {2}.
        /// </summary>
        public static string HM800Device_WhenTareWarningOccurs__0___1__is_out_of_tare___2___ {
            get {
                return ResourceManager.GetString("HM800Device_WhenTareWarningOccurs__0___1__is_out_of_tare___2___", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 firmware display name.
        /// </summary>
        public static string HM800FirmwareDisplayName {
            get {
                return ResourceManager.GetString("HM800FirmwareDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 module HM800 module health.
        /// </summary>
        public static string HM800Module_HM800Module_Health {
            get {
                return ResourceManager.GetString("HM800Module_HM800Module_Health", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 module HM800 module the CAN status could not be retrieved from the {0} module.
        /// </summary>
        public static string HM800Module_HM800Module_The_CAN_status_could_not_be_retrieved_from_the__0__module_ {
            get {
                return ResourceManager.GetString("HM800Module_HM800Module_The_CAN_status_could_not_be_retrieved_from_the__0__module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 module HM800 module the build info could not be retrieved from the {0} module.
        /// </summary>
        public static string HM800Module_HM800Module_The_build_info_could_not_be_retrieved_from_the__0__module_ {
            get {
                return ResourceManager.GetString("HM800Module_HM800Module_The_build_info_could_not_be_retrieved_from_the__0__module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 module HM800 module the hardware id could not be retrieved from the {0} module.
        /// </summary>
        public static string HM800Module_HM800Module_The_hardware_id_could_not_be_retrieved_from_the__0__module_ {
            get {
                return ResourceManager.GetString("HM800Module_HM800Module_The_hardware_id_could_not_be_retrieved_from_the__0__module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 module HM800 module the serial number could not be retrieved from the {0} module.
        /// </summary>
        public static string HM800Module_HM800Module_The_serial_number_could_not_be_retrieved_from_the__0__module_ {
            get {
                return ResourceManager.GetString("HM800Module_HM800Module_The_serial_number_could_not_be_retrieved_from_the__0__module_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The build type result value {0} is out of range.
        /// </summary>
        public static string HM800Module_ParseBuildInfo_The_build_type_result_value___0___is_out_of_range_ {
            get {
                return ResourceManager.GetString("HM800Module_ParseBuildInfo_The_build_type_result_value___0___is_out_of_range_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The date in the packet is invalid.
        /// </summary>
        public static string HM800Module_ParseBuildInfo_The_date_in_the_packet_is_invalid_ {
            get {
                return ResourceManager.GetString("HM800Module_ParseBuildInfo_The_date_in_the_packet_is_invalid_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading the device settings from {0} failed delete the settings file and reconnect to restore default settings {1}.
        /// </summary>
        public static string HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed__Delete_the_settings_file_and_reconnect_to_restore_default_settings___1_ {
            get {
                return ResourceManager.GetString("HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed__Delete_the_settings_file_and_reconnect_to_restore_default_settings___1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading the device settings from {0} failed {1}.
        /// </summary>
        public static string HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed___1_ {
            get {
                return ResourceManager.GetString("HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed___1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The settings file {0} was not found.
        /// </summary>
        public static string HM800SetupHelper_LoadHM800Settings_The_settings_file__0__was_not_found_ {
            get {
                return ResourceManager.GetString("HM800SetupHelper_LoadHM800Settings_The_settings_file__0__was_not_found_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 unable to restore connection.
        /// </summary>
        public static string HM800_UnableToRestoreConnection {
            get {
                return ResourceManager.GetString("HM800_UnableToRestoreConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 unexpected module error during collection.
        /// </summary>
        public static string HM800_UnexpectedModuleErrorDuringCollectionFormat {
            get {
                return ResourceManager.GetString("HM800_UnexpectedModuleErrorDuringCollectionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 unexpected module error.
        /// </summary>
        public static string HM800_UnexpectedModuleErrorFormat {
            get {
                return ResourceManager.GetString("HM800_UnexpectedModuleErrorFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 unexpected module reset during collection.
        /// </summary>
        public static string HM800_UnexpectedModuleResetDuringCollectionFormat {
            get {
                return ResourceManager.GetString("HM800_UnexpectedModuleResetDuringCollectionFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to HM800 unexpected module reset {0}.
        /// </summary>
        public static string HM800_UnexpectedModuleResetFormat {
            get {
                return ResourceManager.GetString("HM800_UnexpectedModuleResetFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Halt on limit switch timeout.
        /// </summary>
        public static string HaltOnLimitSwitchTimeout {
            get {
                return ResourceManager.GetString("HaltOnLimitSwitchTimeout", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Halt on limit switch timeout description.
        /// </summary>
        public static string HaltOnLimitSwitchTimeout_Description {
            get {
                return ResourceManager.GetString("HaltOnLimitSwitchTimeout_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Halt on tare warning.
        /// </summary>
        public static string HaltOnTareWarning {
            get {
                return ResourceManager.GetString("HaltOnTareWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Halt on tare warning description.
        /// </summary>
        public static string HaltOnTareWarning_Description {
            get {
                return ResourceManager.GetString("HaltOnTareWarning_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Harvest.
        /// </summary>
        public static string Harvest {
            get {
                return ResourceManager.GetString("Harvest", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Harvest setup invalid BDS load cell coefficients settings error.
        /// </summary>
        public static string HarvestSetup_InvalidBDSLoadCellCoefficientsSettingsError {
            get {
                return ResourceManager.GetString("HarvestSetup_InvalidBDSLoadCellCoefficientsSettingsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Harvest setup invalid BDS slope and motion settings error.
        /// </summary>
        public static string HarvestSetup_InvalidBDSSlopeAndMotionSettingsError {
            get {
                return ResourceManager.GetString("HarvestSetup_InvalidBDSSlopeAndMotionSettingsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Heartbeat message not detected.
        /// </summary>
        public static string HeartbeatMessageNotDetected {
            get {
                return ResourceManager.GetString("HeartbeatMessageNotDetected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to High capacity pneumatic.
        /// </summary>
        public static string HighCapacityPneumatic {
            get {
                return ResourceManager.GetString("HighCapacityPneumatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hopper delay description.
        /// </summary>
        public static string HopperDelay_Description {
            get {
                return ResourceManager.GetString("HopperDelay_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hopper gate actuator name.
        /// </summary>
        public static string HopperGateActuatorName {
            get {
                return ResourceManager.GetString("HopperGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hydraulic actuator.
        /// </summary>
        public static string HydraulicActuator {
            get {
                return ResourceManager.GetString("HydraulicActuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ignoring will allow grain gage to continue grain will be evacuated and all data except NIR data will be captured.
        /// </summary>
        public static string Ignoring_will_allow_GrainGage_to_continue__grain_will_be_evacuated_and_all_data_except_NIR_data_will_be_captured {
            get {
                return ResourceManager.GetString("Ignoring_will_allow_GrainGage_to_continue__grain_will_be_evacuated_and_all_data_except_NIR_data_will_be_captured", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Impact delay display name.
        /// </summary>
        public static string Impact_Delay_DisplayName {
            get {
                return ResourceManager.GetString("Impact_Delay_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Info.
        /// </summary>
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Info description.
        /// </summary>
        public static string Info_Description {
            get {
                return ResourceManager.GetString("Info_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert count display name.
        /// </summary>
        public static string Insert_Count_DisplayName {
            get {
                return ResourceManager.GetString("Insert_Count_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient moisture range.
        /// </summary>
        public static string InsufficientMoistureRange {
            get {
                return ResourceManager.GetString("InsufficientMoistureRange", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid CAN packet.
        /// </summary>
        public static string InvalidCANPacket {
            get {
                return ResourceManager.GetString("InvalidCANPacket", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid moisture.
        /// </summary>
        public static string InvalidMoisture {
            get {
                return ResourceManager.GetString("InvalidMoisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid moisture test weight.
        /// </summary>
        public static string InvalidMoistureTestWeight {
            get {
                return ResourceManager.GetString("InvalidMoistureTestWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid test weight.
        /// </summary>
        public static string InvalidTestWeight {
            get {
                return ResourceManager.GetString("InvalidTestWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid value type {0} {1}.
        /// </summary>
        public static string InvalidValueType {
            get {
                return ResourceManager.GetString("InvalidValueType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Isolation.
        /// </summary>
        public static string Isolation {
            get {
                return ResourceManager.GetString("Isolation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left and right level detect disconnected error message.
        /// </summary>
        public static string LeftAndRightLevelDetectDisconnectedErrorMessage {
            get {
                return ResourceManager.GetString("LeftAndRightLevelDetectDisconnectedErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left hopper.
        /// </summary>
        public static string LeftHopper {
            get {
                return ResourceManager.GetString("LeftHopper", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left hopper actuator name.
        /// </summary>
        public static string LeftHopperActuatorName {
            get {
                return ResourceManager.GetString("LeftHopperActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left level disconnected error message.
        /// </summary>
        public static string LeftLevelDisconnectedErrorMessage {
            get {
                return ResourceManager.GetString("LeftLevelDisconnectedErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left level threshold description.
        /// </summary>
        public static string LeftLevelThreshold_Description {
            get {
                return ResourceManager.GetString("LeftLevelThreshold_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left prefix {0}.
        /// </summary>
        public static string LeftPrefixFormat {
            get {
                return ResourceManager.GetString("LeftPrefixFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level.
        /// </summary>
        public static string Level {
            get {
                return ResourceManager.GetString("Level", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level clear delay description.
        /// </summary>
        public static string LevelClearDelay_Description {
            get {
                return ResourceManager.GetString("LevelClearDelay_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level close threshold description.
        /// </summary>
        public static string LevelCloseThreshold_Description {
            get {
                return ResourceManager.GetString("LevelCloseThreshold_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level detect validation error message.
        /// </summary>
        public static string LevelDetectValidationErrorMessage {
            get {
                return ResourceManager.GetString("LevelDetectValidationErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level open threshold.
        /// </summary>
        public static string LevelOpenThreshold {
            get {
                return ResourceManager.GetString("LevelOpenThreshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level open threshold {0}.
        /// </summary>
        public static string LevelOpenThresholdFormat {
            get {
                return ResourceManager.GetString("LevelOpenThresholdFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level reading.
        /// </summary>
        public static string LevelReading {
            get {
                return ResourceManager.GetString("LevelReading", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level reading {0}.
        /// </summary>
        public static string LevelReadingFormat {
            get {
                return ResourceManager.GetString("LevelReadingFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level sensor.
        /// </summary>
        public static string LevelSensor {
            get {
                return ResourceManager.GetString("LevelSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level tare.
        /// </summary>
        public static string LevelTare {
            get {
                return ResourceManager.GetString("LevelTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level tare {0}.
        /// </summary>
        public static string LevelTareFormat {
            get {
                return ResourceManager.GetString("LevelTareFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level threshold.
        /// </summary>
        public static string LevelThreshold {
            get {
                return ResourceManager.GetString("LevelThreshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Level trip trigger description.
        /// </summary>
        public static string LevelTripTrigger_Description {
            get {
                return ResourceManager.GetString("LevelTripTrigger_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch on close property description.
        /// </summary>
        public static string LimitSwitchOnClosePropertyDescription {
            get {
                return ResourceManager.GetString("LimitSwitchOnClosePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch on close description.
        /// </summary>
        public static string LimitSwitchOnClose_Description {
            get {
                return ResourceManager.GetString("LimitSwitchOnClose_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch on open property description.
        /// </summary>
        public static string LimitSwitchOnOpenPropertyDescription {
            get {
                return ResourceManager.GetString("LimitSwitchOnOpenPropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch on open description.
        /// </summary>
        public static string LimitSwitchOnOpen_Description {
            get {
                return ResourceManager.GetString("LimitSwitchOnOpen_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch timeout.
        /// </summary>
        public static string LimitSwitchTimeout {
            get {
                return ResourceManager.GetString("LimitSwitchTimeout", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load Cell1 coefficient description.
        /// </summary>
        public static string LoadCell1Coefficient_Description {
            get {
                return ResourceManager.GetString("LoadCell1Coefficient_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load Cell2 coefficient description.
        /// </summary>
        public static string LoadCell2Coefficient_Description {
            get {
                return ResourceManager.GetString("LoadCell2Coefficient_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load Cell3 coefficient description.
        /// </summary>
        public static string LoadCell3Coefficient_Description {
            get {
                return ResourceManager.GetString("LoadCell3Coefficient_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load cell count description.
        /// </summary>
        public static string LoadCellCount_Description {
            get {
                return ResourceManager.GetString("LoadCellCount_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Local curve invalid message.
        /// </summary>
        public static string LocalCurveInvalidMessage {
            get {
                return ResourceManager.GetString("LocalCurveInvalidMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to M2 firmware name.
        /// </summary>
        public static string M2FirmwareName {
            get {
                return ResourceManager.GetString("M2FirmwareName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to M2 firmware version.
        /// </summary>
        public static string M2FirmwareVersion {
            get {
                return ResourceManager.GetString("M2FirmwareVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP attempting to restore connection.
        /// </summary>
        public static string MP_AttemptingToRestoreConnection {
            get {
                return ResourceManager.GetString("MP_AttemptingToRestoreConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP connection retry failed.
        /// </summary>
        public static string MP_ConnectionRetryFailed {
            get {
                return ResourceManager.GetString("MP_ConnectionRetryFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP device write error.
        /// </summary>
        public static string MP_DeviceWriteError {
            get {
                return ResourceManager.GetString("MP_DeviceWriteError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP USB unplugged.
        /// </summary>
        public static string MP_USBUnplugged {
            get {
                return ResourceManager.GetString("MP_USBUnplugged", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP USB unstable.
        /// </summary>
        public static string MP_USBUnstable {
            get {
                return ResourceManager.GetString("MP_USBUnstable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to MP unknown disconnect.
        /// </summary>
        public static string MP_UnknownDisconnect {
            get {
                return ResourceManager.GetString("MP_UnknownDisconnect", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Margin of error before test weight tare warning is issued.
        /// </summary>
        public static string Margin_of_error_before_test_weight_tare_warning_is_issued_ {
            get {
                return ResourceManager.GetString("Margin_of_error_before_test_weight_tare_warning_is_issued_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max sub sample description.
        /// </summary>
        public static string Max_SubSample_Description {
            get {
                return ResourceManager.GetString("Max_SubSample_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum weight threshold.
        /// </summary>
        public static string MinimumWeightThreshold {
            get {
                return ResourceManager.GetString("MinimumWeightThreshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum weight threshold override property.
        /// </summary>
        public static string MinimumWeightThresholdOverrideProperty {
            get {
                return ResourceManager.GetString("MinimumWeightThresholdOverrideProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum weight threshold override property description.
        /// </summary>
        public static string MinimumWeightThresholdOverrideProperty_Description {
            get {
                return ResourceManager.GetString("MinimumWeightThresholdOverrideProperty_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minimum weight threshold description.
        /// </summary>
        public static string MinimumWeightThreshold_Description {
            get {
                return ResourceManager.GetString("MinimumWeightThreshold_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modified disconnected settings warning {0}.
        /// </summary>
        public static string ModifiedDisconnectedSettingsWarning {
            get {
                return ResourceManager.GetString("ModifiedDisconnectedSettingsWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Module detection failed.
        /// </summary>
        public static string ModuleDetectionFailed {
            get {
                return ResourceManager.GetString("ModuleDetectionFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Module ID.
        /// </summary>
        public static string ModuleID {
            get {
                return ResourceManager.GetString("ModuleID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Module mode display name {0}.
        /// </summary>
        public static string ModuleModeDisplayName {
            get {
                return ResourceManager.GetString("ModuleModeDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Module model description.
        /// </summary>
        public static string ModuleModel_Description {
            get {
                return ResourceManager.GetString("ModuleModel_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture.
        /// </summary>
        public static string Moisture {
            get {
                return ResourceManager.GetString("Moisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture calibration completed {0} {1} {2}.
        /// </summary>
        public static string MoistureCalibrationCompleted {
            get {
                return ResourceManager.GetString("MoistureCalibrationCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture calibration type.
        /// </summary>
        public static string MoistureCalibrationType {
            get {
                return ResourceManager.GetString("MoistureCalibrationType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curves.
        /// </summary>
        public static string MoistureConfiguration_DisplayName_Moisture_Curves {
            get {
                return ResourceManager.GetString("MoistureConfiguration_DisplayName_Moisture_Curves", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chamber calibrations.
        /// </summary>
        public static string MoistureConfiguration_SubTitle__Chamber_Calibrations_ {
            get {
                return ResourceManager.GetString("MoistureConfiguration_SubTitle__Chamber_Calibrations_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve.
        /// </summary>
        public static string MoistureCurve {
            get {
                return ResourceManager.GetString("MoistureCurve", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve commands load moisture curve.
        /// </summary>
        public static string MoistureCurveCommands_LoadMoistureCurve_ {
            get {
                return ResourceManager.GetString("MoistureCurveCommands_LoadMoistureCurve_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve conflict.
        /// </summary>
        public static string MoistureCurveConflict {
            get {
                return ResourceManager.GetString("MoistureCurveConflict", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve conflict message {0} {1}.
        /// </summary>
        public static string MoistureCurveConflictMessageFormat {
            get {
                return ResourceManager.GetString("MoistureCurveConflictMessageFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve error.
        /// </summary>
        public static string MoistureCurveError {
            get {
                return ResourceManager.GetString("MoistureCurveError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve has no name.
        /// </summary>
        public static string MoistureCurveHasNoName {
            get {
                return ResourceManager.GetString("MoistureCurveHasNoName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve is invalid or corrupt {0}.
        /// </summary>
        public static string MoistureCurveIsInvalidOrCorrupt {
            get {
                return ResourceManager.GetString("MoistureCurveIsInvalidOrCorrupt", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve is missing.
        /// </summary>
        public static string MoistureCurveIsMissing {
            get {
                return ResourceManager.GetString("MoistureCurveIsMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve needs at least two points.
        /// </summary>
        public static string MoistureCurveNeedsAtLeastTwoPoints {
            get {
                return ResourceManager.GetString("MoistureCurveNeedsAtLeastTwoPoints", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture curve points must rise.
        /// </summary>
        public static string MoistureCurvePointsMustRise {
            get {
                return ResourceManager.GetString("MoistureCurvePointsMustRise", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture range warning.
        /// </summary>
        public static string MoistureRangeWarning {
            get {
                return ResourceManager.GetString("MoistureRangeWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture sensor.
        /// </summary>
        public static string MoistureSensor {
            get {
                return ResourceManager.GetString("MoistureSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture tare check.
        /// </summary>
        public static string MoistureTareCheck {
            get {
                return ResourceManager.GetString("MoistureTareCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture tare warning description.
        /// </summary>
        public static string MoistureTareWarning_Description {
            get {
                return ResourceManager.GetString("MoistureTareWarning_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture sample is required.
        /// </summary>
        public static string Moisture_sample_is_required {
            get {
                return ResourceManager.GetString("Moisture_sample_is_required", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to There are no modules to update.
        /// </summary>
        public static string MultiModuleFirmwareUpdater_MultiModuleFirmwareUpdater_There_are_no_modules_to_update_ {
            get {
                return ResourceManager.GetString("MultiModuleFirmwareUpdater_MultiModuleFirmwareUpdater_There_are_no_modules_to_update_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Multiple.
        /// </summary>
        public static string Multiple {
            get {
                return ResourceManager.GetString("Multiple", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Multiple modules {0}.
        /// </summary>
        public static string MultipleModulesFormat {
            get {
                return ResourceManager.GetString("MultipleModulesFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Multiple node id modules warning.
        /// </summary>
        public static string MultipleNodeIdModulesWarning {
            get {
                return ResourceManager.GetString("MultipleNodeIdModulesWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No cycle script loaded {0} {1}.
        /// </summary>
        public static string NoCycleScriptLoaded {
            get {
                return ResourceManager.GetString("NoCycleScriptLoaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No device script loaded {0}.
        /// </summary>
        public static string NoDeviceScriptLoaded {
            get {
                return ResourceManager.GetString("NoDeviceScriptLoaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No discard.
        /// </summary>
        public static string NoDiscard {
            get {
                return ResourceManager.GetString("NoDiscard", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No modules detected.
        /// </summary>
        public static string NoModulesDetected {
            get {
                return ResourceManager.GetString("NoModulesDetected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No modules detected message.
        /// </summary>
        public static string NoModulesDetectedMessage {
            get {
                return ResourceManager.GetString("NoModulesDetectedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Node ID.
        /// </summary>
        public static string NodeID {
            get {
                return ResourceManager.GetString("NodeID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Node id changer.
        /// </summary>
        public static string NodeIdChanger {
            get {
                return ResourceManager.GetString("NodeIdChanger", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Node id update failed.
        /// </summary>
        public static string NodeIdUpdateFailed {
            get {
                return ResourceManager.GetString("NodeIdUpdateFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The step size cannot be set to 0.
        /// </summary>
        public static string NumericPropertyValueValidator_IncrementSize_The_step_size_cannot_be_set_to_0 {
            get {
                return ResourceManager.GetString("NumericPropertyValueValidator_IncrementSize_The_step_size_cannot_be_set_to_0", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open limit switch timeout {0}.
        /// </summary>
        public static string OpenLimitSwitchTimeoutFormat {
            get {
                return ResourceManager.GetString("OpenLimitSwitchTimeoutFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open state time property description.
        /// </summary>
        public static string OpenStateTimePropertyDescription {
            get {
                return ResourceManager.GetString("OpenStateTimePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open state time description.
        /// </summary>
        public static string OpenStateTime_Description {
            get {
                return ResourceManager.GetString("OpenStateTime_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open transition time property description.
        /// </summary>
        public static string OpenTransitionTimePropertyDescription {
            get {
                return ResourceManager.GetString("OpenTransitionTimePropertyDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open transition time description.
        /// </summary>
        public static string OpenTransitionTime_Description {
            get {
                return ResourceManager.GetString("OpenTransitionTime_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Overflow sensor.
        /// </summary>
        public static string OverflowSensor {
            get {
                return ResourceManager.GetString("OverflowSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Overflow sensor enabled display name.
        /// </summary>
        public static string Overflow_Sensor_Enabled_DisplayName {
            get {
                return ResourceManager.GetString("Overflow_Sensor_Enabled_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PCB revision.
        /// </summary>
        public static string PCBRevision {
            get {
                return ResourceManager.GetString("PCBRevision", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pneumatic actuator.
        /// </summary>
        public static string PneumaticActuator {
            get {
                return ResourceManager.GetString("PneumaticActuator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Printer enabled or disabled description.
        /// </summary>
        public static string Printer_enabled_or_disabled_description {
            get {
                return ResourceManager.GetString("Printer_enabled_or_disabled_description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Processing.
        /// </summary>
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Receive error count.
        /// </summary>
        public static string Receive_Error_Count {
            get {
                return ResourceManager.GetString("Receive_Error_Count", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference sample required for calibration cycle.
        /// </summary>
        public static string ReferenceSampleRequiredForCalibrationCycle {
            get {
                return ResourceManager.GetString("ReferenceSampleRequiredForCalibrationCycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reference value required.
        /// </summary>
        public static string ReferenceValueRequired {
            get {
                return ResourceManager.GetString("ReferenceValueRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Time streaming rate display name.
        /// </summary>
        public static string RegisterProperties_Real_Time_Streaming_Rate_DisplayName {
            get {
                return ResourceManager.GetString("RegisterProperties_Real_Time_Streaming_Rate_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remaining weight.
        /// </summary>
        public static string RemainingWeight {
            get {
                return ResourceManager.GetString("RemainingWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retract.
        /// </summary>
        public static string Retract {
            get {
                return ResourceManager.GetString("Retract", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retry with reset should only be used if retrying has not worked this power cycles the sensor and then retries the scan.
        /// </summary>
        public static string Retry_With_Reset_ShouldOnlyBeUsedIfRetryingHasNotWorkedThisPowerCyclesTheSensorAndThenRetriesTheScan {
            get {
                return ResourceManager.GetString("Retry_With_Reset_ShouldOnlyBeUsedIfRetryingHasNotWorkedThisPowerCyclesTheSensorAndThenRetriesTheScan", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retry with reset.
        /// </summary>
        public static string Retry_with_reset {
            get {
                return ResourceManager.GetString("Retry_with_reset", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retrying will attempt to connect and scan again before grain is evacuated.
        /// </summary>
        public static string Retrying_will_attempt_to_connect_and_scan_again_before_grain_is_evacuated {
            get {
                return ResourceManager.GetString("Retrying_will_attempt_to_connect_and_scan_again_before_grain_is_evacuated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reverse pneumatic.
        /// </summary>
        public static string ReversePneumatic {
            get {
                return ResourceManager.GetString("ReversePneumatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right1.
        /// </summary>
        public static string Right1 {
            get {
                return ResourceManager.GetString("Right1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right2.
        /// </summary>
        public static string Right2 {
            get {
                return ResourceManager.GetString("Right2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right2 level threshold description.
        /// </summary>
        public static string Right2LevelThresholdDescription {
            get {
                return ResourceManager.GetString("Right2LevelThresholdDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right hopper.
        /// </summary>
        public static string RightHopper {
            get {
                return ResourceManager.GetString("RightHopper", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right Hopper1 actuator name.
        /// </summary>
        public static string RightHopper1ActuatorName {
            get {
                return ResourceManager.GetString("RightHopper1ActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right Hopper2 actuator name.
        /// </summary>
        public static string RightHopper2ActuatorName {
            get {
                return ResourceManager.GetString("RightHopper2ActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right hopper actuator name.
        /// </summary>
        public static string RightHopperActuatorName {
            get {
                return ResourceManager.GetString("RightHopperActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right level detect disconnected error message.
        /// </summary>
        public static string RightLevelDetectDisconnectedErrorMessage {
            get {
                return ResourceManager.GetString("RightLevelDetectDisconnectedErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right level threshold description.
        /// </summary>
        public static string RightLevelThreshold_Description {
            get {
                return ResourceManager.GetString("RightLevelThreshold_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right prefix {0}.
        /// </summary>
        public static string RightPrefixFormat {
            get {
                return ResourceManager.GetString("RightPrefixFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Run a moisture sample to use to adjust the curve.
        /// </summary>
        public static string Run_a_moisture_sample_to_use_to_adjust_the_curve_ {
            get {
                return ResourceManager.GetString("Run_a_moisture_sample_to_use_to_adjust_the_curve_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SCiO crop.
        /// </summary>
        public static string SCiO_Crop {
            get {
                return ResourceManager.GetString("SCiO_Crop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sample required.
        /// </summary>
        public static string SampleRequired {
            get {
                return ResourceManager.GetString("SampleRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio license expiration.
        /// </summary>
        public static string ScioLicenseExpiration {
            get {
                return ResourceManager.GetString("ScioLicenseExpiration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to License expired on 0 {0}.
        /// </summary>
        public static string ScioModule_FailedToConnect_LicenseExpiredOn_0_ {
            get {
                return ResourceManager.GetString("ScioModule_FailedToConnect_LicenseExpiredOn_0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module failed to determine if scio sensor connected.
        /// </summary>
        public static string ScioModule_FailedToDetermineIfScioSensorConnected {
            get {
                return ResourceManager.GetString("ScioModule_FailedToDetermineIfScioSensorConnected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To set active crop to 0 message {0}.
        /// </summary>
        public static string ScioModule_Failed_To_Set_Active_Crop_To_0_Message {
            get {
                return ResourceManager.GetString("ScioModule_Failed_To_Set_Active_Crop_To_0_Message", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connection error.
        /// </summary>
        public static string ScioModule_Lost_Connection_Error {
            get {
                return ResourceManager.GetString("ScioModule_Lost_Connection_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module make sure scio service is running message.
        /// </summary>
        public static string ScioModule_MakeSureScioServiceIsRunningMessage {
            get {
                return ResourceManager.GetString("ScioModule_MakeSureScioServiceIsRunningMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO code version.
        /// </summary>
        public static string ScioModule_SCiO_Code_Version {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Code_Version", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO connected.
        /// </summary>
        public static string ScioModule_SCiO_Connected {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Connected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO crop name.
        /// </summary>
        public static string ScioModule_SCiO_Crop_Name {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Crop_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO firmware version.
        /// </summary>
        public static string ScioModule_SCiO_Firmware_Version {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Firmware_Version", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO grain gage DSP.
        /// </summary>
        public static string ScioModule_SCiO_GrainGage_DSP {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_GrainGage_DSP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO last data sync.
        /// </summary>
        public static string ScioModule_SCiO_Last_Data_Sync {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Last_Data_Sync", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO license expiration date.
        /// </summary>
        public static string ScioModule_SCiO_License_Expiration_Date {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_License_Expiration_Date", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO NIR sensor.
        /// </summary>
        public static string ScioModule_SCiO_NIR_Sensor {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_NIR_Sensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO scan request failed.
        /// </summary>
        public static string ScioModule_SCiO_Scan_Request_Failed {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Scan_Request_Failed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO scan request failed device not connected message.
        /// </summary>
        public static string ScioModule_SCiO_Scan_Request_Failed_Device_Not_Connected_Message {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Scan_Request_Failed_Device_Not_Connected_Message", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO scan result error msg.
        /// </summary>
        public static string ScioModule_SCiO_Scan_Result_ErrorMsg {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Scan_Result_ErrorMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO scan no valid data message.
        /// </summary>
        public static string ScioModule_SCiO_Scan_no_valid_data_Message {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Scan_no_valid_data_Message", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO sensor device ID.
        /// </summary>
        public static string ScioModule_SCiO_Sensor_Device_ID {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Sensor_Device_ID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module SCiO temperature.
        /// </summary>
        public static string ScioModule_SCiO_Temperature {
            get {
                return ResourceManager.GetString("ScioModule_SCiO_Temperature", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SCiO plot id.
        /// </summary>
        public static string ScioModule_ScioModule_SCiO_Plot_Id {
            get {
                return ResourceManager.GetString("ScioModule_ScioModule_SCiO_Plot_Id", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SCiO scan id.
        /// </summary>
        public static string ScioModule_ScioModule_SCiO_Scan_Id {
            get {
                return ResourceManager.GetString("ScioModule_ScioModule_SCiO_Scan_Id", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Moisture.
        /// </summary>
        public static string ScioModule_Scio_Moisture {
            get {
                return ResourceManager.GetString("ScioModule_Scio_Moisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio module sensor not connected message.
        /// </summary>
        public static string ScioModule_SensorNotConnectedMessage {
            get {
                return ResourceManager.GetString("ScioModule_SensorNotConnectedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reason.
        /// </summary>
        public static string ScioModule_StoreScanData_Reason_ {
            get {
                return ResourceManager.GetString("ScioModule_StoreScanData_Reason_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Scio scan SCiO scan error.
        /// </summary>
        public static string ScioScan_SCiO_Scan_Error {
            get {
                return ResourceManager.GetString("ScioScan_SCiO_Scan_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Second actuator required invalid grain gage error message.
        /// </summary>
        public static string SecondActuatorRequiredInvalidGrainGageErrorMessage {
            get {
                return ResourceManager.GetString("SecondActuatorRequiredInvalidGrainGageErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Secondary moisture.
        /// </summary>
        public static string SecondaryMoisture {
            get {
                return ResourceManager.GetString("SecondaryMoisture", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sensor info.
        /// </summary>
        public static string SensorInfo {
            get {
                return ResourceManager.GetString("SensorInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sensors.
        /// </summary>
        public static string Sensors {
            get {
                return ResourceManager.GetString("Sensors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sensors description.
        /// </summary>
        public static string Sensors_Description {
            get {
                return ResourceManager.GetString("Sensors_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Separator actuator name.
        /// </summary>
        public static string SeparatorActuatorName {
            get {
                return ResourceManager.GetString("SeparatorActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Serial number.
        /// </summary>
        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Setting change from {0} {1} {2}.
        /// </summary>
        public static string SettingChangeFromFormat {
            get {
                return ResourceManager.GetString("SettingChangeFromFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Settings changed warning.
        /// </summary>
        public static string SettingsChangedWarning {
            get {
                return ResourceManager.GetString("SettingsChangedWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Group name cannot be empty.
        /// </summary>
        public static string SettingsMigrator_AddSettingsFromElement_Group_Name_cannot_be_empty {
            get {
                return ResourceManager.GetString("SettingsMigrator_AddSettingsFromElement_Group_Name_cannot_be_empty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Xml element cannot be empty.
        /// </summary>
        public static string SettingsMigrator_AddSettingsFromElement_xml_element_cannot_be_empty {
            get {
                return ResourceManager.GetString("SettingsMigrator_AddSettingsFromElement_xml_element_cannot_be_empty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Settings reset in process error message.
        /// </summary>
        public static string SettingsResetInProcessErrorMessage {
            get {
                return ResourceManager.GetString("SettingsResetInProcessErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Settle time.
        /// </summary>
        public static string Settle_Time {
            get {
                return ResourceManager.GetString("Settle_Time", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Single.
        /// </summary>
        public static string Single {
            get {
                return ResourceManager.GetString("Single", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Command timed out.
        /// </summary>
        public static string SlopeAndMotionBeginState_Transition_Command_timed_out {
            get {
                return ResourceManager.GetString("SlopeAndMotionBeginState_Transition_Command_timed_out", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to begin slope motion calibration.
        /// </summary>
        public static string SlopeAndMotionBeginState_Transition_Failed_to_begin_Slope___Motion_calibration {
            get {
                return ResourceManager.GetString("SlopeAndMotionBeginState_Transition_Failed_to_begin_Slope___Motion_calibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Slope and motion calibration warning.
        /// </summary>
        public static string SlopeAndMotionCalibrationWarning {
            get {
                return ResourceManager.GetString("SlopeAndMotionCalibrationWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Slope and motion compensation enabled description.
        /// </summary>
        public static string SlopeAndMotionCompensationEnabled_Description {
            get {
                return ResourceManager.GetString("SlopeAndMotionCompensationEnabled_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Starting with the sample closest.
        /// </summary>
        public static string StartingWithTheSampleClosest {
            get {
                return ResourceManager.GetString("StartingWithTheSampleClosest", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Starting cycle {0}.
        /// </summary>
        public static string Starting_cycle__0__ {
            get {
                return ResourceManager.GetString("Starting_cycle__0__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Starting cycle {0} flush.
        /// </summary>
        public static string Starting_cycle__0___flush {
            get {
                return ResourceManager.GetString("Starting_cycle__0___flush", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Store settings multiple try error message.
        /// </summary>
        public static string StoreSettingsMultipleTryErrorMessage {
            get {
                return ResourceManager.GetString("StoreSettingsMultipleTryErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Strip mode level trigger disabled error message.
        /// </summary>
        public static string StripModeLevelTriggerDisabledErrorMessage {
            get {
                return ResourceManager.GetString("StripModeLevelTriggerDisabledErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler combined weight.
        /// </summary>
        public static string SubSampler_CombinedWeight {
            get {
                return ResourceManager.GetString("SubSampler_CombinedWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell1 coefficient.
        /// </summary>
        public static string SubSampler_HopperLoadCell1Coefficient {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell1Coefficient", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell1 voltage.
        /// </summary>
        public static string SubSampler_HopperLoadCell1Voltage {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell1Voltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell2 coefficient.
        /// </summary>
        public static string SubSampler_HopperLoadCell2Coefficient {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell2Coefficient", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell2 voltage.
        /// </summary>
        public static string SubSampler_HopperLoadCell2Voltage {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell2Voltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell3 coefficient.
        /// </summary>
        public static string SubSampler_HopperLoadCell3Coefficient {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell3Coefficient", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load Cell3 voltage.
        /// </summary>
        public static string SubSampler_HopperLoadCell3Voltage {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCell3Voltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper load cell count.
        /// </summary>
        public static string SubSampler_HopperLoadCellCount {
            get {
                return ResourceManager.GetString("SubSampler_HopperLoadCellCount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper weigh time.
        /// </summary>
        public static string SubSampler_HopperWeighTime {
            get {
                return ResourceManager.GetString("SubSampler_HopperWeighTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper weight.
        /// </summary>
        public static string SubSampler_HopperWeight {
            get {
                return ResourceManager.GetString("SubSampler_HopperWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper weight error status.
        /// </summary>
        public static string SubSampler_HopperWeightErrorStatus {
            get {
                return ResourceManager.GetString("SubSampler_HopperWeightErrorStatus", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper weight tare.
        /// </summary>
        public static string SubSampler_HopperWeightTare {
            get {
                return ResourceManager.GetString("SubSampler_HopperWeightTare", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler hopper weight tare warning.
        /// </summary>
        public static string SubSampler_HopperWeightTareWarning {
            get {
                return ResourceManager.GetString("SubSampler_HopperWeightTareWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub Sample5 volt supply.
        /// </summary>
        public static string SubSampler_SubSample5VoltSupply {
            get {
                return ResourceManager.GetString("SubSampler_SubSample5VoltSupply", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample board temperature.
        /// </summary>
        public static string SubSampler_SubSampleBoardTemperature {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleBoardTemperature", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample load cell coefficient.
        /// </summary>
        public static string SubSampler_SubSampleLoadCellCoefficient {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleLoadCellCoefficient", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample load cell tare voltage.
        /// </summary>
        public static string SubSampler_SubSampleLoadCellTareVoltage {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleLoadCellTareVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample load cell voltage.
        /// </summary>
        public static string SubSampler_SubSampleLoadCellVoltage {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleLoadCellVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample system voltage.
        /// </summary>
        public static string SubSampler_SubSampleSystemVoltage {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleSystemVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample weight.
        /// </summary>
        public static string SubSampler_SubSampleWeight {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sample weight tare warning.
        /// </summary>
        public static string SubSampler_SubSampleWeightTareWarning {
            get {
                return ResourceManager.GetString("SubSampler_SubSampleWeightTareWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sampler uncompensated weight eop.
        /// </summary>
        public static string SubSampler_SubSamplerUncompensatedWeightEop {
            get {
                return ResourceManager.GetString("SubSampler_SubSamplerUncompensatedWeightEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sampler sub sampler weight eop.
        /// </summary>
        public static string SubSampler_SubSamplerWeightEop {
            get {
                return ResourceManager.GetString("SubSampler_SubSamplerWeightEop", resourceCulture);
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
        ///   Looks up a localized string similar to System.
        /// </summary>
        public static string System {
            get {
                return ResourceManager.GetString("System", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to System description.
        /// </summary>
        public static string System_Description {
            get {
                return ResourceManager.GetString("System_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tare warning.
        /// </summary>
        public static string TareWarning {
            get {
                return ResourceManager.GetString("TareWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tare warning out of tare format message {0} {1} {2}.
        /// </summary>
        public static string TareWarning_OutOfTareFormatMessage {
            get {
                return ResourceManager.GetString("TareWarning_OutOfTareFormatMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Taring.
        /// </summary>
        public static string Taring {
            get {
                return ResourceManager.GetString("Taring", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test gate actuator name.
        /// </summary>
        public static string TestGateActuatorName {
            get {
                return ResourceManager.GetString("TestGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight.
        /// </summary>
        public static string TestWeight {
            get {
                return ResourceManager.GetString("TestWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test Weight5 volt supply voltage.
        /// </summary>
        public static string TestWeight5VoltSupplyVoltage {
            get {
                return ResourceManager.GetString("TestWeight5VoltSupplyVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight accelerometer temperature property name.
        /// </summary>
        public static string TestWeightAccelerometerTemperaturePropertyName {
            get {
                return ResourceManager.GetString("TestWeightAccelerometerTemperaturePropertyName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight board temperature.
        /// </summary>
        public static string TestWeightBoardTemperature {
            get {
                return ResourceManager.GetString("TestWeightBoardTemperature", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight load cell tare voltage.
        /// </summary>
        public static string TestWeightLoadCellTareVoltage {
            get {
                return ResourceManager.GetString("TestWeightLoadCellTareVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight load cell voltage.
        /// </summary>
        public static string TestWeightLoadCellVoltage {
            get {
                return ResourceManager.GetString("TestWeightLoadCellVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight Q property name.
        /// </summary>
        public static string TestWeightQPropertyName {
            get {
                return ResourceManager.GetString("TestWeightQPropertyName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight Q tare property name.
        /// </summary>
        public static string TestWeightQTarePropertyName {
            get {
                return ResourceManager.GetString("TestWeightQTarePropertyName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight sensor.
        /// </summary>
        public static string TestWeightSensor {
            get {
                return ResourceManager.GetString("TestWeightSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight slope and motion voltage.
        /// </summary>
        public static string TestWeightSlopeAndMotionVoltage {
            get {
                return ResourceManager.GetString("TestWeightSlopeAndMotionVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight supply voltage.
        /// </summary>
        public static string TestWeightSupplyVoltage {
            get {
                return ResourceManager.GetString("TestWeightSupplyVoltage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight tare check.
        /// </summary>
        public static string TestWeightTareCheck {
            get {
                return ResourceManager.GetString("TestWeightTareCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight tare warning.
        /// </summary>
        public static string TestWeightTareWarning {
            get {
                return ResourceManager.GetString("TestWeightTareWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight volume description.
        /// </summary>
        public static string TestWeightVolume_Description {
            get {
                return ResourceManager.GetString("TestWeightVolume_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight weight.
        /// </summary>
        public static string TestWeightWeight {
            get {
                return ResourceManager.GetString("TestWeightWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight sample is required.
        /// </summary>
        public static string Test_weight_sample_is_required {
            get {
                return ResourceManager.GetString("Test_weight_sample_is_required", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test weight sample is required for sample.
        /// </summary>
        public static string Test_weight_sample_is_required_for_sample {
            get {
                return ResourceManager.GetString("Test_weight_sample_is_required_for_sample", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Part1.
        /// </summary>
        public static string TheActiveSCiOLicenseWillExpireOn_Date_Part1 {
            get {
                return ResourceManager.GetString("TheActiveSCiOLicenseWillExpireOn_Date_Part1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Part2.
        /// </summary>
        public static string TheActiveSCiOLicenseWillExpireOn_Date_Part2 {
            get {
                return ResourceManager.GetString("TheActiveSCiOLicenseWillExpireOn_Date_Part2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The expression must read A member.
        /// </summary>
        public static string TheExpressionMustReadAMember {
            get {
                return ResourceManager.GetString("TheExpressionMustReadAMember", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The maximum value cannot be less the minimum value.
        /// </summary>
        public static string TheMaximumValueCannotBeLessTheMinimumValue {
            get {
                return ResourceManager.GetString("TheMaximumValueCannotBeLessTheMinimumValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The minimum value cannot be less the minimum value.
        /// </summary>
        public static string TheMinimumValueCannotBeLessTheMinimumValue {
            get {
                return ResourceManager.GetString("TheMinimumValueCannotBeLessTheMinimumValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The name contains characters that cannot be used in A file name.
        /// </summary>
        public static string TheNameContainsCharactersThatCannotBeUsedInAFileName {
            get {
                return ResourceManager.GetString("TheNameContainsCharactersThatCannotBeUsedInAFileName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property is not registered in A container {0}.
        /// </summary>
        public static string ThePropertyIsNotRegisteredInAContainer {
            get {
                return ResourceManager.GetString("ThePropertyIsNotRegisteredInAContainer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The text must be at least {0} characters.
        /// </summary>
        public static string TheTextMustBeAtLeast__0__Characters {
            get {
                return ResourceManager.GetString("TheTextMustBeAtLeast__0__Characters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The text must be at most {0} characters.
        /// </summary>
        public static string TheTextMustBeAtMost__0__Characters {
            get {
                return ResourceManager.GetString("TheTextMustBeAtMost__0__Characters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The time elapsed during A cycle.
        /// </summary>
        public static string TheTimeElapsedDuringACycle {
            get {
                return ResourceManager.GetString("TheTimeElapsedDuringACycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is greater than the maximum allowed value.
        /// </summary>
        public static string TheValueIsGreaterThanTheMaximumAllowedValue {
            get {
                return ResourceManager.GetString("TheValueIsGreaterThanTheMaximumAllowedValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is less than the minimum allowed value.
        /// </summary>
        public static string TheValueIsLessThanTheMinimumAllowedValue {
            get {
                return ResourceManager.GetString("TheValueIsLessThanTheMinimumAllowedValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {0} script for observer {1} failed {2}.
        /// </summary>
        public static string The__0__script_for_observer__1__failed___2_ {
            get {
                return ResourceManager.GetString("The__0__script_for_observer__1__failed___2_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The actuation result value {0} is out of range.
        /// </summary>
        public static string The_actuation_result_value___0___is_out_of_range_ {
            get {
                return ResourceManager.GetString("The_actuation_result_value___0___is_out_of_range_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The actuator number {0} is out of range.
        /// </summary>
        public static string The_actuator_number___0___is_out_of_range_ {
            get {
                return ResourceManager.GetString("The_actuator_number___0___is_out_of_range_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The number of cycles required per plot in strip mode including the flush description.
        /// </summary>
        public static string The_number_of_cycles_required_per_plot_in_strip_mode_including_the_flush_Description {
            get {
                return ResourceManager.GetString("The_number_of_cycles_required_per_plot_in_strip_mode_including_the_flush_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The number of inserts present in the chamber description.
        /// </summary>
        public static string The_number_of_inserts_present_in_the_chamber_Description {
            get {
                return ResourceManager.GetString("The_number_of_inserts_present_in_the_chamber_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The rate at which real time weight readings are made during harvest description.
        /// </summary>
        public static string The_rate_at_which_real_time_weight_readings_are_made_during_harvest_Description {
            get {
                return ResourceManager.GetString("The_rate_at_which_real_time_weight_readings_are_made_during_harvest_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The time after the isolation gate opens before a weight trip is allowed to occur discription.
        /// </summary>
        public static string The_time_after_the_isolation_gate_opens_before_a_weight_trip_is_allowed_to_occur_Discription {
            get {
                return ResourceManager.GetString("The_time_after_the_isolation_gate_opens_before_a_weight_trip_is_allowed_to_occur_Discription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The weight threshold used to trigger a cycle.
        /// </summary>
        public static string The_weight_threshold_used_to_trigger_a_cycle {
            get {
                return ResourceManager.GetString("The_weight_threshold_used_to_trigger_a_cycle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Timeout awaiting sample transition.
        /// </summary>
        public static string TimeoutAwaitingSampleTransition {
            get {
                return ResourceManager.GetString("TimeoutAwaitingSampleTransition", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To complete calibration.
        /// </summary>
        public static string ToCompleteCalibration {
            get {
                return ResourceManager.GetString("ToCompleteCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To continue calibration.
        /// </summary>
        public static string ToContinueCalibration {
            get {
                return ResourceManager.GetString("ToContinueCalibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Top gate actuator name.
        /// </summary>
        public static string TopGateActuatorName {
            get {
                return ResourceManager.GetString("TopGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle halted.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Cycle_Halted {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Cycle_Halted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cycle started.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Cycle_Started {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Cycle_Started", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Evac halted.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Evac_Halted {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Evac_Halted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Flush pending.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Flush_Pending {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Flush_Pending", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Flushing.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Flushing {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Flushing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Gateway collection mode.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Gateway_Collection_Mode {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Gateway_Collection_Mode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Harvest mode active.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Harvest_Mode_Active {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Harvest_Mode_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Initializing.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Initializing {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Initializing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Is right active.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Is_Right_Active {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Is_Right_Active", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Limit switch halted.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Limit_Switch_Halted {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Limit_Switch_Halted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Measuring.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Measuring {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Measuring", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plot halted.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Plot_Halted {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Plot_Halted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plot started.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Plot_Started {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Plot_Started", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right plot started.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Right_Plot_Started {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Right_Plot_Started", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_State {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_State", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sub sample started.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Sub_Sample_Started {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Sub_Sample_Started", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tare check halted.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_TareCheck_Halted {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_TareCheck_Halted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Taring.
        /// </summary>
        public static string Tpdo1Command_Tpdo1Command_Taring {
            get {
                return ResourceManager.GetString("Tpdo1Command_Tpdo1Command_Taring", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Transmit error count.
        /// </summary>
        public static string Transmit_Error_Count {
            get {
                return ResourceManager.GetString("Transmit_Error_Count", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip capacity.
        /// </summary>
        public static string TripCapacity {
            get {
                return ResourceManager.GetString("TripCapacity", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip capacity description.
        /// </summary>
        public static string TripCapacityDescription {
            get {
                return ResourceManager.GetString("TripCapacityDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip trigger disabled.
        /// </summary>
        public static string TripTriggerDisabled {
            get {
                return ResourceManager.GetString("TripTriggerDisabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip trigger left.
        /// </summary>
        public static string TripTriggerLeft {
            get {
                return ResourceManager.GetString("TripTriggerLeft", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip trigger left or right.
        /// </summary>
        public static string TripTriggerLeftOrRight {
            get {
                return ResourceManager.GetString("TripTriggerLeftOrRight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip trigger right.
        /// </summary>
        public static string TripTriggerRight {
            get {
                return ResourceManager.GetString("TripTriggerRight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trip weight threshold.
        /// </summary>
        public static string Trip_Weight_Threshold {
            get {
                return ResourceManager.GetString("Trip_Weight_Threshold", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Triple.
        /// </summary>
        public static string Triple {
            get {
                return ResourceManager.GetString("Triple", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Twin.
        /// </summary>
        public static string Twin {
            get {
                return ResourceManager.GetString("Twin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uknown CAN error.
        /// </summary>
        public static string UknownCANError {
            get {
                return ResourceManager.GetString("UknownCANError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to perform scan scio sensor scan failed.
        /// </summary>
        public static string Unable_to_perform_scan_Scio_Sensor_Scan_Failed {
            get {
                return ResourceManager.GetString("Unable_to_perform_scan_Scio_Sensor_Scan_Failed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncalibrated plot load cells warning.
        /// </summary>
        public static string UncalibratedPlotLoadCellsWarning {
            get {
                return ResourceManager.GetString("UncalibratedPlotLoadCellsWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncalibrated test weight load cell warning.
        /// </summary>
        public static string UncalibratedTestWeightLoadCellWarning {
            get {
                return ResourceManager.GetString("UncalibratedTestWeightLoadCellWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncompensated chamber weight.
        /// </summary>
        public static string UncompensatedChamberWeight {
            get {
                return ResourceManager.GetString("UncompensatedChamberWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncompensated test weight eop.
        /// </summary>
        public static string UncompensatedTestWeightEop {
            get {
                return ResourceManager.GetString("UncompensatedTestWeightEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncompensated test weight weight.
        /// </summary>
        public static string UncompensatedTestWeightWeight {
            get {
                return ResourceManager.GetString("UncompensatedTestWeightWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncompensated weight.
        /// </summary>
        public static string UncompensatedWeight {
            get {
                return ResourceManager.GetString("UncompensatedWeight", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uncompensated weight eop.
        /// </summary>
        public static string UncompensatedWeightEop {
            get {
                return ResourceManager.GetString("UncompensatedWeightEop", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Up.
        /// </summary>
        public static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updating node ids.
        /// </summary>
        public static string UpdatingNodeIds {
            get {
                return ResourceManager.GetString("UpdatingNodeIds", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User aborted connection.
        /// </summary>
        public static string UserAbortedConnection {
            get {
                return ResourceManager.GetString("UserAbortedConnection", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to VCG device notify command failed {0} {1}.
        /// </summary>
        public static string VCGDevice_NotifyCommandFailed_Format {
            get {
                return ResourceManager.GetString("VCGDevice_NotifyCommandFailed_Format", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Volume of the cup used for test weight calculation value can be adjusted or generated from volume wizard.
        /// </summary>
        public static string Volume_of_the_cup_used_for_test_weight_calculation__Value_can_be_adjusted_or_generated_from_Volume_wizard_ {
            get {
                return ResourceManager.GetString("Volume_of_the_cup_used_for_test_weight_calculation__Value_can_be_adjusted_or_generated_from_Volume_wizard_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weigh bucket actuator name.
        /// </summary>
        public static string WeighBucketActuatorName {
            get {
                return ResourceManager.GetString("WeighBucketActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weigh gate actuator name.
        /// </summary>
        public static string WeighGateActuatorName {
            get {
                return ResourceManager.GetString("WeighGateActuatorName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weigh time.
        /// </summary>
        public static string WeighTime {
            get {
                return ResourceManager.GetString("WeighTime", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weigh time description.
        /// </summary>
        public static string WeighTime_Description {
            get {
                return ResourceManager.GetString("WeighTime_Description", resourceCulture);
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
        ///   Looks up a localized string similar to Weight auto tare enabled description.
        /// </summary>
        public static string WeightAutoTareEnabled_Description {
            get {
                return ResourceManager.GetString("WeightAutoTareEnabled_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unknown error occurred.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_An_unknown_error_occurred_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_An_unknown_error_occurred_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The accelerometer did not stabilize.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_The_accelerometer_did_not_stabilize_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_The_accelerometer_did_not_stabilize_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The command was aborted.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_The_command_was_aborted_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_The_command_was_aborted_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The command was invalid or out of sequence.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_The_command_was_invalid_or_out_of_sequence_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_The_command_was_invalid_or_out_of_sequence_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The load cells did not stabilize.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_The_load_cells_did_not_stabilize_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_The_load_cells_did_not_stabilize_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Timed out waiting for the next command.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_Timed_out_waiting_for_the_next_command_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_Timed_out_waiting_for_the_next_command_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight change from side to side was not sufficient.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_Weight_change_from_side_to_side_was_not_sufficient_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_Weight_change_from_side_to_side_was_not_sufficient_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight too small or not detected.
        /// </summary>
        public static string WeightCalibrator_GetExceptionForErrorCode_Weight_too_small_or_not_detected_ {
            get {
                return ResourceManager.GetString("WeightCalibrator_GetExceptionForErrorCode_Weight_too_small_or_not_detected_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight conversion multiplier.
        /// </summary>
        public static string WeightConversionMultiplier {
            get {
                return ResourceManager.GetString("WeightConversionMultiplier", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight hold off timer description.
        /// </summary>
        public static string WeightHoldOffTimer_description {
            get {
                return ResourceManager.GetString("WeightHoldOffTimer_description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight sensor.
        /// </summary>
        public static string WeightSensor {
            get {
                return ResourceManager.GetString("WeightSensor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight tare check.
        /// </summary>
        public static string WeightTareCheck {
            get {
                return ResourceManager.GetString("WeightTareCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weight tare warning threshold description.
        /// </summary>
        public static string WeightTareWarningThreshold_Description {
            get {
                return ResourceManager.GetString("WeightTareWarningThreshold_Description", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to What changed question.
        /// </summary>
        public static string WhatChangedQuestion {
            get {
                return ResourceManager.GetString("WhatChangedQuestion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to When enabled increases data accuracy by compensating for combine vibrations or when harvesting on slopes click slider to enable disable.
        /// </summary>
        public static string When_enabled__increases_data_accuracy_by_compensating_for_combine_vibrations_or_when_harvesting_on_slopes__Click_slider_to_enable_disable_ {
            get {
                return ResourceManager.GetString("When_enabled__increases_data_accuracy_by_compensating_for_combine_vibrations_or_when_harvesting_on_slopes__Click_slider_to_enable_disable_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wiper.
        /// </summary>
        public static string Wiper {
            get {
                return ResourceManager.GetString("Wiper", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wiper motor actuator.
        /// </summary>
        public static string WiperMotorActuator {
            get {
                return ResourceManager.GetString("WiperMotorActuator", resourceCulture);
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
        ///   Looks up a localized string similar to Yes overwrite.
        /// </summary>
        public static string YesOverwrite {
            get {
                return ResourceManager.GetString("YesOverwrite", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} flush remaining.
        /// </summary>
        public static string __0__flush_remaining_ {
            get {
                return ResourceManager.GetString("__0__flush_remaining_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to the checksums of the default grain gage scripts (JSON).
        /// </summary>
        public static string ggDefaultScriptHashes {
            get {
                return ResourceManager.GetString("ggDefaultScriptHashes", resourceCulture);
            }
        }
    }
}

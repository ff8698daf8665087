// The settings designer's class of the program (no .settings file came with it): the user's
// settings, kept by ApplicationSettingsBase in the user's user.config.
namespace ELBELIA.Alta.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BacklogsDirectory {
            get {
                return ((string)(this["BacklogsDirectory"]));
            }
            set {
                this["BacklogsDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2147483648")]
        public long RecommendedFreeDiskSpaceBytes {
            get {
                return ((long)(this["RecommendedFreeDiskSpaceBytes"]));
            }
            set {
                this["RecommendedFreeDiskSpaceBytes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public long MinimumFreeDiskSpaceBytes {
            get {
                return ((long)(this["MinimumFreeDiskSpaceBytes"]));
            }
            set {
                this["MinimumFreeDiskSpaceBytes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15.5")]
        public double YieldSettings_StandardMoisture {
            get {
                return ((double)(this["YieldSettings_StandardMoisture"]));
            }
            set {
                this["YieldSettings_StandardMoisture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("72.1")]
        public double YieldSettings_StandardBulkDensity {
            get {
                return ((double)(this["YieldSettings_StandardBulkDensity"]));
            }
            set {
                this["YieldSettings_StandardBulkDensity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.5")]
        public double YieldSettings_PlotWidth {
            get {
                return ((double)(this["YieldSettings_PlotWidth"]));
            }
            set {
                this["YieldSettings_PlotWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double YieldSettings_PlotDepth {
            get {
                return ((double)(this["YieldSettings_PlotDepth"]));
            }
            set {
                this["YieldSettings_PlotDepth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double YieldSettings_MetricMinimumYield {
            get {
                return ((double)(this["YieldSettings_MetricMinimumYield"]));
            }
            set {
                this["YieldSettings_MetricMinimumYield"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public double YieldSettings_MetricMaximumYield {
            get {
                return ((double)(this["YieldSettings_MetricMaximumYield"]));
            }
            set {
                this["YieldSettings_MetricMaximumYield"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double YieldSettings_EnglishMinimumYield {
            get {
                return ((double)(this["YieldSettings_EnglishMinimumYield"]));
            }
            set {
                this["YieldSettings_EnglishMinimumYield"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public double YieldSettings_EnglishMaximumYield {
            get {
                return ((double)(this["YieldSettings_EnglishMaximumYield"]));
            }
            set {
                this["YieldSettings_EnglishMaximumYield"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QuadSetup {
            get {
                return ((string)(this["QuadSetup"]));
            }
            set {
                this["QuadSetup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QuadSetupNoteTaking {
            get {
                return ((string)(this["QuadSetupNoteTaking"]));
            }
            set {
                this["QuadSetupNoteTaking"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListSetup {
            get {
                return ((string)(this["ListSetup"]));
            }
            set {
                this["ListSetup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MapSort {
            get {
                return ((string)(this["MapSort"]));
            }
            set {
                this["MapSort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConnectedPlugins {
            get {
                return ((string)(this["LastConnectedPlugins"]));
            }
            set {
                this["LastConnectedPlugins"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TenKeyColorTheme {
            get {
                return ((string)(this["TenKeyColorTheme"]));
            }
            set {
                this["TenKeyColorTheme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Quad1SpatialAttribute {
            get {
                return ((string)(this["Quad1SpatialAttribute"]));
            }
            set {
                this["Quad1SpatialAttribute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Quad2SpatialAttribute {
            get {
                return ((string)(this["Quad2SpatialAttribute"]));
            }
            set {
                this["Quad2SpatialAttribute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Quad3SpatialAttribute {
            get {
                return ((string)(this["Quad3SpatialAttribute"]));
            }
            set {
                this["Quad3SpatialAttribute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Quad4SpatialAttribute {
            get {
                return ((string)(this["Quad4SpatialAttribute"]));
            }
            set {
                this["Quad4SpatialAttribute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainSpatialAttribute {
            get {
                return ((string)(this["MainSpatialAttribute"]));
            }
            set {
                this["MainSpatialAttribute"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportTraits {
            get {
                return ((string)(this["ImportTraits"]));
            }
            set {
                this["ImportTraits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ImportDataAsTrait {
            get {
                return ((bool)(this["ImportDataAsTrait"]));
            }
            set {
                this["ImportDataAsTrait"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FloatingCyclePlacement {
            get {
                return ((string)(this["FloatingCyclePlacement"]));
            }
            set {
                this["FloatingCyclePlacement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FloatingTenKeyPlacement {
            get {
                return ((string)(this["FloatingTenKeyPlacement"]));
            }
            set {
                this["FloatingTenKeyPlacement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainWindowPlacement {
            get {
                return ((string)(this["MainWindowPlacement"]));
            }
            set {
                this["MainWindowPlacement"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PluginSubGroupings {
            get {
                return ((string)(this["PluginSubGroupings"]));
            }
            set {
                this["PluginSubGroupings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDevice {
            get {
                return ((string)(this["LastDevice"]));
            }
            set {
                this["LastDevice"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double GraphZoomValue {
            get {
                return ((double)(this["GraphZoomValue"]));
            }
            set {
                this["GraphZoomValue"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GraphType {
            get {
                return ((string)(this["GraphType"]));
            }
            set {
                this["GraphType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudSyncBehavior {
            get {
                return ((string)(this["CloudSyncBehavior"]));
            }
            set {
                this["CloudSyncBehavior"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MetricUnits {
            get {
                return ((bool)(this["MetricUnits"]));
            }
            set {
                this["MetricUnits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastNoteTakingScreen {
            get {
                return ((string)(this["LastNoteTakingScreen"]));
            }
            set {
                this["LastNoteTakingScreen"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastMapImportDirectory {
            get {
                return ((string)(this["LastMapImportDirectory"]));
            }
            set {
                this["LastMapImportDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HarvestView {
            get {
                return ((string)(this["HarvestView"]));
            }
            set {
                this["HarvestView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ActiveMapInfo {
            get {
                return ((string)(this["ActiveMapInfo"]));
            }
            set {
                this["ActiveMapInfo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Spatial_UseTextStroke {
            get {
                return ((bool)(this["Spatial_UseTextStroke"]));
            }
            set {
                this["Spatial_UseTextStroke"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Spatial_BoldText {
            get {
                return ((bool)(this["Spatial_BoldText"]));
            }
            set {
                this["Spatial_BoldText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRestart {
            get {
                return ((bool)(this["IsRestart"]));
            }
            set {
                this["IsRestart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableAccessibility {
            get {
                return ((bool)(this["EnableAccessibility"]));
            }
            set {
                this["EnableAccessibility"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CountdownMode {
            get {
                return ((bool)(this["CountdownMode"]));
            }
            set {
                this["CountdownMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CountdownDisplay {
            get {
                return ((int)(this["CountdownDisplay"]));
            }
            set {
                this["CountdownDisplay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FixedCountdownButton {
            get {
                return ((bool)(this["FixedCountdownButton"]));
            }
            set {
                this["FixedCountdownButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int FloatingButtonSizeIndex {
            get {
                return ((int)(this["FloatingButtonSizeIndex"]));
            }
            set {
                this["FloatingButtonSizeIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RightCountdownPosition {
            get {
                return ((bool)(this["RightCountdownPosition"]));
            }
            set {
                this["RightCountdownPosition"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public ushort CountdownTime {
            get {
                return ((ushort)(this["CountdownTime"]));
            }
            set {
                this["CountdownTime"] = value;
            }
        }
    }
}

/*
 * Holds application settings: folders for configuration, devices, the active grain gage and error
 * logs, flags for skipping module validation, initialization and settings refresh, and a units
 * choice, with Save and Refresh.
 */
using ELBELIA.ServiceApp.Properties;

namespace ELBELIA.ServiceApp
{
    public interface IAppSettings
    {
        string ConfigFolder { get; set; }
        string DevicesFolder { get; set; }
        string ActiveGrainGageFolder { get; set; }
        string ErrorLogFolderPath { get; set; }
        bool SkipModuleValidation { get; set; }
        bool SkipInitialization { get; set; }
        bool SkipSettingsRefresh { get; set; }
        bool ImperialUnits { get; set; }
        void Save();

        void Refresh();
    }
}

using System.ComponentModel;
using ELBELIA.Alta.Properties;
using DorneBex.Core.IO;

using DeviceProperties = ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Responsible for handling application settings.
/// </summary>
public sealed class SettingsManager : IDisposable
{
    #region Private Members

    /// <summary>
    /// Copies the unit choice into the shared formatter; it must run again after every settings
    /// change to stay in sync.
    /// </summary>
    void ProcessSettings()
    {
        DeviceProperties.DevicePropertyFormatter.DisplayUnits =
            Settings.Default.MetricUnits ?
            DeviceProperties.Units.Metric :
            DeviceProperties.Units.Standard;
    }

    void WhenSettingsAreSaving(object? sender, CancelEventArgs e)
    {
        ProcessSettings();
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsManager"/> class.
    /// </summary>
    public SettingsManager()
    {
        // Pulls values from the previous settings version once, then clears the flag so later
        // starts skip the upgrade.
        if (Settings.Default.UpgradeRequired)
        {
            Settings.Default.Upgrade();
            Settings.Default.UpgradeRequired = false;
        }

        // Moving from 4.3 to 4.4, we have a different default location for archives.
        // So we need to make sure we perserve the directory that is chosen in 4.3
        // so we don't have a breaking experience (AB#6898).
        DirectoryPath defaultArchivePath = MelbevoPaths.Current.GetSpecialPath(MelbevoPaths.SpecialPath.ApplicationData);
        // If we don't have a default path set -> this is a new application because
        // the path for those workign in the field should at least be the default.
        // If we have a different path -> then we already did our job so don't worry about it.
        // We only need to check if we're using the previous backlogs directory which was the
        // default.
        bool usingPreviousBacklogDirectory =
            string.IsNullOrEmpty(Settings.Default.BacklogsDirectory) ||
            !DirectoryPath.IsSamePath((DirectoryPath)Settings.Default.BacklogsDirectory, defaultArchivePath, StringComparison.InvariantCultureIgnoreCase) &&
            DirectoryPath.IsSamePath((DirectoryPath)Settings.Default.BacklogsDirectory, MelbevoPaths.Previous.GetSpecialPath(MelbevoPaths.SpecialPath.ApplicationData), StringComparison.InvariantCultureIgnoreCase);
        // True when the path is empty, or when it equals the previous default and not the current
        // one; a custom folder is left alone.
        if (usingPreviousBacklogDirectory)
        {
            Settings.Default.BacklogsDirectory = (string)defaultArchivePath;
            // Saving here raises SettingsSaving before the handler is attached, so ProcessSettings
            // is called directly below.
            Settings.Default.Save();
        }

        // Unhooked in Dispose; the static settings object would otherwise keep this manager alive.
        Settings.Default.SettingsSaving += WhenSettingsAreSaving;
        ProcessSettings();
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Settings.Default.SettingsSaving -= WhenSettingsAreSaving;
    }
}

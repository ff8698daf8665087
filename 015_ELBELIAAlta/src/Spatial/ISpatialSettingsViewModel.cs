using System.Collections.Generic;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// A spatial provider's settings: the settings its view lists under the header.
    /// </summary>
    public interface ISpatialSettingsViewModel
    {
        string Header { get; }

        IList<SpatialSetting> Settings { get; }
    }
}

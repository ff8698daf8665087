using System;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Which harvest traits are shown.
    /// </summary>
    public interface IHarvestDisplaySettings
    {
        event EventHandler ShowHarvestTraitChanged;

        bool ShowMoisture { get; set; }

        bool ShowTestWeight { get; set; }

        bool ShowWeight { get; set; }
    }
}

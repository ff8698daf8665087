using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage;
using System;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Plugin.H2
{
    /// <summary>
    /// Reports the current field location as the active map name plus the range and row of the
    /// navigator's current observer plot, wrapped in an already completed task. Enable and Disable
    /// only flip IsEnabled, and GetLocation reads neither flag.
    /// </summary>
    public class WindowsFieldLocationProvider : IFieldLocationProvider
    {
        public WindowsFieldLocationProvider(INavigatorManager navigatorManager, IStorageManager storageManager)
        {
            _navigatorManager = navigatorManager;
            _storageManager = storageManager;
        }

        public bool IsEnabled { get; set; }

        public bool IsGeoLocationAvailable { get; set; }

        public Task Disable()
        {
            IsEnabled = false;
            return Task.CompletedTask;
        }

        public Task Enable()
        {
            IsEnabled = true;
            return Task.CompletedTask;
        }

        public Task<FieldLocationInfo> GetLocation()
        {
            // Falls back to None when storage has no map access, context or name. A map named Fake
            // Map is also reported as None.
            string mapName = _storageManager.MapAccess?.MapContext?.MapName ?? "None";
            if (mapName == "Fake Map") mapName = "None"; // If data was deserialized in odd way, have to tweak it

            // Navigator and CurrentObserverPlot are read without null checks, so both must exist
            // when this is called.
            var range = _navigatorManager.Navigator.CurrentObserverPlot.Range;
            var row = _navigatorManager.Navigator.CurrentObserverPlot.Row;

            FieldLocationInfo location = new FieldLocationInfo(mapName, range, row);

            return Task.FromResult(location);
        }

        private readonly INavigatorManager _navigatorManager;
        private readonly IStorageManager _storageManager;
    }
}

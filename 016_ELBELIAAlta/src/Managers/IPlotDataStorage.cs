using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Stores the value of a plot's data source property in the active map.
    /// </summary>
    public interface IPlotDataStorage
    {
        ValueTask SavePlotDataSourceData(IDeviceProperty property, object propertyValue, PlotKey plotKey);
    }
}
